/*
 * Keeps one captured inspection as an entry in the inspection log filmstrip. It stores the export
 * header and the received bytes, and rebuilds a CapturedInspection from them when one is needed.
 * An entry is built either live, from a captured inspection plus the sensor controller, or from a
 * saved record read from a file. ToStream writes the record as a table-of-contents data set that
 * holds sensor and PC info, the dictionary and layout IDs, the header with the received bytes, and
 * zipped copies of the dictionary and layout source. The zipped copies live in static fields
 * shared by every instance, so consecutive saves against the same cached dictionary or layout
 * reuse one archive.
 */
using log4net;
using Mindscape.Raygun4Net;
using BelveTor.Cache;
using BelveTor.Common;
using BelveTor.Model;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Image;
using BelveTor.Model.Layouts;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.MemoryCore.Payloads;
using BelveTor.Services;
using BelveTor.ViewModel;
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Media.Imaging;
using System.IO.Compression;
using System.Linq;

namespace BelveTor.InspectionLog.ViewModel
{
    public class FilmstripItemViewModel : ViewModelBase
    {
        // Same thumbnail size in 2.0
        public static readonly int DEFAULT_LOG_THUMBNAIL_WIDTH = 120;
        /// <summary>
        /// The thumbnail is decoded at this width and height when ThumbnailSource is first read.
        /// </summary>
        public static readonly int DEFAULT_LOG_THUMBNAIL_HEIGHT = 90;
        /// <summary>
        /// ToZip writes a single entry under this name, and FromZip reads that same name back.
        /// </summary>
        public static readonly string ZIP_ENTRY_NAME = "ZipEntry";

        private static ILog _log = LogManager.GetLogger(typeof(FilmstripItemViewModel));
        /// <summary>
        /// Each constructed instance takes the next value of this static counter as its own ID,
        /// which is used only in the debug log messages.
        /// </summary>
        private static int _nextId = 0;
        private int _objectId = _nextId++;

        // Object ID of the captured image in the captured inspection data
        public static readonly uint CAPTURED_IMAGE_OBJECT_ID = 1026;

        private readonly ushort _inspectionNumber;
        private readonly ushort _teachStatus;
        private readonly uint _frameNumber;
        private readonly ushort _passFailStatus;
        private readonly byte[] _rxData;
        private readonly string _dictionaryId;
        private readonly string _layoutId;
        private readonly StandardExportHeader _exportHeader = new StandardExportHeader();
        private readonly SensorInfo _sensorInfo;
        private readonly PCInfo _capturePCInfo;
        private readonly PCInfo _savePCInfo;
        /// <summary>
        /// These static fields are shared by all instances and hold the dictionary and layout that
        /// were zipped last, along with their archives, so that ToStream can tell whether a new zip
        /// is needed.
        /// </summary>
        private static MemoryStream _dictionaryZip;
        private static MemoryStream _layoutZip;
        private static DeviceDictionary _dictionary;
        private static LayoutDictionary _layout;

        /// <summary>
        /// Stays null until ThumbnailSource builds it, then is reused.
        /// </summary>
        private BitmapSource _thumbnailSource;
        private bool _IsSavedToDisk;

        public TransformSettings CalibrationSettings { get; set; }

        #region Constructor

