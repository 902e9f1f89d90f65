/*
 * A view model for the window that confirms a sensor firmware update before it starts. The reply
 * code from MaintenanceOperationEventArgs.ExportHeaderType decides whether Continue is enabled.
 * Sensor details and manifest entries come from the SensorFWUpdateService and are shown as they
 * are. When the file's version is lower than the sensor's, Show forces a factory reset and hides
 * the option to turn it off. Continue may ask a challenge question about the factory reset, then
 * sets ContinueOk and closes the window. The caller reads ContinueOk, FactoryReset and
 * IncludeBackup from the model after Show returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BelveTor.Helpers;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Services;
using BelveTor.View;
using System.Text.RegularExpressions;

namespace BelveTor.ViewModel
{
    public class FirmwareConfirmWindowViewModel : ViewModelBase
    {
        [ExpectTranslation]
        public enum ManifestReplyCode : ushort
        {
            PAYLOAD_TYPE_FW_UPDATE_VALID_UPGRADING = 120,
            PAYLOAD_TYPE_FW_UPDATE_VALID_DOWNGRADING = 121,
            EXPORT_HEADER_FW_UPDATE_MANIFEST_PREFIX_INVALID = 130,
            EXPORT_HEADER_FW_UPDATE_MANIFEST_VERSION_TOO_LOW = 131,
            EXPORT_HEADER_FW_UPDATE_MANIFEST_VERSION_TOO_HIGH = 132,
            EXPORT_HEADER_FW_UPDATE_MANIFEST_CONFIG_TOO_LOW = 133,
            EXPORT_HEADER_FW_UPDATE_MANIFEST_CONFIG_TOO_HIGH = 134,                                                                                                                                                                                  
            EXPORT_HEADER_FW_UPDATE_MANIFEST_INSP_TOO_LOW = 135,                                                                                                                                                                                     
            EXPORT_HEADER_FW_UPDATE_MANIFEST_INSP_TOO_HIGH = 136,                                                                                                                                                                                    
            EXPORT_HEADER_FW_UPDATE_MANIFEST_PLATFORM_COUNT_INVALID = 137,
            EXPORT_HEADER_FW_UPDATE_MANIFEST_PLATFORM_ID_NOT_SUPPORTED = 138,
            EXPORT_HEADER_FW_UPDATE_MANIFEST_PLATFORM_VERSION_LOW = 139,
            EXPORT_HEADER_FW_UPDATE_MANIFEST_PLATFORM_VERSION_HIGH = 140,
                                                                                                                                                                                            
            EXPORT_HEADER_FW_UPDATE_MANIFEST_PAYLOAD_COUNT_INVALID = 141,
            EXPORT_HEADER_FW_UPDATE_MANIFEST_PAYLOAD_TYPE_MISSING = 142,
            EXPORT_HEADER_FW_UPDATE_MANIFEST_PAYLOAD_TYPE_NOT_SUPPORTED = 143,
            EXPORT_HEADER_FW_UPDATE_MANIFEST_PAYLOAD_WILL_NOT_FIT = 144,
            EXPORT_HEADER_FW_UPDATE_MANIFEST_CRC_MISMATCH = 145,
            EXPORT_HEADER_FW_UPDATE_PAYLOAD_CRC_MISMATCH = 146,                                                                                                                                                                                      
        }

        
        private readonly SensorFWUpdateService _updateService;
        private readonly MaintenanceOperationEventArgs _args;
        private readonly ManifestReplyCode _firmwareReplyCode;

        //Constant used to split a version at any character that is not a digit.
        private const string REGEX_DIGIT = @"[^\d]";
        private const string VERSION_STRING = "Version:";

        public FirmwareConfirmWindowViewModel(SensorFWUpdateService updateService, MaintenanceOperationEventArgs args)
        {
            _updateService = updateService;
            _args = args;
            // The ushort is cast without a range check, so a value outside the enum is kept as a
            // bare number and disables Continue.
            _firmwareReplyCode = (ManifestReplyCode)args.ExportHeaderType;
        }

        public object Message
        {
            get { return _firmwareReplyCode; }
        }

        public ManifestReplyCode FirmwareReplayCode
        {
            get { return _firmwareReplyCode; }
        }

        public string SensorName
        {
            get
            {
                // Falls back to "[unknown]" when the sensor reports no name.
                return this._updateService.SensorDescriptor.Name ?? "[unknown]";
            }
        }

        public string SensorIPAddress
        {
            get { return this._updateService.SensorDescriptor.IPAddress.Text; }
        }
        public string BuildNumber
        {
            get
            {
                return _updateService.SensorDescriptor.BuildNumber;
            }
        }

        public string CurrentFirmwareVersion
        {
            get { return Versions.Format(_updateService.SensorDescriptor.SoftwareVersion, _updateService.SensorDescriptor.ReleaseType, _updateService.SensorDescriptor.BuildNumber); }
        }

        public string SoftwareVersion
        {
            get { return _updateService.SensorDescriptor.SoftwareVersion; }
        }

        public string FileName
        {
            get { return _updateService.FilePath.Name; }
        }

        private bool _ContinueOk;
        public bool ContinueOk
        {
            get { return _ContinueOk; }
            set { Set(() => ContinueOk, ref _ContinueOk, value); }
        }

        private bool _FactoryReset;
        public bool FactoryReset
        {
            get { return _FactoryReset; }
            set { Set(() => FactoryReset, ref _FactoryReset, value); }
        }

        private bool _IncludeBackup = true;
        public bool IncludeBackup
        {
            get { return _IncludeBackup; }
            set { Set(() => IncludeBackup, ref _IncludeBackup, value); }
        }

        /// <summary>
        /// Starts true. Show sets it false when a downgrade forces the factory reset.
        /// </summary>
        private bool _isResetToFactoryDefaultOption = true;
        public bool AllowResetToFactoryDefaultOption
        {
            get { return _isResetToFactoryDefaultOption; }
            set { Set(() => AllowResetToFactoryDefaultOption, ref _isResetToFactoryDefaultOption, value); }
        }
        
        public class ManifestKVP
        {
            public string Key { get; set; }
            public string Value { get; set; }
            public string DebugToolTip { get; set; }
        }

        /// <summary>
        /// Built lazily on each enumeration from the service's current entries. Version, Build and
        /// Type are held back and the rest are passed through with a colon added to the key.
        /// Exactly one combined version entry is added last. It is added even when none of the
        /// three keys was present, in which case nulls go to Versions.Format.
        /// </summary>
        public IEnumerable<ManifestKVP> ManifestKVPs
        {
            get
            {
                string version = null;
                string buildNumber = null;
                string releaseType = null;

                foreach (var kvp in _updateService.ManifestKVPs)
                {
                    if (kvp.Key == "Version")
                        version = kvp.Value;
                    else if (kvp.Key == "Build")
                        buildNumber = kvp.Value;
                    else if (kvp.Key == "Type")
                        releaseType = kvp.Value;
                    else
                        yield return new ManifestKVP { Key = kvp.Key + ":", Value = kvp.Value };
                }

                yield return new ManifestKVP { Key = VERSION_STRING, Value = Versions.Format(version, releaseType, buildNumber), DebugToolTip = buildNumber };
            }
        }

        public DelegateCommand ContinueCommand
        {
            get
            {
                // Each read creates a new command, so the challenge state lives only inside a
                // single execution.
                return new DelegateCommand(param =>
                                {
                                    //enter the factory reset confirmation "challenge"

                                    if (FactoryReset)
                                    {
                                        var viewModel = new AlertWindowViewModel(false)
                                        {
                                            BodyText = TextKey.Message_FactoryReset_ChallengeBody,
                                        };
                                        // The default buttons are replaced, so the only choices
                                        // are one that returns true and Cancel, which returns
                                        // null.
                                        viewModel.Buttons.Clear();
                                            viewModel.Buttons.Add(TextKey.Button_No, true);
                                            viewModel.Buttons.Add(TextKey.Button_Cancel, null);

                                        var result = AlertWindowViewModel.Show(viewModel);
                                        // Anything other than a boxed true, including null from
                                        // Cancel or from closing the alert, returns early.
                                        // ContinueOk then stays false and the window stays open.
                                        if (result is bool && (bool)result)
                                        {
                                            // proceed with factory reset update...
                                        }
                                        else 
                                        {
                                            return; 
                                        }
                                    }

                                    // ContinueOk is set before the window closes, so a caller that
                                    // reads it after Show sees the user's choice.
                                    ContinueOk = true;
                                    CloseWindow();
                                }
                                , param =>
                                {
                                    // Continue is allowed only for the two valid codes and the
                                    // four config and inspection range codes. For example, 133
                                    // (CONFIG_TOO_LOW) enables it, while 131 (VERSION_TOO_LOW) or
                                    // 145 (CRC_MISMATCH) leaves it disabled.
                                    switch (_firmwareReplyCode)
                                    {
                                        case ManifestReplyCode.PAYLOAD_TYPE_FW_UPDATE_VALID_UPGRADING:
                                        case ManifestReplyCode.PAYLOAD_TYPE_FW_UPDATE_VALID_DOWNGRADING:
                                        case ManifestReplyCode.EXPORT_HEADER_FW_UPDATE_MANIFEST_CONFIG_TOO_LOW:
                                        case ManifestReplyCode.EXPORT_HEADER_FW_UPDATE_MANIFEST_CONFIG_TOO_HIGH:
                                        case ManifestReplyCode.EXPORT_HEADER_FW_UPDATE_MANIFEST_INSP_TOO_LOW:
                                        case ManifestReplyCode.EXPORT_HEADER_FW_UPDATE_MANIFEST_INSP_TOO_HIGH:
                                            return true;
                                        default: 
                                            return false;
                                    }
                                });
            }
        }

        public DelegateCommand CloseWindowCommand
        {
            get
            {
                return new DelegateCommand(param => CloseWindow());
            }
        }
                
        public void CloseWindow()
        {
            // Runs on the application dispatcher and closes every open window bound to this
            // instance.
            Application.Current.Dispatcher.Invoke(() =>
            {
                foreach (Window window in Application.Current.Windows)
                    if (window.DataContext == this)
                        window.Close();
            });
        }

        public static void Show(FirmwareConfirmWindowViewModel viewModel)
        {
            Invoke(() =>
            {
                try
                {
                    PopUpHelper.BlurParent();
                    var view = new FirmwareConfirmWindowView
                    {
                        DataContext = viewModel,
                        Owner = Application.Current.MainWindow,
                    };

                    // Forced before ShowDialog, so the window opens with factory reset checked and
                    // the option to clear it hidden.
                    if (CheckForSpecialDowngrading(viewModel) == true)
                    {
                        viewModel.AllowResetToFactoryDefaultOption = false;
                        viewModel.FactoryReset = true;
                    }
                    view.ShowDialog();
                }
                finally
                {
                    PopUpHelper.UnBlurParent();
                }
            });
        }

        /// <summary>
        /// Checks whether the firmware file is older than the firmware on the sensor, in which case the sensor must be factory reset.
        /// </summary>
        /// <param name="viewModel"></param>
        /// <returns></returns>
        public static bool CheckForSpecialDowngrading(FirmwareConfirmWindowViewModel viewModel)
        {
            // Stays false when the versions are equal or when anything in the try block throws.
            bool retVal = false;

            try
            {
                //use regular expressions to split on everything that is not a digit. then convert each component to unsigned integers and compare them in order.
                //if the file is less than the current firmware then return true.. else return false.
                var firmwareFileVersion = viewModel._updateService.ManifestKVPs.FirstOrDefault(m => m.Key == "Version").Value;  //set the firmware file into a string
                var firmwareSystemVersion = viewModel.SoftwareVersion;  //set the current firmware into a string

                // The digit runs become numbers, so "2.10.3" yields [2, 10, 3]. A digit run too
                // large for UInt64 throws and ends in false.
                UInt64[] fileParts = Regex.Split(firmwareFileVersion, REGEX_DIGIT).Where(s => s.Length > 0).Select(s => Convert.ToUInt64(s)).ToArray();
                UInt64[] systemParts = Regex.Split(firmwareSystemVersion, REGEX_DIGIT).Where(s => s.Length > 0).Select(s => Convert.ToUInt64(s)).ToArray();

                // if the numbers extracted from the the firmware version string are less than the firmware running on the system return true
                for (int i = 0; i < Math.Max(fileParts.Length, systemParts.Length); i++)
                {
                    UInt64 uint1 = i < fileParts.Length ? fileParts[i] : 0;
                    UInt64 uint2 = i < systemParts.Length ? systemParts[i] : 0;
                    if (uint1 != uint2)
                    {
                        retVal = uint1 < uint2;
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            return retVal;
        }

    }
}
