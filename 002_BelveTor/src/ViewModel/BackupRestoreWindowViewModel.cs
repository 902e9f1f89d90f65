/*
 * Backs up a sensor or emulator configuration into a zip archive (.sbk) of named binary entries,
 * and restores one such archive onto a device. The backup command asks for a target file, closes
 * the dialog and runs BackupPerform on a background task. BackupPerform gathers the entries
 * through BackupSetDownload, directly or through an emulator started by BackupSetEmulator, and
 * writes each one to the archive. The restore command reads the current device info and the
 * archive's sensorinfo.bin, asks for confirmation, then PerformRestore uploads device.settings and
 * every "<slot>.idb" entry. While either runs, descriptor.BackupRestoreProgress holds the progress
 * object, and a ClosePreventer handler adds a warning to any close request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Timers;
using System.Windows;

using Microsoft.Win32;

using log4net;

using BelveTor.Common.WPF;
using BelveTor.Helpers;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Model.CloseInterrupt;
using BelveTor.Model.ErrorHandling;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.MemoryCore.Payloads;
using BelveTor.Services;
using BelveTor.View;

// ReSharper disable InconsistentNaming

namespace BelveTor.ViewModel
{
	/// <summary>
	/// View model of the backup/restore dialog. Its commands close the dialog and hand the work to
	/// a background task; the static members do the actual transfer and can also be called without
	/// the dialog.
	/// </summary>
	public class BackupRestoreWindowViewModel: ViewModelBase
	{
		public bool IsUserProfileSupported { get; set; }

		private readonly BaseSensorDescriptor _descriptor;

		/// <summary>
		/// mwvm is only used for emulator descriptors, to start an emulator. When it is null,
		/// restore skips starting one, and an emulator backup yields an empty entry set.
		/// </summary>
		public BackupRestoreWindowViewModel(BaseSensorDescriptor descriptor, MainWindowViewModel mwvm)
		{
			_descriptor = descriptor;
			_mwvm = mwvm;
		}

		public static string BackupFileDialogFilter { get { return "Backup files|*.sbk|All Files|*.*"; } }

		/// <summary>
		/// Removes every character that Path.GetInvalidFileNameChars reports, so "Cam:1/A" becomes
		/// "Cam1A"; valid characters keep their order.
		/// </summary>
		public static string DefaultFileName(BaseSensorDescriptor descriptor)
		{
			string fileName = descriptor.DefaultFileName();

			char[] invalidChars = Path.GetInvalidFileNameChars();

			string result = new string(fileName.Where(x => !invalidChars.Contains(x)).ToArray());

			return result;
		}

		/// <summary>
		/// Returns null when the dialog is cancelled or closed (ShowDialog gives false or null). On
		/// OK it returns the chosen file and remembers its folder.
		/// </summary>
		public static FileInfo SaveFileDialogShow(BaseSensorDescriptor descriptor)
		{
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.FileName = DefaultFileName(descriptor);
			dialog.DefaultExt = ".sbk";
			dialog.Filter = BackupFileDialogFilter;
			dialog.InitialDirectory = SensorPaths.BackupFileLocation;

			bool? dialogResult = dialog.ShowDialog();

			if (dialogResult == null)
				return null;

			if (!((bool)dialogResult))
				return null;

			FileInfo result = new FileInfo(dialog.FileName);

			// Stored so the next save or open dialog starts in the same folder.
			SensorPaths.BackupFileLocation = result.DirectoryName;

			return result;
		}

		private DelegateCommand _backupCommand;
		/// <summary>
		/// Created once on first access; CanExecute reads IsBackupEnabled on every query.
		/// </summary>
		public DelegateCommand BackupCommand
		{
			get
			{
				if (_backupCommand == null)
				{
					_backupCommand = new DelegateCommand((param) =>
					{
						var fileName = SaveFileDialogShow(_descriptor);

						if (fileName == null)
							return;

						// The dialog is closed before the work starts. Progress is then shown
						// through descriptor.BackupRestoreProgress, not through this window.
						CloseWindow(null);

						// Nothing awaits this task; BackupPerform catches and registers its own
						// errors.
						System.Threading.Tasks.Task.Run(() =>
						{
							BackupPerform(_descriptor, fileName, null, _mwvm);
						});

					}, (param) => { return IsBackupEnabled; });
				}

				return _backupCommand;
			}
		}

		private readonly MainWindowViewModel _mwvm;

		public bool IsBackupEnabled { get; set; }

		/// <summary>
		/// A new command is built on every get, unlike BackupCommand, which is cached.
		/// </summary>
		public DelegateCommand RestoreCommand
		{
			get
			{
				return new DelegateCommand(() =>
				{
					// ---
					OpenFileDialog dialog = new OpenFileDialog();
					dialog.Filter = BackupFileDialogFilter;
					dialog.InitialDirectory = SensorPaths.BackupFileLocation;

					bool? dialogResult = dialog.ShowDialog();

					if (dialogResult == null)
						return;

					if (!((bool)dialogResult))
						return;

					var fileName = dialog.FileName;

					// CloseWindow runs synchronously on the UI thread, so the dialog is gone
					// before the background task starts.
					CloseWindow(null);
					// ---

					System.Threading.Tasks.Task.Run(() =>
					{
						MainWindowViewModel.EmulatorLiteInfo emuInfo = null;

						try
						{
							// Overall progress is split into a download part (1.0) and an upload
							// part (9.0); the upload part is handed to PerformRestore.
							ProgressCompositeVM totalProgress = new ProgressCompositeVM();
							var downloadProgress = totalProgress.AddPart(1.0);
							var uploadProgress = totalProgress.AddPart(9.0);
							totalProgress.ProgressChanged += (s, e) => { _log.DebugFormat("totalProgress:{0}", e); };

							totalProgress.CurrentStatus = TextKey.StatusBackupRestoreUploadingConfiguration;

							// Published for the UI until the finally block clears it, on success,
							// cancel or failure.
							_descriptor.BackupRestoreProgress = totalProgress;

							// An emulator has to be running before it can be read. If its service
							// does not become Available, the restore stops here; the finally block
							// still stops the service and kills the emulator process.
							if (_descriptor is EmulatorDescriptor && _descriptor.IsEmulator && _mwvm != null)
							{
								emuInfo = new MainWindowViewModel.EmulatorLiteInfo(_descriptor as EmulatorDescriptor);
								_mwvm.EmulatorStartLiteCommand.Execute(emuInfo);
								if (emuInfo.Service == null || emuInfo.Service.ServiceState != ServiceStateType.Available)
									return;
							}

							// ---
							ApplicationService.Instance.SkipAutoLogin = true;
							_descriptor.RequestId = StandardImportHeader.IMPORT_HEADER_DOWNLOAD_SENSOR_INFO;
							SensorInfo2 sensorInfo = DownloadSensorInfo(_descriptor);

							// Overwrite 
							ProcessSensorInfoForEmulatorBackup(_descriptor as EmulatorDescriptor, ref sensorInfo);

							// Increment progress for the download
							downloadProgress.Report(1);

							// Compatible Platform and Version Info
							CompatiblePlatformAndVersionInfo compatPlatVersionInfo = null;
							// ReSharper disable once ConvertIfStatementToConditionalTernaryExpression
							if (sensorInfo.SupportsPlaformIDAndVersionInfo)
								compatPlatVersionInfo = DownloadCompatiblePlatformAndVersionInfo(_descriptor, (emuInfo != null) ? emuInfo.Service : null);
							else
							{
								compatPlatVersionInfo = new CompatiblePlatformAndVersionInfo();
								compatPlatVersionInfo.SetToDefault2MPGrayscale();
							}

							// The backup archive is opened read-only; it stays open through
							// confirmation and upload because PerformRestore reads entries from
							// it.
							using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
							{
								using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Read))
								{
									// ---
									var sensorInfoEntry = archive.GetEntry("sensorinfo.bin");

									// Sized to the uncompressed length of the entry.
									byte[] buffer = new byte[sensorInfoEntry.Length];

									using (var s = sensorInfoEntry.Open())
									{
										s.Read(buffer, 0, (int)sensorInfoEntry.Length);
									}

									// Parsed the same way as live sensor info, so the confirmation
									// view can compare both structs.
									SensorInfo2 backupSensorInfo = TOCUtils.BytesToStruct<SensorInfo2>(buffer);
									backupSensorInfo.HandleBackwardCompatibility();

									// ---
									var timestamp = archive.Entries.Min(e => e.LastWriteTime).DateTime;

									// ---
									var confirmWindowViewModel = new BackupRestoreConfirmWindowViewModel(new FileInfo(fileName), sensorInfo, backupSensorInfo, compatPlatVersionInfo, timestamp);
									// ContinueOk is read after Show returns. When it is false, the
									// restore ends here and nothing is uploaded.
									BackupRestoreConfirmWindowViewModel.Show(confirmWindowViewModel);

									if (!confirmWindowViewModel.ContinueOk)
										return;

									// ---
									PerformRestore(_descriptor, archive, uploadProgress, totalProgress, (emuInfo != null) ? emuInfo.Service : null, confirmWindowViewModel.RestoreUserProfiles);
								}
							}

							totalProgress.Report(1);
						}
						catch (Exception error)
						{
							// Because nothing awaits the task, failures are registered here
							// instead of being rethrown.
							RuntimeError.Register(ErrorLocationType.BackupRestoreLegacy, ErrorCodeType.DASBackupRestore, error);
						}
						finally
						{
							// Runs on every exit path, including the early returns above, so the
							// emulator never stays running after a restore attempt.
							_descriptor.BackupRestoreProgress = null;
							ApplicationService.Instance.SkipAutoLogin = false;
							if (emuInfo != null)
							{
								if (emuInfo.Service != null)
									emuInfo.Service.StopService();

								if (emuInfo.EmulatorProcess != null)
									emuInfo.KillEmulatorProcess();
							}
						}
					});
				}, () => { return IsRestoreEnabled; });
			}
		}

		public bool IsRestoreEnabled { get; set; }

		/// <summary>
		/// Errors are registered, never thrown to the caller; descriptor.BackupRestoreProgress is
		/// always reset at the end. The optional arguments are passed on to the download helpers.
		/// </summary>
		public static void BackupPerform(BaseSensorDescriptor descriptor, FileInfo fileName, MaintenanceService maintService = null, MainWindowViewModel mwvm = null)
		{
			try
			{
				// The close warning is only registered for the lifetime of this using block.
				using (new ClosePreventer(CloseInterruptManager_CloseRequested_DuringBackup))
				{

					// ---
					ProgressCompositeVM totalProgress = new ProgressCompositeVM();
					// The download part is given 0.9 and the archive-writing part 0.10.
					var downloadProgress = totalProgress.AddPart(0.9);
					var uploadProgress = totalProgress.AddPart(0.10);
					totalProgress.CurrentStatus = TextKey.StatusBackupRestoreReadingConfiguration;
					totalProgress.ProgressChanged += (s, e) => { _log.DebugFormat("totalProgress:{0}", e); };

					descriptor.BackupRestoreProgress = totalProgress;

					Dictionary<string, byte[]> bytes = null;

					// ---
					if (descriptor is SensorDescriptor)
						bytes = BackupSetDownload(descriptor as SensorDescriptor, downloadProgress, maintService);
					else if (descriptor is EmulatorDescriptor)
						bytes = BackupSetEmulator(descriptor as EmulatorDescriptor, downloadProgress, mwvm);
					else
					{
						// For any other descriptor type this breaks into an attached debugger and
						// writes an archive with no entries.
						Debugger.Break();
						bytes = new Dictionary<string, byte[]>();
					}

					downloadProgress.Report(1);

					// ---
					using (var fileStream = new FileStream(fileName.FullName, FileMode.Create))
					{
						// Each dictionary key becomes one entry name, for example
						// "sensorinfo.bin", "device.settings" or "7.idb".
						using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Update))
						{
							foreach (var item in bytes)
							{
								var entry = archive.CreateEntry(item.Key);

								// BinaryWriter.Write(byte[]) writes the raw bytes with no length
								// prefix, so restore can read an entry back by its Length alone.
								using (BinaryWriter writer = new BinaryWriter(entry.Open()))
								{
									writer.Write(item.Value);
								}
							}
						}
					}

					uploadProgress.Report(1);

					totalProgress.Report(1);
				}
			}
			catch(Exception error)
			{
				RuntimeError.Register(ErrorLocationType.BackupRestoreLegacy, ErrorCodeType.HostSoftwareBackup, error);
			}
			finally
			{
				descriptor.BackupRestoreProgress = null;
			}
		}

		/// <summary>
		/// Without a service, this starts the application-wide MaintenanceService, calls itself
		/// with it and always stops it afterwards. With a service, it downloads sensor info, PC
		/// info, a timestamp, device settings and every inspection slot into a name-to-bytes map.
		/// </summary>
		public static Dictionary<string, byte[]> BackupSetDownload(BaseSensorDescriptor descriptor, IProgress<double> progress, MaintenanceService maintService = null)
		{
			ProgressCompositeVM totalProgress = new ProgressCompositeVM();
			// Child progress is forwarded to the caller's progress object.
			totalProgress.ProgressChanged += (s, e) => { progress.Report(e); };

			// We need to read certain bits of binary data.
			// Sensor Info
			// PCInfo
			// All the inspections that are downloaded
			// Device Settings

			if (maintService == null)
			{
				var startProgress = totalProgress.AddPart(1);
				var workProgress = totalProgress.AddPart(10);

				var maintService2 = ApplicationService.Instance.MaintenanceService;
				var channelStatus = maintService2.ChannelStatus;
				// The channel status is listed in the session's channel list on the UI thread
				// while the service is in use, and removed in finally.
				ViewModelBase.BeginInvoke(() =>
				                          	{
				                          		ApplicationService.Instance.VESensorSessionService.ChannelStatusList.Add(channelStatus);
				                          	});

				try
				{
					_log.DebugFormat("MaintenanceService.Starting");
					// With a non-null service, the recursive call below takes the download branch.
					maintService2.StartServiceWaitForComplete(descriptor, TimeSpan.FromSeconds(10));
					_log.DebugFormat("MaintenanceService.Started");

					startProgress.Report(1);

					var result = BackupSetDownload(descriptor, progress, maintService2);

					return result;
				}
				finally
				{
					_log.DebugFormat("MaintenanceService.Stopping");
					// Runs even when the download throws, so the service never stays started.
					maintService2.StopServiceWaitForComplete(false, TimeSpan.FromSeconds(10));
					_log.DebugFormat("MaintenanceService.Stopped");

					workProgress.Report(1);

					ViewModelBase.BeginInvoke(() =>
					                          	{
					                          		ApplicationService.Instance.VESensorSessionService.ChannelStatusList.Remove(channelStatus);
					                          	});
				}
			}
			else
			{
				_log.DebugFormat("Start");

				// ---
				var sensorInfoProgress = totalProgress.AddPart(1);
				var pcInfoProgress = totalProgress.AddPart(1);
				var deviceSettingsProgress = totalProgress.AddPart(1);
				var inspectionsProgress = totalProgress.AddPart(7);

				Dictionary<string, byte[]> dataSet = new Dictionary<string, byte[]>();

				// Sensor Info
				_log.DebugFormat("SensorInfo.Started");
				byte[] sensorInfoBytes = maintService.DownloadSensorInfoFromSensor(true);

				// Overwrite with proper information
				ProcessSensorInfoForEmulatorBackup(descriptor as EmulatorDescriptor, ref sensorInfoBytes);

				dataSet.Add("sensorinfo.bin", sensorInfoBytes);
				_log.DebugFormat("SensorInfo.Completed size={0}", sensorInfoBytes.Length);

				sensorInfoProgress.Report(1);

				// PC Info (current machine)
				_log.DebugFormat("PCInfo.Started");
				var pcInfo = PCInfo.CreateCurrent();
				byte[] pcInfoBytes = TOCUtils.StructToBytes(pcInfo);

				dataSet.Add("pcinfo.bin", pcInfoBytes);


				// Local time in the sortable "s" pattern (yyyy-MM-ddTHH:mm:ss), encoded with
				// Encoding.Default.
				dataSet.Add("backupdate.txt", System.Text.Encoding.Default.GetBytes(DateTime.Now.ToString("s")));

				_log.DebugFormat("PCInfo.Completed size={0}", pcInfoBytes.Length);

				// Inspections
				_log.DebugFormat("DownloadSlots.Started");
				// List of slots w/inspections
				var inspectionSlots = maintService.DownloadInspectionSlotListFromSensor();
				_log.DebugFormat("DownloadSlots.Completed");

				// Reported after the slot list arrives, not right after the PC info.
				pcInfoProgress.Report(1);


				_log.DebugFormat("DeviceSettings.Started");
				// Device Settings
				byte[] settingsBytes = maintService.DownloadDeviceSettingsFromSensor();
				dataSet.Add("device.settings", settingsBytes);
				_log.DebugFormat("DeviceSettings.Completed size={0}", settingsBytes.Length);

				deviceSettingsProgress.Report(1);

				// Process each payload sequentially
				int inspectionIndex = 0;
				foreach (UInt32 slotIndex in inspectionSlots)
				{
					_log.DebugFormat("Inspection.{0}.Started", slotIndex);

					// End of transmission only for very last one. False otherwise
					bool endOfTransmission = (inspectionIndex == (inspectionSlots.Count - 1));
					byte[] inspectionData = maintService.DownloadInspectionFromSensor((UInt16)slotIndex, endOfTransmission);

					_log.DebugFormat("Inspection.{0}.Completed Size={1}", slotIndex, inspectionData.Length);

					// Transform the inspection into a dataset
					TOCDataSet inspectionTocDataSet = new TOCDataSet(PayloadCore.BACKUP_DOWNLOAD, 1);
					inspectionTocDataSet.AddEntry(PayloadCore.INDEX_INSPECTION_FOLDER, 1, 0, slotIndex);
					inspectionTocDataSet.AddEntry(PayloadCore.PCINFO, 1, 0, PCInfo.CreateCurrent());
					inspectionTocDataSet.AddEntry(PayloadCore.RECHUNK_INSPECTION, 1, 0, inspectionData);

					// Write dataset to output
					using (MemoryStream ms = new MemoryStream())
					{
						using (BinaryWriter bw = new BinaryWriter(ms))
						{
							inspectionTocDataSet.Write(bw);
							var buffer = ms.ToArray();
							// The entry name is the slot number plus ".idb", so slot 12 becomes
							// "12.idb", the pattern PerformRestore filters for.
							dataSet.Add(string.Format("{0}.idb", slotIndex), buffer);
							// ---
						}
					}

					inspectionIndex++;

					// After two of four slots this reports 0.5 of the inspections part.
					inspectionsProgress.Report((double)inspectionIndex / (double)inspectionSlots.Count);
				}

				// Shutdown
				_log.DebugFormat("End");

				progress.Report(1);

				// ---
				return dataSet;
			}
		}

		/// <summary>
		/// Converts the bytes to the struct, applies the rewrite and serializes it back. The round
		/// trip happens even when descriptor is null.
		/// </summary>
		private static void ProcessSensorInfoForEmulatorBackup(EmulatorDescriptor descriptor, ref byte[] sensorInfoBytes)
		{
			var sensorInfo = TOCUtils.BytesToStruct<SensorInfo2>(sensorInfoBytes);

			ProcessSensorInfoForEmulatorBackup(descriptor, ref sensorInfo);

			sensorInfoBytes = TOCUtils.StructToBytes(sensorInfo);
		}

		/// <summary>
		/// Replaces the model, name and platform fields with the emulator family's values so the
		/// backup describes the emulated device. A null descriptor leaves the struct untouched.
		/// </summary>
		private static void ProcessSensorInfoForEmulatorBackup(EmulatorDescriptor descriptor, ref SensorInfo2 sensorInfo)
		{
			if (descriptor == null)
				return;

			if (descriptor.SensorFamily != null)
				sensorInfo.Model = descriptor.SensorFamily.Model;
			else
				Debugger.Break();

			// Without a family the downloaded model remains; if it is empty, the descriptor's
			// DeviceType is used.
			if (sensorInfo.Model == "")
				sensorInfo.Model = descriptor.DeviceType;

			sensorInfo.SensorName = "<Created using Emulator>";

			if (descriptor.SensorFamily != null)
				sensorInfo.PlatformID = descriptor.SensorFamily.PlatformID;

			if (descriptor.SensorFamily != null)
				sensorInfo.PlatformVersion = descriptor.SensorFamily.PlatformVersion;
		}

		/// <summary>
		/// Starts a lightweight emulator through mwvm, downloads from its service and then stops
		/// that service and kills the emulator process, even on failure. If emuInfo.Service is
		/// null, BackupSetDownload starts the application-wide service instead.
		/// </summary>
		public static Dictionary<string, byte[]> BackupSetEmulator(EmulatorDescriptor descriptor, IProgress<double> progress, MainWindowViewModel mwvm)
		{
			if (mwvm != null)
			{
				MainWindowViewModel.EmulatorLiteInfo emuInfo = new MainWindowViewModel.EmulatorLiteInfo(descriptor);

				mwvm.EmulatorStartLiteCommand.Execute(emuInfo);

				try
				{
					return BackupSetDownload(descriptor, progress, emuInfo.Service);
				}
				finally
				{
					if (emuInfo.Service != null)
						emuInfo.Service.StopService();

					if (emuInfo.EmulatorProcess != null)
						emuInfo.KillEmulatorProcess();
				}
			}

			// Reached only when mwvm is null: breaks into an attached debugger and returns an
			// empty set.
			Debugger.Break();
			return new Dictionary<string, byte[]>();
		}

		/// <summary>
		/// Reads the four characters after "Insp" in a name shaped like "InspNNNN.idr", so
		/// "Insp0042.idr" gives 42. Any other name gives 0, the same value as "Insp0000.idr".
		/// </summary>
		private static int DetermineSlotNumber(string inspectionFilePath)
		{
			// Inspxxxx.idr

			string fileName;

			try
			{
				// Path.GetFileName can throw for a malformed path; that case also counts as 0.
				fileName = Path.GetFileName(inspectionFilePath);
			}
			catch
			{
				return 0;
			}

			if (fileName == null)
				return 0;

			if (
				(fileName.Length != 12) ||
				(fileName[0] != 'I') ||
				(fileName[1] != 'n') ||
				(fileName[2] != 's') ||
				(fileName[3] != 'p') ||
				(fileName[8] != '.') ||
				(fileName[9] != 'i') ||
				(fileName[10] != 'd') ||
				(fileName[11] != 'r')
				)
				return 0;

			string strSlotNum = fileName.Substring(4, 4);

			int slotNum = 0;

			// Int32.TryParse also accepts a sign, so "Insp-001.idr" gives -1.
			if (!Int32.TryParse(strSlotNum, out slotNum))
				return 0;

			return slotNum;
		}

		/// <summary>
		/// Reads a whole file into a buffer. A missing file gives an empty array; any other failure
		/// breaks into an attached debugger and gives null.
		/// </summary>
		private static byte[] CopyDeviceSettingsForEmulator()
		{
			try
			{
				FileStream fs = new FileStream(@"C:\Users\Public\Documents\Contoso Vision Manager\Cache\Emulators\VE 2MP\Default\P6000\Settings\Device.cfg", FileMode.Open, FileAccess.Read);
				byte[] buffer = new byte[fs.Length];
				fs.Read(buffer, 0, (int)fs.Length);
				return buffer;
			}
			catch (FileNotFoundException)
			{
				return new byte[] { };
			}
			catch (Exception)
			{
				Debugger.Break();
				return null;
			}
		}

		/// <summary>
		/// Uses the application-wide MaintenanceService. It starts the service only when it is not
		/// Available, then stops it again only in that case, so a service that was already running
		/// stays running.
		/// </summary>
		public static SensorInfo2 DownloadSensorInfo(BaseSensorDescriptor descriptor)
		{
			_log.DebugFormat("DownloadSensorInfo.Start");
			var startedFlag = false;
			try
			{
				// ---
				var timeout = DateTime.Now + TimeSpan.FromSeconds(10);
	
				if (ApplicationService.Instance.MaintenanceService.ServiceState != ServiceStateType.Available)
				{
					ApplicationService.Instance.StartService(descriptor);
					startedFlag = true;
					// Polls every 10 ms; the 10 s limit counts from the start of the method, and
					// exceeding it throws TimeoutException.
					while (ApplicationService.Instance.MaintenanceService.ServiceState != ServiceStateType.Available)
					{
						System.Threading.Thread.Sleep(10);
						if (DateTime.Now > timeout)
							throw new TimeoutException("Timeout starting service");
					}
				}

				var data = ApplicationService.Instance.MaintenanceService.DownloadSensorInfoFromSensor();

				// Applied here so callers always get the adjusted struct, as with the backup's own
				// copy.
				data.HandleBackwardCompatibility();

				return data;
			}
			finally
			{
				if ((ApplicationService.Instance.MaintenanceService != null) && (startedFlag))
				{
					ApplicationService.Instance.StopMaintenanceService();
					_log.DebugFormat("DownloadSensorInfo.Complete");
				}
			}
		}

		/// <summary>
		/// When no service is given, a new MaintenanceService is created, started with the same 10
		/// s polling limit and stopped in finally. A passed-in service is used as is and left
		/// running.
		/// </summary>
		public static CompatiblePlatformAndVersionInfo DownloadCompatiblePlatformAndVersionInfo(BaseSensorDescriptor descriptor, MaintenanceService maintService)
		{
			_log.DebugFormat("DownloadCompatiblePlatformAndVersionInfo.Start");
			var startedFlag = false;
			try
			{
				// ---
				var timeout = DateTime.Now + TimeSpan.FromSeconds(10);

				// ---
				if (maintService == null)
				{
					maintService = new MaintenanceService();
					maintService.StartService(descriptor);
					startedFlag = true;
					while (maintService.ServiceState != ServiceStateType.Available)
					{
						System.Threading.Thread.Sleep(10);
						if (DateTime.Now > timeout)
							throw new TimeoutException("Timeout starting service");
					}
				}

				// ---
				return maintService.DownloadCompatibleInspectionPlatformListFromSensor();
			}
			finally
			{
				if ((maintService != null) && (startedFlag))
				{
					maintService.StopService();
					_log.DebugFormat("DownloadCompatiblePlatformAndVersionInfo.Complete");
				}
			}
		}

		/// <summary>
		/// Resizes the buffer to the entry's length and reads until it is full or the stream ends;
		/// for a 5000-byte entry, reads of 4096 and 904 bytes fill it. Array.Resize can return a
		/// different array, so callers must use the return value.
		/// </summary>
		private static byte[] ExtractZipEntryToBuffer(ZipArchiveEntry entry, byte[] buffer)
		{
			Array.Resize(ref buffer, (int)entry.Length);

			using (var itemStream = entry.Open())
			{
				int offset = 0;
				while (offset < buffer.Length)
				{
					int read = itemStream.Read(buffer, offset, buffer.Length - offset);
					if (read <= 0)
						break;
					offset += read;
				}
			}

			return buffer;
		}

		/// <summary>
		/// Enters restore mode, uploads device settings and then every "&lt;slot&gt;.idb" entry. A
		/// service created here is started, then rebooted and stopped in finally; a passed-in
		/// service is not. Errors are registered, not thrown.
		/// </summary>
		public static void PerformRestore(BaseSensorDescriptor descriptor, ZipArchive archive, IProgress<double> progress2, ProgressCompositeVM statusProgress, MaintenanceService maintService, bool restoreUserProfiles)
		{
			_log.DebugFormat("Start");

			ProgressCompositeVM totalProgress = new ProgressCompositeVM();
			// progress2 receives the numeric progress; statusProgress is only used for its status
			// text.
			totalProgress.ProgressChanged += (s, e) => { progress2.Report(e); };

			var startProgress = totalProgress.AddPart(1);
			var modeProgress = totalProgress.AddPart(1);
			var settingsProgress = totalProgress.AddPart(1);
			var inspectionsProgress = totalProgress.AddPart(7);
			var rebootProgress = totalProgress.AddPart(1);
			
			bool createdService = false;

			if (maintService == null)
			{
				maintService = new MaintenanceService();
				createdService = true;
			}

			// Added synchronously on the UI thread before any work; removed in finally.
			ViewModelBase.Invoke(() =>
				{
					ApplicationService.Instance.VESensorSessionService.ChannelStatusList.Add(maintService.ChannelStatus);
				});

			try
			{
				using (new ClosePreventer(CloseInterruptManager_CloseRequested_DuringRestore))
				{
					byte[] buffer = new byte[] { };

					statusProgress.CurrentStatus = TextKey.StatusBackupRestoreInitializing;

					DateTime timeout = DateTime.Now + TimeSpan.FromSeconds(10);

					if (createdService)
					{
						// Only a service created here is started; a passed-in one is expected to
						// be running already.
						maintService.StartServiceWaitForComplete(descriptor, TimeSpan.FromSeconds(5));
					}

					_log.DebugFormat("MaintenanceService.Started");

					startProgress.Report(1);

					statusProgress.CurrentStatus = TextKey.StatusBackupRestoreChangingOperationMode;

					_log.DebugFormat("EnterRestoreMode.Started");
					// The flag passed is the inverse of restoreUserProfiles.
					maintService.EnterRestoreMode(!restoreUserProfiles);
					_log.DebugFormat("EnterRestoreMode.Completed");

					modeProgress.Report(1);

					statusProgress.CurrentStatus = TextKey.StatusBackupRestoreUploadingConfiguration;

					// Device Settings
					_log.DebugFormat("DeviceSettings.Started");
					// If the archive has no "device.settings" entry, extraction fails; the failure
					// is registered below and the finally block still runs.
					maintService.UploadDeviceSettingsToSensor(ExtractZipEntryToBuffer(archive.GetEntry("device.settings"), buffer));
					_log.DebugFormat("DeviceSettings.Completed");

					settingsProgress.Report(1);

					// Process each payload sequentially
					int inspectionIndex = 0;

					// Keeps names of the form "<ushort>.idb": "12.idb" matches, while "12.idb.bak"
					// (three parts), "70000.idb" (out of range) and "sensorinfo.bin" do not.
					var inspectionPaths = archive.Entries.Where(backupEntry =>
					{
						// Split on the '.' the name returns 2 strings
						var nameParts = backupEntry.Name.Split(new char[] { '.' });

						if (nameParts.Length != 2)
							return false;

						// Check the second string for the idb extension
						if (nameParts[1] != "idb")
							return false;

						// Try and parse the first string as a ushort
						ushort id;
						if (!ushort.TryParse(nameParts[0], out id))
							return false;

						return true;
					}).ToList();

					foreach (var inspectionPath in inspectionPaths)
					{
						// Parse cannot fail here, because the filter above already checked the
						// name.
						ushort inspectionNumber = ushort.Parse(inspectionPath.Name.Split(new char[] { '.' })[0]);

						// The same buffer is reused and resized for each entry.
						buffer = ExtractZipEntryToBuffer(inspectionPath, buffer);
						byte[] inspectionData;

						// This is a bit of a hack, we know there is a single IDB per file,
						// So we simply pull the data directly from it.
						using (MemoryStream ms = new MemoryStream(buffer))
						{
							using (BinaryReader br = new BinaryReader(ms))
							{
								// Reads back the dataset written by BackupSetDownload and takes
								// only the RECHUNK_INSPECTION payload.
								var dataset = TOCDataSet.Read(br);
								inspectionData = dataset[PayloadCore.RECHUNK_INSPECTION];
							}
						}

						_log.DebugFormat("Inspection.{0}.Started Size={1}", inspectionNumber, inspectionData.Length);
						// Uploads follow the order of the archive's entries.
						maintService.UploadInspectionToSensor(inspectionNumber, inspectionData);
						_log.DebugFormat("Inspection.{0}.Completed ", inspectionNumber);
						
						inspectionIndex++;

						inspectionsProgress.Report((double)inspectionIndex / (double)inspectionPaths.Count);
					}
				}
			}
			catch (Exception error)
			{
				RuntimeError.Register(ErrorLocationType.BackupRestoreLegacy, ErrorCodeType.DASBackupRestore, error);
			}
			finally
			{
				if (maintService != null)
				{
					if (createdService)
					{
						statusProgress.CurrentStatus = TextKey.StatusBackupRestoreRebooting;
						_log.DebugFormat("RebootSensor.Started");
					}

					// Only a service created here reboots the sensor, and it does so even after a
					// failed restore.
					if (createdService)
					{
						maintService.RebootSensor();
						_log.DebugFormat("RebootSensor.Completed");
					}

					rebootProgress.Report(1);

					if (createdService)
					{
						maintService.StopService();
						_log.DebugFormat("maintService.StopService");
					}

					// The status is captured before the removal is queued on the UI thread.
					var channelStatus = maintService.ChannelStatus;
					ViewModelBase.BeginInvoke(() =>
						{
							ApplicationService.Instance.VESensorSessionService.ChannelStatusList.Remove(channelStatus);
						});
				}

				_log.DebugFormat("End");

				totalProgress.Report(1);
			}
		}

		/// <summary>
		/// Created once on first access; the parameter is passed on to CloseWindow.
		/// </summary>
		public DelegateCommand CloseWindowCommand
		{
			get
			{
				if (_closeWindowCommand == null)
				{
					_closeWindowCommand = new DelegateCommand((param) =>
					{
						CloseWindow(param);
					});
				}

				return _closeWindowCommand;
			}
		}
		private DelegateCommand _closeWindowCommand;

		/// <summary>
		/// Closes, on the UI thread and synchronously, every window whose DataContext is this view
		/// model. param is not used.
		/// </summary>
		public void CloseWindow(object param)
		{
			Application.Current.Dispatcher.Invoke(() =>
			{
				foreach (Window item in Application.Current.Windows)
				{
					if (item.DataContext == this)
					{
						item.Close();
					}
				}
			});
		}

		/// <summary>
		/// Shows the dialog modally, owned by the main window, with the parent blurred; the blur is
		/// removed even if showing fails.
		/// </summary>
		public static void Show(BackupRestoreWindowViewModel viewModel)
		{
			ViewModelBase.Invoke(() =>
				{
					try
					{
						PopUpHelper.BlurParent();

						var window = new BelveTor.View.BackupRestoreWindowView();
						window.DataContext = viewModel;
						window.Owner = Application.Current.MainWindow;
						window.ShowDialog();
					}
					finally
					{
						PopUpHelper.UnBlurParent();
					}
				});
		}

		/// <summary>
		/// Handler used by BackupPerform's ClosePreventer; it adds the backup warning to the close
		/// request.
		/// </summary>
		static void CloseInterruptManager_CloseRequested_DuringBackup(object sender, CloseRequestedEventArgs e)
		{
			e.Warnings.Add(new CloseWarning(TextKey.MsgClosingDuringBackup, true)); 
		}

		/// <summary>
		/// Handler used by PerformRestore's ClosePreventer; it adds the restore warning to the
		/// close request.
		/// </summary>
		static void CloseInterruptManager_CloseRequested_DuringRestore(object sender, CloseRequestedEventArgs e)
		{
			e.Warnings.Add(new CloseWarning(TextKey.MsgClosingDuringRestore, true)); 
		}

		/// <summary>
		/// Shared by the static and instance members for debug tracing.
		/// </summary>
		private static ILog _log = LogManager.GetLogger(typeof(BackupRestoreWindowViewModel));
	}
}
