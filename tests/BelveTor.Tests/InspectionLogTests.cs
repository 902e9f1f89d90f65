/*
 * Checks how a captured inspection is rebuilt from sensor bytes. The device dictionary cache must
 * give back an equal dictionary from the source it stores. A CapturedInspection must parse a
 * payload written by hand with BinaryWriter, in the order the parser reads it. The payload is
 * copied into RXBuffer, and Parse runs before UpdateCapturedImageBuffers.
 */
using System;
using System.IO;
using BelveTor.Cache;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.MemoryCore;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// What a filmstrip item keeps of a captured inspection: the device dictionary it was made
    /// with, and the slot, statuses and image of the inspection.
    /// </summary>
    public class InspectionLogTests
    {
        [Fact]
        public void DictionaryCache_ReadsBackTheDictionaryItStores()
        {
            DeviceDictionary dictionary = new DeviceDictionaryParser().ParseDictionary(
                "Sensor.Info.Name\tString\tCamera\nColors\tEnumerationSet\t\t1=Red,2=Green");

            // GetSource produces what FromSource reads back, so the unique ID and the two-entry
            // Colors set must survive the round trip.
            DeviceDictionary stored = DeviceDictionaryCache.Instance.FromSource(DeviceDictionaryCache.Instance.GetSource(dictionary));

            Assert.Equal(dictionary.UniqueID, stored.UniqueID);
            Assert.Equal(2, stored.GetEnumerationSet("Colors").Count);
        }

        [Fact]
        public void CapturedInspection_ReadsSlotStatusesAndCalibration_AndFindsTheImageAfterThem()
        {
            MemoryStream payload = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(payload);
            writer.Write(7u);
            // Five ushorts follow the 32-bit frame number; the first three read back as slot,
            // pass/fail and teach status.
            foreach (ushort field in new ushort[] { 3, 2, 4, 2, 1 })
                writer.Write(field);
            TransformSettings calibration = new TransformSettings();
            calibration.SetScaledUnitsMode(10, 5, UnitsType.INCHES);
            calibration.ToStream(writer, calibration.RequiredStreamSizeBytes);
            // The two image bytes end the payload, so the image must start two bytes before its
            // end.
            writer.Write(new byte[] { 9, 8 });
            byte[] bytes = payload.ToArray();
            CapturedInspection inspection = new CapturedInspection(0);
            inspection.RXBuffer.Prepare(bytes.Length);
            Array.Copy(bytes, inspection.RXBuffer.Buffer, bytes.Length);
            inspection.RXBuffer.BytesReceived = bytes.Length;

            inspection.Parse();
            inspection.UpdateCapturedImageBuffers(1026);

            Assert.Equal(new object[] { 7u, (ushort)3, (ushort)2, (ushort)4 },
                new object[] { inspection.FrameNumber, inspection.SlotNumber, inspection.PassFailStatus, inspection.TeachStatus });
            // 10 pixels for 5 units gives a multiplier of 5 / 10 = 0.5.
            Assert.Equal(0.5f, inspection.CalibrationSettings.ScaledModeMultiplier);
            Assert.Equal(bytes.Length - 2, inspection.CapturedImageBuffer.ImageOffset);
            Assert.Equal(new[] { 2, 1, 2 }, new[] { inspection.CapturedImageBuffer.Width, inspection.CapturedImageBuffer.Height, inspection.CapturedImageBuffer.ImageSizeBytes });
        }
    }
}