        /// <summary>
        /// The inspection is parsed first so that its frame, slot and status values can be read,
        /// and the header and received bytes are then copied so that this entry does not depend on
        /// the live buffers.
        /// </summary>
        public FilmstripItemViewModel(CapturedInspection capturedInspection, ISensorController sensorController)
        {
            if (capturedInspection == null)
            {
                throw new ArgumentNullException("capturedInspection");
            }
            if (sensorController == null)
            {
                throw new ArgumentNullException("sensorController");
            }

            _log.DebugFormat("Created {0}", _objectId);

            capturedInspection.Parse();

            _frameNumber = capturedInspection.FrameNumber;
            _inspectionNumber = capturedInspection.SlotNumber;
            _passFailStatus = capturedInspection.PassFailStatus;
            _teachStatus = capturedInspection.TeachStatus;

            _exportHeader.CopyFrom(capturedInspection.StandardExportHeader);
            // Only the BytesReceived prefix is kept. For example, a 4096-byte buffer holding 1500
            // received bytes yields a 1500-byte array.
            _rxData = new byte[capturedInspection.RXBuffer.BytesReceived];
            Array.Copy(capturedInspection.RXBuffer.Buffer, _rxData, capturedInspection.RXBuffer.BytesReceived);

            Sensor sensor = sensorController.Sensor;
            // With no sensor, both IDs are empty strings and nothing is added to either cache.
            _dictionaryId = sensor != null ? sensor.Dictionary.UniqueID : string.Empty;
            _layoutId = sensor != null ? sensor.LayoutDictionary.UniqueID : string.Empty;
            // Saving the log looks its dictionary and layout up in the caches by these IDs.
            if (sensor != null && DeviceDictionaryCache.Instance[_dictionaryId] == null)
                DeviceDictionaryCache.Instance.AddItem(sensor.Dictionary);
            if (sensor != null && LayoutDictionaryCache.Instance[_layoutId] == null)
                LayoutDictionaryCache.Instance.AddItem(sensor.LayoutDictionary);

            // When the feature flag is off, the platform ID and version are stored as 0.
            _sensorInfo = new SensorInfo(
                sensorController.NameValue.ActualValue,
                sensorController.ModelNumberValue.ActualValue,
                sensorController.SerialNumberValue.ActualValue,
                sensorController.FirmwareVersionValue.ActualValue,
                sensorController.MACAddressValue.ActualValue,
                sensorController.IPAddressValue.ActualValue,
                sensorController.SubnetMaskValue.ActualValue,
                sensorController.GatewayValue.ActualValue,
                sensorController.SeriesIDValue.ActualValue,
                sensorController.FamilyIDValue.ActualValue,
                sensorController.FeatureFlags.SupportsIncludingPlaformVersionsInSensorInfo ? sensorController.PlatformNumericIdValue.ActualValue : 0u,
                sensorController.FeatureFlags.SupportsIncludingPlaformVersionsInSensorInfo ? sensorController.PlatformVersionValue.ActualValue : 0u
            );

            // The capture PC info is taken now, at capture time. ToStream records the save PC info
            // separately, when it writes.
            _capturePCInfo = PCInfo.CreateCurrent();
            _savePCInfo = new PCInfo();  // no default constructor because PC info is hardware and therefore immutable.  This struct is filled just before writing to stream

            CalibrationSettings = capturedInspection.CalibrationSettings;
        }

        /// <summary>
        /// Reads one record written by ToStream and rebuilds the same state. A missing dictionary
        /// or layout is restored from the zip embedded in the record, or from a legacy resource
        /// when there is none.
        /// </summary>
        public FilmstripItemViewModel(BinaryReader fileReader)
        {
            _log.DebugFormat("Created {0}", _objectId);

            TOCDataSet allData = TOCDataSet.Read(fileReader);

            // The IDs are decoded as UTF-8 to mirror the encoding used in ToStream.
            _dictionaryId = Encoding.UTF8.GetString(allData[PayloadType.DictionaryId]);
            _layoutId = Encoding.UTF8.GetString(allData[PayloadType.LayoutId]);
            _sensorInfo = allData.TypedPayload<SensorInfo>(PayloadType.SensorInfo);
            _sensorInfo.HandleBackwardCompatibility();  // for data generated before 2.0, the 2.0 fields aren't available

            _capturePCInfo = allData.TypedPayload<PCInfo>(PayloadType.CapturePCInfo);
            _savePCInfo = allData.TypedPayload<PCInfo>(PayloadType.SavePCInfo);

            byte[] packetBytes = allData[PayloadType.SingleInspection];  // bytes not processed yet

            // An entry already cached under this ID wins, and the embedded copy is then ignored.
            if (DeviceDictionaryCache.Instance[_dictionaryId] == null)
            {
                string dictionaryXml;

                // If the dictionary is embedded into the file, use the embedded copy
                if (allData[PayloadType.DictionaryZip] != null)
                {
                    MemoryStream zippedContent = new MemoryStream(allData[PayloadType.DictionaryZip]);
                    dictionaryXml = FromZip(zippedContent);
                }
                else
                {
                    // Else, recreate the legacy 1.0 dictionary
                    dictionaryXml = GetResourceTextFile("6BDE8F7CC67ABA0BE0ADBA98D4EFBC25.xml");
                }

                // The parsed dictionary is cached under its own UniqueID. Later lookups by
                // _dictionaryId rely on that ID matching the one stored in the record.
                DeviceDictionary dictionary = new DeviceDictionaryParser().ParseDictionary(dictionaryXml);
                DeviceDictionaryCache.Instance.AddItem(dictionary);
            }

            if (LayoutDictionaryCache.Instance[_layoutId] == null)
            {
                string layoutXml;

                if (allData[PayloadType.LayoutZip] != null)
                {
                    MemoryStream zippedContent = new MemoryStream(allData[PayloadType.LayoutZip]);
                    layoutXml = FromZip(zippedContent);
                }
                else
                {
                    // Else, recreate the legacy 1.0 layout
                    layoutXml = GetResourceTextFile("1131A9D4D885ABC6639B44BB564BA26B.xml");
                }

                LayoutDictionary layout = LayoutDictionary.Create(layoutXml);
                LayoutDictionaryCache.Instance.AddItem(layout);
            }

            // Now parse the bytes in the packet after adding the dictionary & layout to the cache

            using (MemoryStream packetStream = new MemoryStream(packetBytes))
            {
                using (BinaryReader reader = new BinaryReader(packetStream))
                {
                    // The header is given the whole remaining length, and whatever it leaves
                    // unread is taken as the received data.
                    _exportHeader.FromStream(reader, (int)(reader.BaseStream.Length - reader.BaseStream.Position));

                    // For example, a 600-byte packet whose header consumes 64 bytes leaves 536
                    // bytes for _rxData.
                    int rxBytesAvailable = (int)(reader.BaseStream.Length - reader.BaseStream.Position);

                    _rxData = new byte[rxBytesAvailable];
                    reader.Read(_rxData, 0, rxBytesAvailable);

                    // The entry is parsed once here, only to extract the frame, slot and pass/fail
                    // and teach statuses.
                    CapturedInspection newInspection = RecreateCapturedInspection();
                    newInspection.Parse();

                    _frameNumber = newInspection.FrameNumber;
                    _inspectionNumber = newInspection.SlotNumber;
                    _passFailStatus = newInspection.PassFailStatus;
                    _teachStatus = newInspection.TeachStatus;
                }
            }
        }

