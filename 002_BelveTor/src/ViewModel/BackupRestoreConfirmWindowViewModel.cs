/*
 * View model for the dialog that confirms restoring a backup file onto a sensor. It compares the
 * sensor info recorded in the backup with the target sensor's info. The result is a blocking
 * error, a non-blocking warning, or a plain confirmation, exposed as PrimaryMessage. ManifestKVPs
 * supplies display rows that describe the backup. Show opens the dialog modally. After it returns,
 * the caller reads ContinueOk and RestoreUserProfiles from the same instance to learn what the
 * user chose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using BelveTor.Converters;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Model.MemoryCore;
using BelveTor.Networking;
using BelveTor.Services;
using BelveTor.View;

namespace BelveTor.ViewModel
{
    public class BackupRestoreConfirmWindowViewModel : ViewModelBase
    {
        private readonly FileInfo _restoreFile;
        private readonly SensorInfo2 _targetSensorInfo;
        private readonly SensorInfo2 _backupSensorInfo;
        private readonly DateTime _backupDateTime;
        private readonly CompatiblePlatformAndVersionInfo _CompatiblePlatformAndVersionInfo;
        private bool _isUserProfileSupported;

        public BackupRestoreConfirmWindowViewModel(FileInfo restoreFile, SensorInfo2 targetSensorInfo, SensorInfo2 backupSensorInfo, CompatiblePlatformAndVersionInfo compatiblePlatformAndVersionInfo, DateTime backupDateTime)
        {
            // Only restoreFile is checked here. The target info is dereferenced a few lines below,
            // so a null target fails with NullReferenceException.
            if (restoreFile == null)
                throw new ArgumentNullException("restoreFile");
            _restoreFile = restoreFile;
            _targetSensorInfo = targetSensorInfo;
            _backupSensorInfo = backupSensorInfo;
            _CompatiblePlatformAndVersionInfo = compatiblePlatformAndVersionInfo;
            _backupDateTime = backupDateTime;
            // User-profile support is decided once, from the target's firmware protocol version
            // alone.
            var featureFlags = new FeatureFlags();
            featureFlags.SetProtocolVersion(_targetSensorInfo.FirmwareProtocolVersion);
            _isUserProfileSupported = featureFlags.SupportsFeatureUserProfiles;
        }

        public bool IsUserProfileSupported => _isUserProfileSupported;

        /// <summary>
        /// A null sensor name is shown as "[unknown]".
        /// </summary>
        public string TargetSensorName => _targetSensorInfo.SensorName ?? "[unknown]";

        public string TargetSensorIPAddress => new IPv4Address(_targetSensorInfo.IPAddress).Text;

        public string TargetSensorFirmwareVersion => Versions.Format(_targetSensorInfo.FirmwareVersion, _targetSensorInfo.ReleaseType, _targetSensorInfo.BuildNumber);

        public string TargetSensorBuildNumber => _targetSensorInfo.BuildNumber;

        public string FileName => _restoreFile.Name;

        private bool _ContinueOk;

        public bool ContinueOk
        {
            get => _ContinueOk;
            set => Set(() => ContinueOk, ref _ContinueOk, value);
        }

        public TextKey? ErrorMessage
        {
            get
            {
                // The loop runs over the target's feature list length and indexes the backup's
                // UsedFeatureList with the same index, so that list must be at least as long.
                // Example: target supports [1,0] and the backup used [0,1]. At index 1 the feature
                // is used but unsupported, so the feature mismatch error is returned.
                for (int i = 0; i < _targetSensorInfo.SupportedFeatureList.Length; i++)
                {
                    bool haveFeature = _targetSensorInfo.SupportedFeatureList[i] != 0;
                    if (_backupSensorInfo.UsedFeatureList[i] != 0 && !haveFeature)
                    {
                        return TextKey.BackupAndRestoreFeatureMismatchError;
                    }
                }

                // Checks run in a fixed order (features, then family, then platform support), and
                // the first failure is the one reported.
                if (_backupSensorInfo.Family != _targetSensorInfo.Family)
                {
                    // This sensor to backup is a different platform than the binary manifest mandates
                    return TextKey.BackupAndRestorePlatformMismatchError;
                }
                
                // The backup's platform ID and version must be accepted by the compatibility info.
                // Otherwise restoring is blocked with the platform constraint error.
                if (!_CompatiblePlatformAndVersionInfo.IsPlatformSupported(_backupSensorInfo.PlatformID, _backupSensorInfo.PlatformVersion))
                    return TextKey.BackupAndRestorePlatformConstraint;
                
                return null;
            }
        }

        public TextKey? WarningMessage
        {
            get
            {
                string backupModel = _backupSensorInfo.Model;
                string targetModel = _targetSensorInfo.Model;

                // If either side is likely from an emulator, both model strings are reduced to
                // their generic form before comparing. This lets an emulator backup match a real
                // sensor of the same generic model.
                if (_backupSensorInfo.IsLikelyFromEmulator || _targetSensorInfo.IsLikelyFromEmulator)
                {
                    backupModel = SensorFamily.PlatformIdentifier.ModelAsGenericModel(backupModel);
                    targetModel = SensorFamily.PlatformIdentifier.ModelAsGenericModel(targetModel);
                }
                
                // Only one warning is returned, in order: model mismatch, then a newer protocol
                // version in the backup, then a newer firmware version in the backup.
                if (backupModel != targetModel)
                {
                    return TextKey.BackupAndRestoreModelMismatchWarning;
                }
                
                else if (_backupSensorInfo.FirmwareProtocolVersion > _targetSensorInfo.FirmwareProtocolVersion)
                {
                    return TextKey.BackupAndRestoreFirmwareVersionConstraint;
                }
                else
                {
                    try
                    {
                        // Example: a backup at "2.1.0" and a target at "2.0.5" parse to versions
                        // where the backup is greater, which gives the firmware constraint
                        // warning. Any parse failure, such as a null or non-numeric version
                        // string, gives the same warning.
                        Version backupVersion = Version.Parse(_backupSensorInfo.FirmwareVersion);
                        Version targetVersion = Version.Parse(_targetSensorInfo.FirmwareVersion);

                        if (backupVersion > targetVersion)
                        {
                            return TextKey.BackupAndRestoreFirmwareVersionConstraint;
                        }
                    }
                    catch (Exception)
                    {
                        return TextKey.BackupAndRestoreFirmwareVersionConstraint;
                    }
                }


                return null;
            }
        }

        /// <summary>
        /// An error takes precedence over a warning, and the continue prompt appears only when
        /// neither applies. Both getters are recomputed on every access.
        /// </summary>
        public TextKey PrimaryMessage
        {
            get
            {
                if (ErrorMessage.HasValue)
                {
                    return ErrorMessage.Value;
                }
                else if (WarningMessage.HasValue)
                {
                    return WarningMessage.Value;
                }
                else
                {
                    return TextKey.BackupAndRestoreContinueConfirm;
                }
            }
        }

        public class ManifestKVP
        {
            public string Key { get; set; }
            public string Value { get; set; }
            public string DebugToolTip { get; set; }
        }

        /// <summary>
        /// A lazy iterator that rebuilds six rows in a fixed order each time it is enumerated. For
        /// emulator backups the model is shown in generic form, and the IP address and serial
        /// number are replaced by "n/a".
        /// </summary>
        public IEnumerable<ManifestKVP> ManifestKVPs
        {
            get
            {
                var converter = new LanguageConverter();
                yield return new ManifestKVP()
                {
                    Key = LanguageConverter.ConvertTextKey(TextKey.BackupAndRestoreInfoModel),
                    Value = _backupSensorInfo.IsLikelyFromEmulator ? SensorFamily.PlatformIdentifier.ModelAsGenericModel(_backupSensorInfo.Model) : _backupSensorInfo.Model
                };

                yield return new ManifestKVP()
                {
                    Key = LanguageConverter.ConvertTextKey(TextKey.BackupAndRestoreInfoSensorName),
                    Value = _backupSensorInfo.SensorName
                };

                yield return new ManifestKVP()
                {
                    Key = LanguageConverter.ConvertTextKey(TextKey.BackupAndRestoreInfoIPAddress),
                    Value = _backupSensorInfo.IsLikelyFromEmulator ? "n/a" : new IPv4Address(_backupSensorInfo.IPAddress).Text
                };

                yield return new ManifestKVP()
                {
                    Key = LanguageConverter.ConvertTextKey(TextKey.BackupAndRestoreInfoSerial),
                    Value = _backupSensorInfo.IsLikelyFromEmulator ? "n/a" : _backupSensorInfo.SerialNumber
                };

                yield return new ManifestKVP()
                {
                    Key = LanguageConverter.ConvertTextKey(TextKey.BackupAndRestoreInfoFirmwareVersion),
                    Value = Versions.Format(_backupSensorInfo.FirmwareVersion, _backupSensorInfo.ReleaseType, _backupSensorInfo.BuildNumber)
                };

                yield return new ManifestKVP()
                {
                    Key = LanguageConverter.ConvertTextKey(TextKey.Backup_DateTimeLabel),
                    Value = $"{_backupDateTime.ToString("MMMM dd, yyyy")} {_backupDateTime.ToShortTimeString()}"
                };
                yield break;
            }
        }

        private bool _restoreUserProfiles;

        public bool RestoreUserProfiles
        {
            get => _restoreUserProfiles;
            set => Set(() => RestoreUserProfiles, ref _restoreUserProfiles, value);
        }

        /// <summary>
        /// A new command is built on every get. It can execute only while ErrorMessage is null, so
        /// errors block continuing while warnings do not.
        /// </summary>
        public DelegateCommand ContinueCommand
        {
            get
            {
                var command = new DelegateCommand(
                param =>
                {
                    // ContinueOk is set before closing, so the caller sees true once Show returns.
                    ContinueOk = true;
                    CloseWindow();
                },
                param => ErrorMessage == null
                );

                return command;
            }
        }

        public DelegateCommand CloseWindowCommand
        {
            get
            {
                // Closing through this command leaves ContinueOk at false, which the caller treats
                // as a cancel.
                var command = new DelegateCommand(param => { CloseWindow(); });
                return command;
            }
        }

        public void CloseWindow()
        {
            // Runs on the UI dispatcher and closes every open window bound to this instance.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                foreach (Window window in System.Windows.Application.Current.Windows)
                {
                    if (window.DataContext == this)
                        window.Close();
                }
            }));
        }

        public static void Show(BackupRestoreConfirmWindowViewModel viewModel)
        {
            // The dialog is modal, so this returns only after the window closes. The blur is
            // removed in finally even if showing fails.
            Invoke(() =>
            {
                try
                {
                    Helpers.PopUpHelper.BlurParent();

                    var window = new BackupRestoreConfirmWindowView() { DataContext = viewModel, Owner = System.Windows.Application.Current.MainWindow };
                    window.ShowDialog();
                }
                finally
                {
                    Helpers.PopUpHelper.UnBlurParent();
                }
            });
        }
    }
}
