/*
 * Decides whether an inspection file can be used with the current sensor session. It reads the
 * file's table of contents and SensorInfo payload, then checks the platform id and version against
 * the session service's CompatiblePlatformInfo. With no compatibility info, any readable
 * inspection counts as compatible. Otherwise the info must be ready and must support that
 * platform. Unreadable, non-inspection or unsupported files give false, while a file that has
 * disappeared leaves the target unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Data;
using BelveTor.Common;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.MemoryCore.Payloads;
using BelveTor.Services;

namespace BelveTor.InspectionManagement.View
{
    class InspFileIsCompatibleConverter : IValueConverter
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
                    using (FileStream inspectionFileStream = IOUtil.WaitForFile(inspectionFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (BinaryReader inspectionFileReader = new BinaryReader(inspectionFileStream))
                        {
                            try
                            {
                                TOCHeader tocHeader;
                                TOCEntry[] tocEntries;
                                long baseOffset = inspectionFileReader.BaseStream.Position;
                                if (TOCUtils.Read(inspectionFileReader, out tocHeader, out tocEntries))
                                {
                                    SensorInfo PlatformInfo;
                                    // PlatformNumericId and PlatformVersion from this payload are
                                    // the values the compatibility check below compares.
                                    TOCUtils.ReadPayload(inspectionFileReader, baseOffset, ((IEnumerable<TOCEntry>)(tocEntries)), RegistryBuilder.SensorInfo.PayloadType, out PlatformInfo);

                                    // Without compatibility info there is nothing to check
                                    // against, so the file is accepted.
                                    if (ApplicationService.Instance.VESensorSessionService.CompatiblePlatformInfo == null)
                                    {
                                        return true;
                                    }
                                    //Return the current compatible platform info
                                    if (ApplicationService.Instance.VESensorSessionService.CompatiblePlatformInfo.IsReady && ApplicationService.Instance.VESensorSessionService.CompatiblePlatformInfo.IsPlatformSupportedRaw(PlatformInfo.PlatformNumericId, PlatformInfo.PlatformVersion))
                                    {
                                        // Reached only when the info reports ready and
                                        // IsPlatformSupportedRaw accepts the raw platform id and
                                        // version; an info that is not ready yet makes the file
                                        // count as incompatible.
                                        return true;
                                    }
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
                    // File removed after the Exists check; caught ahead of IOException, its base
                    // class.
                    return System.Windows.Data.Binding.DoNothing;
                }
                catch (IOException)
                {
                }
            }
            // Also reached when the table of contents fails to read or the platform is
            // unsupported.
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
