/*
 * Reads a firmware checksum out of an inspection file for one-way display binding. Convert opens
 * the file, parses its table of contents with TOCUtils.Read, then asks TOCUtils.ReadPayload for
 * the FirmwareChecksum payload and returns it as an Int32. Every failure path, from a non-FileInfo
 * value to a file that is unreadable or not an inspection, returns Binding.DoNothing, so the bound
 * target keeps its previous value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.MemoryCore.Payloads;

namespace BelveTor.InspectionManagement.View
{
    public class FileCRCConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is FileInfo)
            {
                FileInfo inspectionFile = value as FileInfo;
                //If file is not found, leave the target unchanged
                if (!(inspectionFile).Exists)
                {
                    return System.Windows.Data.Binding.DoNothing;
                }
                try
                {
                    using (FileStream inspectionFileStream = inspectionFile.OpenRead())
                    {
                        using (BinaryReader inspectionFileReader = new BinaryReader(inspectionFileStream))
                        {
                            try
                            {
                                TOCHeader tocHeader;
                                TOCEntry[] tocEntries;
                                // Captured before TOCUtils.Read advances the stream, so
                                // ReadPayload receives the start of the file, 0 for a freshly
                                // opened stream.
                                long baseOffset = inspectionFileReader.BaseStream.Position;
                                if (TOCUtils.Read(inspectionFileReader, out tocHeader, out tocEntries))
                                {
                                    Int32 CRC;
                                    TOCUtils.ReadPayload(inspectionFileReader, baseOffset, ((IEnumerable<TOCEntry>)(tocEntries)), RegistryBuilder.FirmwareChecksum.PayloadType, out CRC);

                                    //Return the current firmware CRC
                                    return CRC;
                                }
                            }
                            catch (ArgumentException)//File is not an inspection
                            {
                            }
                        }

                    }
                }
                catch (System.IO.FileNotFoundException)
                {
                    // The file can vanish between the Exists check and OpenRead;
                    // FileNotFoundException is an IOException, so it must be caught ahead of the
                    // general handler below.
                    return System.Windows.Data.Binding.DoNothing;
                }
                catch (IOException)
                {
                }
            }
            return System.Windows.Data.Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}
