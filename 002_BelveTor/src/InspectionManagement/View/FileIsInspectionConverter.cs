/*
 * Tells a binding whether a file is an inspection. It opens the file through IOUtil.WaitForFile
 * with read sharing and reads the table of contents. It returns true only when TOCUtils.Read
 * succeeds and the header's overall payload type matches the Inspection payload type. A file that
 * no longer exists leaves the target unchanged instead of giving false.
 */
using System;
using System.IO;
using System.Windows.Data;
using BelveTor.Common;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.MemoryCore.Payloads;

namespace BelveTor.InspectionManagement.View
{
    public class FileIsInspectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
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
                    // FileShare.Read lets other readers keep the file open while this stream holds
                    // it.
                    using (FileStream inspectionFileStream = IOUtil.WaitForFile(inspectionFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (BinaryReader inspectionFileReader = new BinaryReader(inspectionFileStream))
                        {
                            try
                            {
                                TOCHeader tocHeader;
                                TOCEntry[] tocEntries;
                                // The && short-circuits, so tocHeader is examined only after a
                                // successful read; both payload types are compared as ints.
                                return TOCUtils.Read(inspectionFileReader, out tocHeader, out tocEntries) && ((int)(tocHeader.OverallPayloadType) == (int)RegistryBuilder.Inspection.PayloadType);
                            }
                            catch (ArgumentException)//File is not an inspection
                            {
                            }
                        }
                    }
                }
                catch (System.IO.FileNotFoundException)
                {
                    // Covers a file removed between the Exists check and opening; it must precede
                    // the IOException handler because it is a subclass of it.
                    return System.Windows.Data.Binding.DoNothing;
                }
                catch (IOException)
                {
                }
            }
            // Non-FileInfo values and files that throw ArgumentException or IOException give false.
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
