using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BelveTor.Model;
using BelveTor.Model.MemoryCore.Payloads;

namespace BelveTor.Services
{
    /// <summary>
    /// Updates a sensor's firmware from a firmware package: a TOC file holding the manifest
    /// ("Key=Value" lines: Version, Build, Type, ...) and the firmware image. The sensor judges the
    /// manifest first; the image is sent only when the caller accepts that verdict.
    /// </summary>
    public class SensorFWUpdateService
    {
        private readonly byte[] _Manifest;
        private readonly byte[] _Image;

        public SensorFWUpdateService(SensorDescriptor sensorDescriptor, FileInfo filePath)
        {
            SensorDescriptor = sensorDescriptor;
            FilePath = filePath;
            using (var reader = new BinaryReader(filePath.OpenRead()))
            {
                TOCDataSet package = TOCDataSet.Read(reader);
                _Manifest = package[PayloadType.FirmwareManifest] ?? new byte[0];
                _Image = package[PayloadType.FirmwareImage] ?? new byte[0];
            }
            ManifestKVPs = Encoding.UTF8.GetString(_Manifest).Split('\n')
                .Select(line => line.TrimEnd('\r').Split(new[] { '=' }, 2))
                .Where(fields => fields.Length == 2)
                .Select(fields => new KeyValuePair<string, string>(fields[0], fields[1]))
                .ToList();
        }

        public SensorDescriptor SensorDescriptor { get; private set; }

        public FileInfo FilePath { get; private set; }

        public IEnumerable<KeyValuePair<string, string>> ManifestKVPs { get; private set; }

        /// <summary>
        /// Reads the firmware the sensor runs into its descriptor, has the sensor judge the
        /// manifest and, when confirm accepts the verdict, sends the image.
        /// </summary>
        public void Update(Func<MaintenanceOperationEventArgs, bool> confirm)
        {
            var service = new MaintenanceService();
            service.StartServiceWaitForComplete(SensorDescriptor, TimeSpan.FromSeconds(10));
            try
            {
                var info = service.DownloadSensorInfoFromSensor();
                SensorDescriptor.SoftwareVersion = info.FirmwareVersion;
                SensorDescriptor.ReleaseType = info.ReleaseType;
                SensorDescriptor.BuildNumber = info.BuildNumber;
                if (confirm(new MaintenanceOperationEventArgs(service.CheckFirmwareManifest(_Manifest))))
                    service.UploadFirmwareToSensor(_Image);
            }
            finally
            {
                service.StopService();
            }
        }
    }
}
