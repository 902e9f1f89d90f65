/*
 * Part of SensorSessionService that sends sensor commands, pushes image files to the sensor, keeps
 * change sets in order and exposes the session's data values. Most command methods first check
 * _Sensor and their command value, then call ExecuteCommandOnServer only when that value has no
 * request pending, so a call made while busy is dropped rather than queued. RebootSensor and
 * ConfigurationReset each store a completion action and attach a handler that detaches itself and
 * runs the action once the request completes. The change-set handlers and
 * GetNextPendingCapturedInspection share _LastChangeSetIndex, raising it only for higher indexes
 * and copying it to the inspection capture service. The calibration setter and
 * PushCalibrationSettingsToServer serialize the settings and push the bytes to the server.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;


using BelveTor.Model;
using BelveTor.Model.Common;
using BelveTor.Model.DataExport;
using BelveTor.Model.Dictionary;
using BelveTor.Model.IndustrialProtocols;
using BelveTor.Model.Inspections;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.MemoryCore.Payloads;
using BelveTor.Model.UserProfiles;
using BelveTor.Model.Values;
using BelveTor.Model.ErrorHandling;


using BelveTor.Common;


namespace BelveTor.Services
{    
    public partial class SensorSessionService : ISensorController, IInspectionNotifier, INotifyPropertyChanged
    {
        /// <summary>
        /// Asks the sensor to flush its inspection logs. Both guards below throw rather than
        /// return, so a caller must wait until the session has a sensor and the flush command value
        /// is bound. The flush is sent only when the abort-publish command value exists and has no
        /// request pending; otherwise the call returns silently and nothing is kept to send later.
        /// </summary>
        public void FlushInspectionLogs()
        {
            // Ensure command value is initialized
            if (_Sensor == null)
            {
                throw new System.Exception("Attempt to FlushInspectionLogs when not up and running");
            }

            if (_InspectionLogsFlushCommandValue == null)
            {
                throw new System.Exception("Attempt to FlushInspectionLogs before command binding completed");
            }
            
            //Only issue the command if we are not currently pulling an inspection log
            //If serial command guard is null then there is no inspection logs to flush
            if ((_InspectionLogsAbortPublishCommandValue != null) && (!_InspectionLogsAbortPublishCommandValue.IsRequestPending))
                _InspectionLogsFlushCommandValue.ExecuteCommandOnServer();
        }

        
        /// <summary>
        /// Throws only when no sensor is set. A missing or busy reset command value makes the call
        /// a silent no-op, whereas FlushInspectionLogs throws for a missing command value.
        /// </summary>
        public void ResetInspectionResults()
        {
            // Ensure command value is initialized
            if (_Sensor == null)
            {
                throw new System.Exception("Attempt to Reset Inspection Results when not up and running");
            }
         
            //Only issue the command if we have a value and it's done
            if ((_InspectionResultsResetCommandValue != null) && (!_InspectionResultsResetCommandValue.IsRequestPending))
                _InspectionResultsResetCommandValue.ExecuteCommandOnServer();
        }

        /// <summary>
        /// True only while PushImagesToSensor is running its upload loop; any push started during
        /// that time returns at once without sending anything.
        /// </summary>
        public bool ImageIOBusy
        {
            get { return _ImageIOBusy; }
        }

        /// <summary>
        /// Sends each named file to the sensor, chosen by extension with case ignored: .ILG
        /// inspection logs are decoded and their image bytes are sent raw, .BMP files are sent as
        /// bitmaps, and any other extension is skipped. For example {"a.ilg", "b.txt", "c.BMP"}
        /// sends the image from a and the bitmap c, and ignores b. validateRequired only affects
        /// bitmaps; the export header of an .ILG image is checked on every call.
        /// </summary>
        public void PushImagesToSensor(string[] imageFileNames, bool validateRequired)
        {
            // The busy test comes before the null check, so a null array passed while a push is
            // running returns without throwing.
            if (_ImageIOBusy)
            {
                return;
            }

            if (imageFileNames == null)
            {
                throw new System.ArgumentNullException("imageFileNames");
            }
            // Set before the loop and cleared in the finally block, so an exception from a read or
            // a send still releases the flag for the next push.
            _ImageIOBusy = true;
            try
            {
                foreach (string ImageFileName in imageFileNames)
                {
                    //
                    // PLACE to Upload ILG to Live Sensor
                    //
                    if (ImageFileName.ToUpper().EndsWith(".ILG"))
                    {
                        CapturedInspection CapturedInspection = null;
                    
                        try
                        {
                            // Only ArgumentException is caught: it is registered as an ILG image
                            // push error and this file is skipped. Any other exception from
                            // opening or parsing the log leaves the loop and ends the whole push.
                            CapturedInspection = GetCapturedInspectionFromInspLogFIle(new FileInfo(ImageFileName));
                        }
                        catch (ArgumentException Ex)
                        {
                            //Register the fact that the data export failed
                            //So maybe the user can be informed about it.
                            RuntimeError.Register(ErrorLocationType.SCOPE_APP, ErrorCodeType.ILG_IMAGE_PUSH_FAILED, Ex.Message);
                        }

                        //Check that we have a .ILG inspection log
                        if (CapturedInspection != null)
                        {
                            // The raw buffer holds more than the image. The offset is where the
                            // 128-byte export header read by ValidateImageExportHeader begins, and
                            // the size is the image byte count; both are cast to uint for the
                            // maintenance service.
                            byte[] LiveImageBuf = CapturedInspection.CapturedImageBuffer.RawBufferBytes;
                            uint LiveImageImageOffset = (uint)CapturedInspection.CapturedImageBuffer.ImageOffset;
                            uint LiveImageImageSize = (uint)CapturedInspection.CapturedImageBuffer.ImageSizeBytes;

                            // Validate that we have a VSN Image export header and are going to be sending
                            // a properly sizes bank2 image to the sensor.
                            if ((ValidateImageExportHeader(LiveImageBuf, LiveImageImageOffset))  &&
                                (LiveImageBuf!= null) && (LiveImageImageSize > 0))
                            {
                                // Reached only when the header's width and height equal the
                                // sensor's maximum field of view and the image size is above zero;
                                // a log that fails these tests is skipped with no error
                                // registered.
                                _MaintenanceService.SendRawImageToSensor(LiveImageBuf, LiveImageImageOffset, LiveImageImageSize);
                            }

                        }
                    }
                    else if (ImageFileName.ToUpper().EndsWith(".BMP"))
                    {
                        // With validation on, a bitmap that is not the sensor's full field of view
                        // at 8 bits per pixel is skipped silently and no error is registered.
                        if (validateRequired)
                        {
                            // Check the Bitmap file to check if it is 640x480 and monochrome
                            if (ValidateBmpFile(ImageFileName))
                            {
                                _MaintenanceService.SendBmpToSensor(ImageFileName);
                            }
                        }
                        else
                        {
                            _MaintenanceService.SendBmpToSensor(ImageFileName);
                        }
                    }
                }
            }
            finally
            {
                _ImageIOBusy = false;
            }
            // Raised once after the whole list, and only when the loop ends normally; if an
            // exception leaves the loop, the finally block clears the busy flag but this event is
            // not raised. It is also raised when the list is empty or every file was skipped.
            _MaintenanceService.FireEvent_ImageSnapSentCompleted();
        }

        /// <summary>
        /// Decodes the bitmap with WPF's BitmapImage and returns true only when its pixel width and
        /// height equal the sensor's maximum field of view and it has 8 bits per pixel. For a
        /// sensor with a 640 by 480 field of view, a 640x480 8-bit file passes, while a 640x480
        /// 24-bit file or a 320x240 file fails. A missing file throws from the FileStream, and a
        /// file that cannot be decoded throws from EndInit.
        /// </summary>
        public bool ValidateBmpFile(string bmpFileName)
        {
            if (_Sensor == null)
            {
                throw new System.Exception("Attempt to validatate a BMP file when not fully connected");
            }

            //Info on the imaging classes can be found here
            //http://windowssdk.msdn.microsoft.com/en-us/library/ms752026.aspx            
            using (FileStream FStream = new FileStream(bmpFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                BitmapImage InputBMP = new BitmapImage();
                InputBMP.BeginInit();
                //Creates a stream from which the data will be read. 
                InputBMP.StreamSource = (Stream)FStream;
                // With CacheOption None no in-memory copy is made and the image is read from
                // FStream itself, so the image is used only inside this using block while the
                // stream is still open.
                InputBMP.CacheOption = BitmapCacheOption.None;
                InputBMP.EndInit();

                //
                // Validate that the file has the correct dimentions and "Bit Per Pixel"
                //
                if ((InputBMP.PixelWidth != _Sensor.FOVMaximumWidth) ||
                    (InputBMP.PixelHeight != Sensor.FOVMaximumHeight) ||
                    (InputBMP.Format.BitsPerPixel != 8))
                {
                    return false;
                }

                return true;
            }
        }


        /// <summary>
        /// Reads an .ILG log file as a table-of-contents data set, takes its INSPECTION_IMG_CAPT
        /// payload and decodes it into _capturedInspection. The reference returned is that field
        /// itself, so a later call resets and refills an object a caller may still hold. _dataSet
        /// is replaced on every call.
        /// </summary>
        private BelveTor.Model.MemoryCore.CapturedInspection GetCapturedInspectionFromInspLogFIle(FileInfo logFileName)
        {
            using (FileStream FStream = new FileStream(logFileName.FullName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            using (BinaryReader BReader = new BinaryReader(FStream))
            {
                // TOC Reader to load from file
                _dataSet = TOCDataSet.Read(BReader);

                // Callback form Payload dataset for Inspection Log
                byte[] inspBytes = _dataSet[PayloadType.INSPECTION_IMG_CAPT];

                // Reset before filling, so no header, buffer or parsed data from an earlier log
                // stays in the shared object.
                _capturedInspection.Reset();

                using (System.IO.MemoryStream mS = new System.IO.MemoryStream(inspBytes))
                using (System.IO.BinaryReader bR = new System.IO.BinaryReader(mS))
                {
                    var standardHeader = new StandardExportHeader();
                    // The header is read from the start of the payload and is given the count of
                    // bytes left; whatever it does not consume is taken as the capture data.
                    standardHeader.FromStream(bR, (int)(bR.BaseStream.Length - bR.BaseStream.Position));
                    // The bytes left after the header, e.g. a 10,000-byte payload whose header
                    // uses 200 bytes leaves 9,800.
                    int buffSize = (int)(bR.BaseStream.Length - bR.BaseStream.Position);

                    byte[] tempData = new byte[buffSize];
                    // On a MemoryStream a single Read returns every requested byte that remains,
                    // so tempData is filled in full.
                    bR.Read(tempData, 0, buffSize);

                    _capturedInspection.StandardExportHeader.CopyFrom(standardHeader);

                    // The payload is placed in RXBuffer and BytesReceived is set to its length
                    // before Parse, which decodes from that buffer.
                    _capturedInspection.RXBuffer.Prepare(tempData.Length);
                    Array.Copy(tempData, _capturedInspection.RXBuffer.Buffer, tempData.Length);
                    _capturedInspection.RXBuffer.BytesReceived = tempData.Length;

                    _capturedInspection.Parse();
                    // Builds the image buffers for CAPTURED_IMAGE_OBJECT_ID; PushImagesToSensor
                    // then reads the result through CapturedImageBuffer.
                    _capturedInspection.UpdateCapturedImageBuffers(Convert.ToInt32(CAPTURED_IMAGE_OBJECT_ID));

                    return _capturedInspection;
                }
            }
        }

        /// <summary>
        /// Copies the 128 bytes at BufferOffset into a scratch buffer, reads the header fields in
        /// order and returns true only when the width and height equal the sensor's maximum field
        /// of view. BinaryReader reads the integers little-endian. If fewer than 128 bytes follow
        /// BufferOffset, Array.Copy throws, and that exception is not caught in PushImagesToSensor.
        /// </summary>
        private bool ValidateImageExportHeader(byte[] ImageBuf, UInt32 BufferOffset)
        {
            if (_Sensor == null)
            {
                throw new System.Exception("Attempt to validatate a image export header when not fully connected");
            }


            byte[] imageBufData = new byte[128];
            for (int k = 0; k < 128; k++)
            {
                imageBufData[k] = 0;
            }

            // Extract just the image export header from the broader SPI message payload buffer.
            Array.Copy(ImageBuf, BufferOffset, imageBufData, 0, 128);

            using (MemoryStream mS = new MemoryStream(imageBufData))
            using (BinaryReader bR = new BinaryReader(mS))
            {
                // Skips the 16-character lead and three UInt32 fields (total length, header size
                // and the third field), so the next two reads are the width and the height.
                bR.ReadChars(16);
                bR.ReadUInt32(); // Total Length
                bR.ReadUInt32(); // Header Size
                bR.ReadUInt32(); // Image

                UInt16 imageWidth = bR.ReadUInt16();
                UInt16 imageHeight = bR.ReadUInt16();
                // The six UInt16 fields after the height are read only to advance through the
                // header; none of them is checked.
                bR.ReadUInt16();
                bR.ReadUInt16();
                bR.ReadUInt16();
                bR.ReadUInt16();
                bR.ReadUInt16();
                bR.ReadUInt16();

                // Validate that the file has the correct dimentions and "Bit Per Pixel"
                // Validate the image width and height
                if ((imageWidth != _Sensor.FOVMaximumWidth) ||
                    (imageHeight != _Sensor.FOVMaximumHeight))
                {
                    // Any size other than exactly the maximum field of view is rejected, e.g. a
                    // 640x480 image for a sensor whose field of view is 752x480.
                    return false;
                }
                // if image is greater than sensors' native dimensions, we can't handle that
                if ((imageWidth > _Sensor.FOVMaximumWidth) ||
                    (imageHeight > _Sensor.FOVMaximumHeight))
                {
                    return false;
                }

                // Image not over size
                return true;
            }
        }

        /// <summary>
        /// Sends the reboot command and calls completionAction when the command value reports that
        /// its request has completed. If the command value is not bound yet, or a request is
        /// already pending, the method returns without sending and the action is never called, so a
        /// caller cannot count on the callback in those cases.
        /// </summary>
        public void RebootSensor(Action completionAction)
        {
            // Ensure command value is initialized
            if (_Sensor == null)
            {
                throw new System.Exception("Attempt to reboot when not up and running");
            }
            // Checked before the binding and busy tests, so a null action throws even when no
            // reboot would have been sent.
            if (completionAction == null) { throw new ArgumentNullException("completionAction"); }

            //Check if the value has been initialized
            if (_RebootSensorCommandValue == null)
            {
                return;
            }

            //Only issue the command if we have a value and the value is not performing a request
            // If it is, then we will wait until the issued request is complete
            if (_RebootSensorCommandValue.IsRequestPending)
            {
                return;
            }
            //else we do the actual reboot

            //Registed and await requst completion
            _RebootSensorCompletionAction = completionAction;
            // The action is stored before the handler is attached, and the handler is attached
            // before the command is executed, so a completion raised during ExecuteCommandOnServer
            // still finds both in place.
            _RebootSensorCommandValue.ClientRequestCompleted += _OnRebootSensorCommandClientRequestCompleted;
            _RebootSensorCommandValue.ExecuteCommandOnServer();

            return;
        }

        /// <summary>
        /// Detaches itself first, then runs the stored action and clears it, so a later
        /// ClientRequestCompleted on the same command value neither reaches this handler nor
        /// repeats the action. It ignores the event arguments, so the action runs whatever the
        /// outcome of the request.
        /// </summary>
        private void _OnRebootSensorCommandClientRequestCompleted(object sender, BelveTor.Model.Values.ClientRequestCompletedEventArgs e)
        {
            if (_RebootSensorCommandValue != null)
            {
                //remove handler
                _RebootSensorCommandValue.ClientRequestCompleted -= _OnRebootSensorCommandClientRequestCompleted;
            }

            //Call the passed in action
            if (_RebootSensorCompletionAction != null)
            {
                _RebootSensorCompletionAction();
                _RebootSensorCompletionAction = null;
            }
        }


        /// <summary>
        /// Unlike the other commands here it needs no sensor and never throws: a missing or busy
        /// command value makes it do nothing.
        /// </summary>
        public void ClearSystemError()
        {
            // Clear System Error is always performed, since we might want to force a 
            // clear error after marking it on the platform (AR70)
            if ((_ClearSystemErrorCommandValue != null) && !_ClearSystemErrorCommandValue.IsRequestPending)
            {
                _ClearSystemErrorCommandValue.ExecuteCommandOnServer();
            }
        }

        /// <summary>
        /// Follows the same steps as RebootSensor on the configuration-reset command value. It
        /// throws when there is no sensor or no action, returns without sending when the value is
        /// unbound or busy, and otherwise stores the action for the completion handler.
        /// </summary>
        public void ConfigurationReset(Action completionAction)
        {    
            // Ensure command value is initialized
            if (_Sensor == null)
            {
                throw new System.Exception("Attempt to reboot when not up and running");
            }
            if (completionAction == null) { throw new ArgumentNullException("completionAction"); }

            //Check if the value has been initialized
            if (_ConfigurationResetCommandValue == null)
            {
                return;
            }

            //Only issue the command if we have a value and the value is not performing a request
            // If it is, then we will wait until the issued request is complete
            if (_ConfigurationResetCommandValue.IsRequestPending)
            {
                return;
            }

            //Registed and await requst completion
            _ConfigurationResetCompletionAction = completionAction;
            // Attached just before the command is executed; the handler removes this subscription
            // when the request completes.
            _ConfigurationResetCommandValue.ClientRequestCompleted += _OnConfigurationResetCommandClientRequestCompleted;
            _ConfigurationResetCommandValue.ExecuteCommandOnServer();

            return;
        }

        /// <summary>
        /// Same steps as the reboot handler: unsubscribes, then runs and clears the stored
        /// configuration-reset action, whatever the outcome of the request.
        /// </summary>
        private void _OnConfigurationResetCommandClientRequestCompleted(object sender, BelveTor.Model.Values.ClientRequestCompletedEventArgs e)
        {
            if (_ConfigurationResetCommandValue != null)
            {
                //remove handler
                _ConfigurationResetCommandValue.ClientRequestCompleted -= _OnConfigurationResetCommandClientRequestCompleted;
            }

            //Call the passed in action
            if (_ConfigurationResetCompletionAction != null)
            {
                _ConfigurationResetCompletionAction();
                _ConfigurationResetCompletionAction = null;
            }
        }



        #region ChangeSet Services
        #region ChangeSet Receive complete handlers
        /// <summary>
        /// Device settings change sets are parsed and passed to listeners with no index test, so
        /// they neither depend on nor move _LastChangeSetIndex.
        /// </summary>
        private void OnNewDeviceSettingsReceived(object sender, ChangeSetCaptureServiceEventArgs args)
        {
            args.CapturedChangeSet.Parse();
            FireEvent_NewDeviceSettingsReceived(args.CapturedChangeSet);
        }

        /// <summary>
        /// Parses the change set and acts only when its index is strictly higher than the last one
        /// seen; a repeated or older index, e.g. 41 arriving after 42, is dropped and no event is
        /// raised.
        /// </summary>
        private void OnNewInspectionDefinitionReceived(object sender, ChangeSetCaptureServiceEventArgs args)
        {
            args.CapturedChangeSet.Parse();
            if (args.CapturedChangeSet.SynchHeader.ChangeSetIndex > _LastChangeSetIndex)
            {
                _LastChangeSetIndex = args.CapturedChangeSet.SynchHeader.ChangeSetIndex;
                // Copied so the inspection capture service holds the same last index as this
                // service.
                _InspectionCaptureService.LastChangeSetIndex = _LastChangeSetIndex;
                // A new CRC is another inspection, or the tools changed: the tools are read again
                // before the listeners hear of the change.
                string crc = args.CapturedChangeSet.ChangedValues.FirstOrDefault(v => v.Key == Inspection.INSPECTION_CRC).Value;
                // Tools are reloaded only when the change set carries a CRC value, a sensor is
                // set, and that text differs from the loaded inspection's CRC formatted with the
                // invariant culture.
                if (crc != null && _Sensor != null && crc != _Sensor.Inspection.CRC.ToString(CultureInfo.InvariantCulture))
                    ReloadInspectionTools();
                FireEvent_NewInspectionDefinitionReceived(args.CapturedChangeSet);
            }
        }

        /// <summary>
        /// Uses the same ordering rule as inspection definitions and shares _LastChangeSetIndex
        /// with them, so an inputs change set is dropped when a definition change set with a higher
        /// index arrived first, and the reverse also holds.
        /// </summary>
        private void OnNewInspectionInputsReceived(object sender, ChangeSetCaptureServiceEventArgs args)
        {
            args.CapturedChangeSet.Parse();
            if (args.CapturedChangeSet.SynchHeader.ChangeSetIndex > _LastChangeSetIndex)
            {
                _LastChangeSetIndex = args.CapturedChangeSet.SynchHeader.ChangeSetIndex;
                _InspectionCaptureService.LastChangeSetIndex = _LastChangeSetIndex;
                FireEvent_NewInspectionInputsReceived(args.CapturedChangeSet);
            }
        }

        #endregion

        #region IChangeSetController Implementation

        /// <summary>
        /// Passes the processed inspection to the capture service and takes the next pending one;
        /// inputsChanged is set by that service. A returned inspection can raise
        /// _LastChangeSetIndex, never lower it, and its frame number and pass or fail result are
        /// written into the loaded inspection. A null return changes nothing and is handed back to
        /// the caller.
        /// </summary>
        public CapturedInspection GetNextPendingCapturedInspection(CapturedInspection processedCapturedInspection, ref bool inputsChanged)
        {
            CapturedInspection inspection = _InspectionCaptureService.GetNextPendingInspectionBuffer(processedCapturedInspection, ref inputsChanged);

            if (inspection != null)
            {
                // Only a higher index moves the counter, so an inspection captured before a newer
                // change set does not roll it back.
                if(inspection.ChangeSetIndex > _LastChangeSetIndex)
                {
                    _LastChangeSetIndex = inspection.ChangeSetIndex;
                    _InspectionCaptureService.LastChangeSetIndex = _LastChangeSetIndex;
                }
                // Results are copied even when the inspection's index did not advance the counter.
                SetCapturedResults(inspection);
            }

            return inspection;
        }

        /// <summary>
        /// The captured inspection's results become the loaded inspection's: its frame number, and
        /// whether it passed (status 2) or failed.
        /// </summary>
        private void SetCapturedResults(CapturedInspection captured)
        {
            // With no sensor there is no loaded inspection to update, so the captured results are
            // dropped.
            if (_Sensor == null)
                return;
            Inspection inspection = _Sensor.Inspection;
            // Any status other than 2 counts as a fail, e.g. 0 or 3 both set InspectionPass to
            // "0".
            bool pass = captured.PassFailStatus == 2;
            if (inspection.FrameNumberValue != null)
                inspection.FrameNumberValue.SetValueFromServer(captured.FrameNumber.ToString(CultureInfo.InvariantCulture));
            if (inspection.InspectionPass != null)
                inspection.InspectionPass.SetValueFromServer(pass ? "1" : "0");
            EnumerationValue status = inspection.InspectionStatusValue;
            // The status is set by finding the enumeration entry whose TextID is "Pass" or "Fail"
            // and sending its NumericID as text; when the status value or that entry is missing,
            // the status is left unchanged.
            EnumerationEntry outcome = status == null ? null : status.PossibleEntries.FirstOrDefault(e => e.TextID == (pass ? "Pass" : "Fail"));
            if (outcome != null)
                status.SetValueFromServer(outcome.NumericID.ToString(CultureInfo.InvariantCulture));
        }
        #endregion

        #endregion

        #region FeatureFlags

        /// <summary>
        /// The same flags object that SupportsGlobalCRC and SupportsMinHoldReadyTime read below.
        /// </summary>
        public FeatureFlags FeatureFlags
        {
            get
            {
                return _FeatureFlags;
            }
        }

        #endregion

        #region Industrial Ethernet Configuration

        /// <summary>
        /// Throws when there is no sensor or the reset command value is unbound; when a reset is
        /// already pending it returns quietly.
        /// </summary>
        public void ResetIndustrialEthernetMap()
        {          
            // Ensure command value is initialized
            if (_Sensor == null)
            {
                throw new System.Exception("Attempt to ResetIndustrialEthernetMap when not up and running");
            }

            if (_IndustrialEthernetResetMapCommandValue == null)
            {
                throw new System.Exception("Attempt to ResetIndustrialEthernetMap before command binding completed");
            }
            
            // Execute command, if one is not in progress
            if (_IndustrialEthernetResetMapCommandValue != null && !_IndustrialEthernetResetMapCommandValue.IsRequestPending)
            {
                // truePending on the map data value is set to false before the reset command goes
                // out.
                _IndustrialEthernetMapDataValue.truePending = false;
                _IndustrialEthernetResetMapCommandValue.ExecuteCommandOnServer();
            }
        }

        #endregion

        #region Data Export Configuration

        /// <summary>
        /// Same guards as ResetIndustrialEthernetMap, but sends the data export reset without
        /// touching any map data value.
        /// </summary>
        public void ResetDataExportMap()
        {
            // Ensure command value is initialized
            if (_Sensor == null)
            {
                throw new System.Exception("Attempt to ResetDataExportMap when not up and running");
            }

            if (_DataExportResetMapCommandValue == null)
            {
                throw new System.Exception("Attempt to ResetDataExportMap before command binding completed");
            }
            
            // Execute command, if one is not in progress
            if (_DataExportResetMapCommandValue != null && !_DataExportResetMapCommandValue.IsRequestPending)
            {
                _DataExportResetMapCommandValue.ExecuteCommandOnServer();
            }
        }

        #endregion

        #region User Profiles
        /// <summary>
        /// Throws when there is no sensor or the command value is unbound. When no request is
        /// pending, it clears the profile's pending value and sets IsResetRequested before sending
        /// the reset, so the profile is already flagged when the command is sent.
        /// </summary>
        public void ResetUserProfileFeatures()
        {
            // Ensure command value is initialized
            if (_Sensor == null)
            {
                throw new System.Exception("Attempt to ResetUserProfileFeatures when not up and running");
            }

            if (_UserProfileResetFeaturesMapCommandValue == null)
            {
                throw new System.Exception("Attempt to ResetUserProfileFeatures before command binding completed");
            }

            // Execute command, if one is not in progress
            if (!_UserProfileResetFeaturesMapCommandValue.IsRequestPending)
            {
                // clear pending data value
                _UserProfile.ClearValuePending();
                
                // set reset flag and execute command on server
                _UserProfile.IsResetRequested = true;
                _UserProfileResetFeaturesMapCommandValue.ExecuteCommandOnServer();
            }
        }

        #endregion
        

        #region Properties

        #region IChangeSetController Implementation

        /// <summary>
        /// Write-only. Unlike the change-set handlers it can move the index down as well as up, and
        /// it does not copy the value to the inspection capture service.
        /// </summary>
        public UInt32 LastChangeSetIndex
        {
            set
            {
                if (value != _LastChangeSetIndex)
                {
                    _LastChangeSetIndex = value;
                }
            }
        }
        #endregion

        #region ISensorController Implementation

        /// <summary>
        /// Null until the session has a sensor; the command methods above throw or do nothing in
        /// that state.
        /// </summary>
        public Sensor Sensor
        {
            get { return _Sensor; }
        }
        public string DeviceTypeID
        {
            get 
            {
                return _DeviceTypeID;
            }
        }

        /// <summary>
        /// False when no sensor is set; otherwise the flag from the sensor's descriptor.
        /// </summary>
        public bool IsEmulator
        {
            get
            {
                bool isEmulated = false;
                if (_Sensor != null)
                {
                    isEmulated = _Sensor.Descriptor.IsEmulator;
                }
                return isEmulated;
            }
        }

        /// <summary>
        /// Null when the family ID value is unbound. When the series ID value is unbound, the
        /// lookup uses a fixed default series constant in its place.
        /// </summary>
        public SensorFamily Family
        {
            get 
            {
                StringValue familyId = FamilyIDValue;
                if (familyId == null)
                {
                    return null;
                }

                StringValue seriesId = SeriesIDValue;
                return ProductFamily.LookupByFamily(seriesId == null ? ProductFamily.BANNER_SENSOR_SERIES_VE : seriesId.ActualValue, familyId.ActualValue);                          
            }

        }


        /// <summary>
        /// The private setter raises PropertyChanged only when the reference changes, so assigning
        /// the same descriptor again is silent.
        /// </summary>
        public BaseSensorDescriptor ActiveDescriptor
        {
            get
            {
                return _ActiveDescriptor;
            }

            private set
            {
                if(_ActiveDescriptor != value)
                {
                    _ActiveDescriptor = value;
                    FirePropertyChanged("ActiveDescriptor");
                }
            }
        }

        /// <summary>
        /// Returns 0 when no sensor is set, so it can be read before a connection without throwing;
        /// FOVMaximumHeight below does the same.
        /// </summary>
        public int FOVMaximumWidth
        {
            get
            {
                if (_Sensor != null)
                {
                    return _Sensor.FOVMaximumWidth;
                }
                return 0;
            }
        }

        public int FOVMaximumHeight
        {
            get
            {
                if (_Sensor != null)
                {
                    return _Sensor.FOVMaximumHeight;
                }
                return 0;
            }
        }

        #endregion


        public Integer32Value BitsPerPixelValue
        {
            get { return _BitsPerPixelValue; }
        }

        public BooleanValue SupportsColorValue
        {
            get { return _SupportsColorValue; }
        }

        public System.Collections.ObjectModel.ObservableCollection<ChannelStatus> ChannelStatusList
        {
            get 
            {
                return _ChannelStatusList;
            }
        }

        /// <summary>
        /// Write-only; passes the value straight to the change-set capture service's ReceiveData.
        /// </summary>
        public bool ReceiveChangeSets
        {
            set
            {
                _ChangeSetCaptureService.ReceiveData = value;
            }
        }

        public ImageLoader ImageLoader
        {
            get { return _ImageLoader; }
        }

        /// <summary>
        /// Returns the list itself, so changes a caller makes to it are made to the service's list.
        /// </summary>
        public System.Collections.Generic.List<DataValue> DeviceSettingsDataValues
        {
            get { return _DeviceSettingsDataValues; }
        }

        /// <summary>
        /// The setter compares serialized bytes: the current and new settings are each written to
        /// buffers of their RequiredStreamSizeBytes, and the push happens only if the sizes or any
        /// byte differ. A null value is ignored. The existing _CalibrationSettings object is loaded
        /// from the new bytes rather than replaced, so references to it remain in use.
        /// </summary>
        public TransformSettings CalibrationSettings
        {
            get
            {
                return _CalibrationSettings;
            }

            set
            {             
                // ensure arguments are valid
                if (value == null)
                {
                    return;
                }

                // When the sizes differ, e.g. 40 bytes against 44, the data counts as changed
                // without any byte comparison.
                int originalSizeBytes =_CalibrationSettings.RequiredStreamSizeBytes;
                int newSizeBytes = value.RequiredStreamSizeBytes;

                // alloc buffers
                byte[] originalSettingsData = new byte[originalSizeBytes];
                byte[] newSettingsData = new byte[newSizeBytes];
                MemoryStream originalSettingsDataStream = new MemoryStream(originalSettingsData);
                MemoryStream newSettingsDataStream = new MemoryStream(newSettingsData);
                BinaryWriter originalSettingsDataWriter = new BinaryWriter(originalSettingsDataStream);
                BinaryWriter newSettingsDataWriter = new BinaryWriter(newSettingsDataStream);
                BinaryReader newSettingsDataReader = new BinaryReader(newSettingsDataStream);

                // write both to streams
                _CalibrationSettings.ToStream(originalSettingsDataWriter ,originalSizeBytes);
                value.ToStream(newSettingsDataWriter, newSizeBytes);

                // determine if data changed
                bool isDataChanged = false;

                if (originalSizeBytes == newSizeBytes)
                {
                    // Stops at the first differing byte; equal sizes with identical bytes push
                    // nothing.
                    for (int i = 0; i < originalSizeBytes; i++)
                    {
                        if (originalSettingsData[i] != newSettingsData[i])
                        {
                            isDataChanged = true;
                            break;
                        }
                    }
                }
                else
                {
                    isDataChanged = true;
                }

                if (isDataChanged)
                {
                    // The reader shares its stream with the writer that just filled it, so the
                    // stream is rewound before FromStream reads the new bytes into the existing
                    // settings object.
                    newSettingsDataReader.BaseStream.Position = 0;
                    _CalibrationSettings.FromStream(newSettingsDataReader, newSizeBytes);

                    //If the calibration has changed then mark the request as not completed
                    _IsCalibrationSendRequestCompleted = false;
                    FirePropertyChanged("IsCalibrationSendRequestCompleted");

                    // The whole serialized block, not only the changed bytes, becomes the data
                    // value's pending bytes.
                    _CalibrationSettingsDataValue.PendingValue = new System.Collections.Generic.List<byte>(newSettingsData);

                    //Push the changes to the server
                    _CalibrationSettingsDataValue.PushValueToServer();
                }
            }
        }

        /// <summary>
        /// Changes one field on the current settings and always pushes the whole block; unlike the
        /// CalibrationSettings setter, it makes no change test.
        /// </summary>
        public void SetPrecisionDecimalDigits(UInt16 deciDigits)
        {
            _CalibrationSettings.PrecisionDecimalDigits = deciDigits;
            PushCalibrationSettingsToServer();
        }

        /// <summary>
        /// Serializes the current settings at their required size and pushes them unconditionally.
        /// IsCalibrationSendRequestCompleted is set to false and announced before the push, so
        /// bindings show the send as pending.
        /// </summary>
        public void PushCalibrationSettingsToServer()

        {
            int requiredSize = _CalibrationSettings.RequiredStreamSizeBytes;
            byte[] dataBytes = new byte[requiredSize];

            BinaryWriter writer = new BinaryWriter(new MemoryStream(dataBytes));
            _CalibrationSettings.ToStream(writer, requiredSize);

            //If the calibration has changed then mark the edit request as not complete
            _IsCalibrationSendRequestCompleted = false;
            FirePropertyChanged("IsCalibrationSendRequestCompleted");
        
            _CalibrationSettingsDataValue.PendingValue = new System.Collections.Generic.List<byte>(dataBytes);

            //Push the changes to the server
            _CalibrationSettingsDataValue.PushValueToServer();
        }
        public System.Collections.Generic.List<TransformModeType> AvailableCalibrationModes
        {
            get
            {
                return _AvailableCalibrationModes;
            }
        }

        public System.Collections.Generic.List<UnitsType> AvailableCalibrationUnits
        {
            get
            {
                return _AvailableCalibrationUnits;
            }
        }

        public StringValue InspectionNameValue
        {
            get
            {
                return _InspectionNameValue;
            }
        }

        public Integer32Value InspectionNumberValue
        {
            get
            {
                return _InspectionNumberValue;
            }
        }

        /// <summary>
        /// Reads the constant from InspectionInfoListValue, not from the connected sensor.
        /// </summary>
        public int CALIBRATION_INSPECTION_SLOT_MIN
        {
            get { return InspectionInfoListValue.CALIBRATION_INSPECTION_SLOT_MIN; }
        }

        public InspectionInfoListValue InspectionDirectory
        {
            get
            {
                return _InspectionDirectoryValue;
            }
        }

        #region Inspection Log Properties
        /// <summary>
        /// Returns the InspectionLog.TotalCaptures Data value
        /// </summary>
        public Integer32Value InspectionLogsTotalCapturedValue
        {
            get { return _InspectionLogsTotalCapturedValue; }
        }

        /// <summary>
        /// Returns the InspectionLog.QueueMode Data value
        /// </summary>
        public EnumerationValue InspectionLogsQueueModeValue
        {
            get { return _InspectionLogsQueueModeValue; }
        }

        /// <summary>
        /// Returns the InspectionLog.CollectionFilter Data value
        /// </summary>
        public EnumerationValue InspectionLogsCollectionFilterValue
        {
            get { return _InspectionLogsCollectionFilterValue; }
        }

        /// <summary>
        /// Returns the InspectionLog.CollectSlotNumber Data value
        /// </summary>
        public Uint16Value InspectionLogsCollectSlotNumberValue
        {
            get { return _InspectionLogsCollectSlotNumberValue; }
        }

        /// <summary>
        /// Returns the InspectionLog.CaptureLimit Data value
        /// </summary>
        public EnumerationValue InspectionLogsCaptureLimit
        {
            get { return _InspectionLogsCaptureLimit; }
        }        

        #endregion Inspection Log Properties

        #region Tool Box Properties

        public ObservableCollection<ToolBoxEntry> ToolBox
        {
            get { return _ToolBox; }
        }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool IsMaxToolsReached
        {
            get
            {
                return _IsMaxToolsReached;
            }
            set
            {
                if (_IsMaxToolsReached != value)
                {
                    _IsMaxToolsReached = value;
                    FirePropertyChanged("IsMaxToolsReached");
                }
            }
        }

        public EnumListValue AvailableToolListValue
        {
            get
            {
                return _AvailableToolListValue;
            }
        }

        #endregion
        #region Device 
        public StringValue SeriesIDValue
        {
            get
            {
                return _SeriesIDValue;
            }
        }


        public StringValue FamilyIDValue
        {
            get
            {
                return _FamilyIDValue;
            }
        }


        public StringValue SerialNumberValue
        {
            get
            {
                return _SerialNumberValue;
            }
        }

        public Uint32Value PlatformNumericIdValue
        {
            get
            {
                return _PlatformNumericIdValue;
            }
        }

        public Uint32Value PlatformVersionValue
        {
            get
            {
                return _PlatformVersionValue;
            }
        }

        public ByteArrayValue CompatiblePlatformsValue
        {
            get
            {
                return _CompatiblePlatformsValue;
            }
        }

        public CompatiblePlatformAndVersionInfo CompatiblePlatformInfo
        {
            get
            {
                return _CompatiblePlatformInfo;
            }
        }
        #endregion

        #region Feature Flags
        public Uint32Value GlobalCRCValue
        {
           get
            {
                return _globalCRCValue;
            }
        }
        /// <summary>
        /// These two read _FeatureFlags directly rather than a data value.
        /// </summary>
        public bool SupportsGlobalCRC
        {
            get
            {
                return _FeatureFlags.SupportsGlobalCRC;
            }
        }
        public bool SupportsMinHoldReadyTime
        {
            get
            {
                return _FeatureFlags.SupportsMinHoldReadyTime;
            }
        }

        /// <summary>
        /// The share of the Ethernet bandwidth (percent) the sensor may use for the vision
        /// manager; the sensor may have no such limit.
        /// </summary>
        public Integer32Value VMBandwidthLimit
        {
            get { return _VMBandwidthLimit; }
        }

        /// <summary>
        /// True exactly when the bandwidth-limit value is bound; unlike the two properties above,
        /// it does not read FeatureFlags.
        /// </summary>
        public bool SupportsVMBandwidthLimit
        {
            get { return _VMBandwidthLimit != null; }
        }
        #endregion

        #region Sensor Inspection Properties

        public Integer32Value BootCountValue
        {
            get
            {
                return _BootCountValue;
            }
        }


        public Integer32Value HourCountValue
        {
            get
            {
                return _HourCountValue;
            }
        }


        public Integer32Value StartupInspectionNumber
        {
            get
            {
                return _StartupInspectionNumberValue;
            }
        }


        #endregion Sensor Inspection Properties

        #region Device Setting Properties

        public StringValue NameValue
        {
            get
            {
                return _NameValue;
            }
        }

       

        public StringValue FirmwareVersionValue
        {
            get
            {
                return _FirmwareVersionValue;
            }
        }

        public StringValue BuildNumberValue
        {
            get
            {
                return _BuildNumberValue;
            }
        }

        public StringValue ReleaseTypeValue
        {
            get
            {
                return _ReleaseTypeValue;
            }
        }

        public StringValue ReleaseLabelValue
        {
            get
            {
                return _ReleaseLabelValue;
            }
        }

        public StringValue IPAddressValue
        {
            get
            {
                return _IPAddressValue;
            }
        }

        public StringValue MACAddressValue
        {
            get
            {
                return _MACAddressValue;
            }
        }

        public StringValue SubnetMaskValue
        {
            get
            {
                return _SubnetMaskValue;
            }
        }

        public StringValue GatewayValue
        {
            get
            {
                return _GatewayValue;
            }
        }

        /// <summary>
        /// Returns the MaxNegotiationSpeed Data value
        /// </summary>
        public EnumerationValue MaxNegotiationSpeedValue
        {
            get { return _MaxNegotiationSpeedValue; }
        }

        public EnumListValue AllowedMaxNegotiationSpeedListValue
        {
            get { return _AllowedMaxNegotiationSpeedListValue; }
        }

        public EnumerationValue CurrentNegotiationSpeedValue
        {
            get { return _CurrentNegotiationSpeedValue; }
        }

        #region FTP Properties

        public StringValue FTPServerIPAddress
        {
            get
            {
                return _FTPServerIPAddress;
            }
        }


        public Integer32Value FTPServerPortNumber
        {
            get
            {
                return _FTPServerPortNumber;
            }
        }


        public StringValue FTPServerUserName
        {
            get
            {
                return _FTPServerUserName;
            }
        }            


        public StringValue FTPServerPassword
        {
            get
            {
                return _FTPServerPassword;
            }
        }
       
       

        public BooleanValue FTPServerPassiveMode
        {
            get
            {
                return _FTPServerPassiveMode;
            }
        }
       

        public EnumerationValue FTPServerConnectionMode
        {
            get
            {
                return _FTPServerConnectionMode;
            }
        }


        #endregion FTP Properties



        public BooleanValue EnableDebugInfoLogsValue
        {
            get
            {
                return _EnableDebugInfoLogsValue;
            }
        }


        public BooleanValue EnableDebugErrorLogsValue
        {
            get
            {
                return _EnableDebugErrorLogsValue;
            }
        }

        #endregion Device Setting Properties


        #region Device IO

        #region Properties IO

        public StringValue ModelNumberValue
        {
            get
            {
                return _ModelNumberValue;
            }
        }

        public BooleanValue SystemErrorValue
        {
            get
            {
                return _SystemErrorValue;
            }
        }

        /// <summary>
        /// Each of the five DIO slots has a definition, a pin, a status and a cable color value,
        /// exposed below numbered 1 to 5.
        /// </summary>
        public DIO_DefinitionValue DIO1Definition
        {
            get
            {
                return _DIO1Definition;
            }
        }

        public DIO_DefinitionValue DIO2Definition
        {
            get
            {
                return _DIO2Definition;
            }
        }

        public DIO_DefinitionValue DIO3Definition
        {
            get
            {
                return _DIO3Definition;
            }
        }

        public DIO_DefinitionValue DIO4Definition
        {
            get
            {
                return _DIO4Definition;
            }
        }


        public DIO_DefinitionValue DIO5Definition
        {
            get
            {
                return _DIO5Definition;
            }
        }


        public Integer16Value DIO1Pin
        {
            get
            {
                return _DIO1Pin;
            }
        }


        public Integer16Value DIO2Pin
        {
            get
            {
                return _DIO2Pin;
            }
        }

        public Integer16Value DIO3Pin
        {
            get
            {
                return _DIO3Pin;
            }
        }

        public Integer16Value DIO4Pin
        {
            get
            {
                return _DIO4Pin;
            }
        }

        public Integer16Value DIO5Pin
        {
            get
            {
                return _DIO5Pin;
            }
        }

        public EnumerationValue DIO1Status
        {
            get
            {
                return _DIO1Status;
            }
        }

        public EnumerationValue DIO2Status
        {
            get
            {
                return _DIO2Status;
            }
        }

        public EnumerationValue DIO3Status
        {
            get
            {
                return _DIO3Status;
            }
        }

        public EnumerationValue DIO4Status
        {
            get
            {
                return _DIO4Status;
            }
        }


        public EnumerationValue DIO5Status
        {
            get
            {
                return _DIO5Status;
            }
        }

        public EnumerationValue DIO1CableColor
        {
            get
            {
                return _DIO1CableColor;
            }
        }

        public EnumerationValue DIO2CableColor
        {
            get
            {
                return _DIO2CableColor;
            }
        }

        public EnumerationValue DIO3CableColor
        {
            get
            {
                return _DIO3CableColor;
            }
        }

        public EnumerationValue DIO4CableColor
        {
            get
            {
                return _DIO4CableColor;
            }
        }

        public EnumerationValue DIO5CableColor
        {
            get
            {
                return _DIO5CableColor;
            }
        }

        /// <summary>
        /// AsEnumerable returns the same list typed as a sequence, so callers see it without the
        /// list's methods.
        /// </summary>
        public System.Collections.Generic.IEnumerable<DIO_Info> DIO_InfoList
        {
            get
            {
                return _DIO_InfoList.AsEnumerable<DIO_Info>();
            }
        }

        public Uint32Value MinimumHoldReadyTime
        {
            get
            {
                return _MinimumHoldReadyTime;
            }
        }

        public BooleanValue MinimumHoldReadyTimeEnabled
        {
            get
            {
                return _MinimumHoldReadyTimeEnabled;
            }
        }
        #endregion Properties IO

        #region Industrial Ethernet Configuration Properties

        /// <summary>
        /// The command that ResetIndustrialEthernetMap sends; executing it through this property
        /// skips that method's guards and its truePending step.
        /// </summary>
        public BelveTor.Model.Values.CommandValue IndustrialEthernetResetMapCommandValue
        {
            get
            {
                return _IndustrialEthernetResetMapCommandValue;
            }
        }


        public BelveTor.Model.Values.ByteArrayValue IndustrialEthernetMapDataValue
        {
            get
            {
                return _IndustrialEthernetMapDataValue;
            }
        }


        public BelveTor.Model.IndustrialProtocols.IndustrialEthernetMap IndustrialEthernetMap
        {
            get
            {
                return _IndustrialEthernetMap;
            }
        }


        public BelveTor.Model.Values.EnumerationValue IndustrialProtocolsMode
        {
            get
            {
                return _IndustrialProtocolsMode;
            }
        }

        #endregion Industrial Ethernet Configuration properties

        #region DataExport Configuration properties

        /// <summary>
        /// The command that ResetDataExportMap sends; executing it through this property skips that
        /// method's sensor and pending checks.
        /// </summary>
        public BelveTor.Model.Values.CommandValue DataExportResetMapCommandValue
        {
            get
            {
                return _DataExportResetMapCommandValue;
            }
        }


        public BelveTor.Model.Values.ByteArrayValue DataExportMapDataValue
        {
            get
            {
                return _DataExportMapDataValue;
            }
        }


        public BelveTor.Model.DataExport.DataExportMap DataExportMap
        {
            get
            {
                return _DataExportMap;
            }
        }

        #endregion DataExport Configuration properties

        #region User Profiles properties

        /// <summary>
        /// The profile that ResetUserProfileFeatures clears and flags before it sends its reset.
        /// </summary>
        public BelveTor.Model.UserProfiles.UserProfile UserProfile
        {
            get
            {
                return _UserProfile;
            }
        }

        /// <summary>
        /// Despite its name, this returns the reset-features command value that
        /// ResetUserProfileFeatures executes.
        /// </summary>
        public BelveTor.Model.Values.CommandValue UserProfileResetProfileCommandValue
        {
            get
            {
                return _UserProfileResetFeaturesMapCommandValue;
            }
        }

        #endregion User Profiles properties


        public BelveTor.Model.Values.TimeStampValue UptimeValue { get { return _UptimeValue; } }


        #endregion Device IO
        #endregion Properties




    }
}
