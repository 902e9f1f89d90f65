/*
 * Extracts the sensor model number recorded in an inspection file for display. Convert parses the
 * table of contents, reads the SensorInfo payload through TOCUtils.ReadPayload and returns its
 * ModelNumber. ReadPayload works from the stream position saved before the header was read.
 * Missing files, unparsable files and I/O errors all yield Binding.DoNothing, so the bound text
 * keeps whatever it showed before. The class is internal and converts only from source to target.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.MemoryCore.Payloads;
using System.Windows.Data;

namespace BelveTor.InspectionManagement.View
{
    class FileModelConverter : System.Windows.Data.IValueConverter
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
                                // Taken before TOCUtils.Read moves the stream, so ReadPayload gets
                                // the file's start; for a newly opened stream this is 0.
                                long baseOffset = inspectionFileReader.BaseStream.Position;
                                if (TOCUtils.Read(inspectionFileReader, out tocHeader, out tocEntries))
                                {
                                    SensorInfo PlatformInfo;
                                    // Reads the SensorInfo entry from the table just parsed; its
                                    // ModelNumber becomes the converted value.
                                    TOCUtils.ReadPayload(inspectionFileReader, baseOffset, ((IEnumerable<TOCEntry>)(tocEntries)), RegistryBuilder.SensorInfo.PayloadType, out PlatformInfo);
                                    //Return the current model name 
                                    return PlatformInfo.ModelNumber;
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
                    // Covers a file deleted after the Exists check; listed before IOException,
                    // which it derives from.
                    return System.Windows.Data.Binding.DoNothing;
                }
                catch (IOException)
                {
                }
            }
            // Reached for non-FileInfo values, a table of contents that fails to read, an
            // ArgumentException or an I/O error.
            return System.Windows.Data.Binding.DoNothing;
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