        #region Availability into 2.0 targeted for removal

        public string DictionaryID
        {
            get { return _dictionaryId; }
        }

        public string LayoutID
        {
            get { return _layoutId; }
        }

        public SensorInfo SensorInfo
        {
            get { return _sensorInfo; }
        }

        #endregion

        /// <summary>
        /// Each call builds a new, unparsed inspection with ID 0 from copies of the stored header
        /// and bytes, and the caller must call Parse before reading any fields from it.
        /// </summary>
        public CapturedInspection RecreateCapturedInspection()
        {
            CapturedInspection newInspection = new CapturedInspection(0);
            newInspection.Reset();
            newInspection.StandardExportHeader.CopyFrom(_exportHeader);
            // The buffer is sized before the copy so that it can hold every stored byte, and
            // BytesReceived is then set to that same length.
            newInspection.RXBuffer.Prepare(_rxData.Length);
            Array.Copy(_rxData, newInspection.RXBuffer.Buffer, _rxData.Length);
            newInspection.RXBuffer.BytesReceived = _rxData.Length;

            return newInspection;
        }

        /// <summary>
        /// Every entry is written at version 1. The zips are added only when the matching
        /// dictionary or layout can be found in the cache.
        /// </summary>
        public void ToStream(BinaryWriter writer)
        {
            TOCDataSet allData = new TOCDataSet(PayloadType.FileFramework, 1);  // always emit as the latest known file version

            // The save PC info is created at this moment rather than taken from _savePCInfo.
            allData.AddEntry(PayloadType.SensorInfo, 1, 0, _sensorInfo);
            allData.AddEntry(PayloadType.CapturePCInfo, 1, 0, _capturePCInfo);
            allData.AddEntry(PayloadType.SavePCInfo, 1, 0, PCInfo.CreateCurrent());

            allData.AddEntry(PayloadType.DictionaryId, 1, 0, Encoding.UTF8.GetBytes(_dictionaryId));
            allData.AddEntry(PayloadType.LayoutId, 1, 0, Encoding.UTF8.GetBytes(_layoutId));
            // This payload is the header followed by the raw bytes, which the reading constructor
            // splits apart again.
            allData.AddEntry(PayloadType.SingleInspection, 1, 0, ToByteArray());

            // Dictionary and layout are cached here regardless, because we don't want to re-zip on each Filmstrip item if
            // the dictionary happens to come from the same device

            if (_dictionary != DeviceDictionaryCache.Instance[_dictionaryId])
            {
                // The comparison is by reference, so the dictionary is re-zipped only when the
                // cached object differs from the last one zipped. For example, saving 50 entries
                // from one device zips it once.
                _dictionary = DeviceDictionaryCache.Instance[_dictionaryId];
                // If the ID is not in the cache, _dictionary becomes null and no zip is kept.
                _dictionaryZip = _dictionary != null ? ToZip(_dictionary.DictionarySourceText) : null;
            }

            if (_layout != LayoutDictionaryCache.Instance[_layoutId])
            {
                _layout = LayoutDictionaryCache.Instance[_layoutId];
                _layoutZip = _layout != null ? ToZip(_layout.SourceXml) : null;
            }

            // A null zip here means the ID had no cache entry, and a reader of the record would
            // then fall back to the legacy resource.
            if (_dictionaryZip != null)
                allData.AddEntry(PayloadType.DictionaryZip, 1, 0, _dictionaryZip.ToArray());
            if (_layoutZip != null)
                allData.AddEntry(PayloadType.LayoutZip, 1, 0, _layoutZip.ToArray());

            allData.Write(writer);
        }


        /// <summary>
        /// Writes the header and then the received bytes with no length prefix between them. The
        /// reading constructor recovers the boundary by letting the header read its own size.
        /// </summary>
        private byte[] ToByteArray()
        {
            using (MemoryStream memoryStream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(memoryStream))
            {
                _exportHeader.ToStream(writer);
                writer.Write(_rxData);

                return memoryStream.ToArray();
            }
        }

        #endregion

        #region Public Properties

        public BitmapSource ThumbnailSource
        {
            get
            {
                // The thumbnail is built on the first read and cached, so later reads return the
                // same bitmap.
                if (_thumbnailSource == null)
                {
                    CapturedInspection ci = RecreateCapturedInspection();
                    ci.Parse();

                    // The captured image object is decoded into the image buffer that is passed to
                    // CreateThumbnailImage.
                    ci.UpdateCapturedImageBuffers(Convert.ToInt32(CAPTURED_IMAGE_OBJECT_ID));

                    // The DisplayImage is created at the default log thumbnail size, and its
                    // bitmap is kept after this call.
                    DisplayImage di = new DisplayImage(DEFAULT_LOG_THUMBNAIL_WIDTH, DEFAULT_LOG_THUMBNAIL_HEIGHT, 0, 0);
                    di.CreateThumbnailImage(ci.CapturedImageBuffer);

                    _thumbnailSource = di.DisplayBitmap;
                    _log.DebugFormat("Created Thumbnail {0}", _objectId);
                }

                return _thumbnailSource;
            }
        }

        public ushort InspectionNumber
        {
            get { return _inspectionNumber; }
        }

        public uint FrameNumber
        {
            get { return _frameNumber; }
        }

        /// <summary>
        /// Only a pass/fail status of 2 counts as a pass.
        /// </summary>
        public bool IsPass
        {
            get { return _passFailStatus == 2; }
        }

        public bool IsTeach
        {
            get { return _teachStatus == 2 || _teachStatus == 3 || _teachStatus == 4; }
        }

        public bool IsTeachPass
        {
            get { return _teachStatus == 3; }
        }

        public bool IsTeachFail
        {
            get { return _teachStatus != 3; }
        }

        public bool IsSavedToDisk
        {
            get { return _IsSavedToDisk; }
            set { this.Set(() => IsSavedToDisk, ref _IsSavedToDisk, value); }
        }

        #endregion

        #region Utility Functions

        /// <summary>
        /// The content is written as one entry named ZIP_ENTRY_NAME. Disposing the archive
        /// finalizes it into outputStream, and MemoryStream.ToArray still works after the stream is
        /// closed.
        /// </summary>
        private static MemoryStream ToZip(string content)
        {
            MemoryStream outputStream = new MemoryStream();
            using (ZipArchive archive = new ZipArchive(outputStream, ZipArchiveMode.Create))
            {
                using (Stream entry = archive.CreateEntry(ZIP_ENTRY_NAME).Open())
                {
                    using (StreamWriter writer = new StreamWriter(entry))
                    {
                        writer.Write(content);
                    }
                }
            }
            
            return outputStream;  // outputstream would not be valid if used outside the using clause; stored as an array instead
        }

        /// <summary>
        /// Reads back the single entry that ToZip writes.
        /// </summary>
        private string FromZip(MemoryStream memoryStream)
        {
            string contents;

            using (ZipArchive archive = new ZipArchive(memoryStream, ZipArchiveMode.Read))
            {
                // GetEntry returns null when the archive has no entry with this name, so Open then
                // throws.
                using (Stream stream = archive.GetEntry(ZIP_ENTRY_NAME).Open())
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        contents = reader.ReadToEnd();
                    }
                }
            }

            return contents;
        }

        private string GetResourceTextFile(string filename)
        {
            string result = string.Empty;

            // The resource name is the fixed legacy prefix followed by the file name. If no such
            // resource exists, the stream is null and the StreamReader constructor throws.
            using (Stream stream = GetType().Assembly.GetManifestResourceStream("BelveTor.Cache.Legacy._1_0_0." + filename))
            using (StreamReader reader = new StreamReader(stream))
            {
                result = reader.ReadToEnd();
            }

            return result;
        }

        #endregion
    }
}
