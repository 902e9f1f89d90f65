/*
 * Drives a WPF view of a sensor's data export frame. It watches the export buffer and publish
 * outcome data values and, when a sensor controller exists, the live device status service, and
 * turns each change into bindable texts, brushes, visibilities and a fixed set of 50 per-byte view
 * models. Buffer changes go through UpdateMissingPublishData first, and only a present buffer
 * reaches UpdateActualPublishData, which parses the 28-byte header and renders the payload bytes.
 * Outcome changes go to UpdatePublishOutcomeStatus, and pending untriggered changes go to
 * UpdateLiveDeviceStatus, which replaces the length with a dash until the next frame is parsed.
 * Output properties raise PropertyChanged only when their value changes, and Dispose detaches the
 * subscriptions made in the constructor.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using BelveTor.Model;
using BelveTor.Services;
using BelveTor.Languages;

namespace BelveTor.UserControls.ViewModel
{
    /// <summary>
    /// Exposes the export frame state for binding. It keeps running state (the header scratch
    /// buffer, its reader and the update counter), so all refreshes are expected to arrive on one
    /// thread, one at a time.
    /// </summary>
    public class BannerBinaryStreamViewerControlViewModel : INotifyPropertyChanged
    {
        // The external references:
        private readonly LiveDeviceStatusService _LiveDeviceStatusService;
        /// <summary>
        /// Stays null when the sensor lacks data export support or the data value is not a
        /// ByteArrayValue. Every method that uses it checks for null first.
        /// </summary>
        private readonly BelveTor.Model.Values.ByteArrayValue _PublishBufferValue;
        /// <summary>
        /// Null under the same conditions as the buffer value. In that case the status texts keep
        /// their initial empty values.
        /// </summary>
        private readonly BelveTor.Model.Values.EnumerationValue _PublishOutcomeValue;

        // The output values:
        private Visibility _DataExportEnabledVisibility = Visibility.Collapsed;
        /// <summary>
        /// True only when a sensor controller exists. Changed bytes and lengths are then flagged on
        /// every refresh after the first one.
        /// </summary>
        private bool _HighlightDataBufferChanges;
        private string _PublishStatusText = "";
        private string _PublishStatusToolTip = "";
        private Brush _PublishStatusForegroundBrush = Brushes.Black;
        private Brush _PublishStatusBackgroundBrush = Brushes.Transparent;
        /// <summary>
        /// Holds the last shown length text. UpdateActualPublishData compares the new length
        /// against this text to decide whether to highlight the change.
        /// </summary>
        private string _PublishDataLengthBytes = "---";
        private string _PublishDataLengthToolTip = "";
        private Visibility _PublishHighlightDataLengthVisibility = Visibility.Collapsed;
        private string _PublishData = "";
        private Visibility _PublishDataVisibility;
        private string _PublishMessageText = "";
        private Brush _PublishMessageForegroundBrush = Brushes.Black;
        private Brush _PublishMessageBackgroundBrush = Brushes.Transparent;
        private Visibility _PublishMessageVisibility = Visibility.Collapsed;
        /// <summary>
        /// Always holds exactly 50 slots, created in the constructor. Later refreshes update the
        /// slots in place and never add or remove any.
        /// </summary>
        private readonly ObservableCollection<BannerBinaryByteViewerControlViewModel> _ByteValueVMs = new ObservableCollection<BannerBinaryByteViewerControlViewModel>();
        private bool _IsWaitingForTrigger;

        // The internal member variables:
        private readonly byte[] _PublishBufferHeader = new byte[28];
        /// <summary>
        /// Wraps the fixed header array, so the stream cannot grow. Every read works on the bytes
        /// copied into that array.
        /// </summary>
        private readonly MemoryStream _PublishMemoryStream;
        private readonly BinaryReader _PublishBinaryReader;
        /// <summary>
        /// Counts refreshes caused by buffer events. The constructor's own refresh is not counted,
        /// so the first event-driven frame is never highlighted.
        /// </summary>
        private int _TotalUpdates;

        // The ToolTip:
        private static readonly int MAXIMUM_PUBLISH_TOOL_TIP_BYTES = 250;
        /// <summary>
        /// Number of byte cells per tool tip row. Each cell is rendered 5 characters wide, so a
        /// full row is 125 characters.
        /// </summary>
        private static readonly int MAXIMUM_PUBLISH_TOOL_TIP_ROW_BYTES = 25;
        /// <summary>
        /// Underline row for the tool tip table, built at the end of the constructor: 25 groups of
        /// four underscores joined by single spaces, 124 characters in all.
        /// </summary>
        private readonly string _ToolTipTableTop;


        // ==============
        //  Constructor
        // ==============

        public BannerBinaryStreamViewerControlViewModel(SensorContext sensorContext)
        {
            // Taken from the notifier before the feature check because GetDataValue is called on
            // it below.
            BelveTor.Services.Sensor sensor = sensorContext.InspectionNotifier.Sensor;
            // The reader stays bound to this stream for the object's lifetime. Each parse rewinds
            // it instead of creating a new reader.
            _PublishMemoryStream = new MemoryStream(_PublishBufferHeader);
            _PublishBinaryReader = new BinaryReader(_PublishMemoryStream);

            if (sensorContext.SensorController != null)
            {
                // Subscribing here makes pending untriggered changes update the message banner.
                // Dispose removes the handler again.
                _LiveDeviceStatusService = sensorContext.SensorController.LiveDeviceStatusService;
                _LiveDeviceStatusService.PropertyChanged += LiveDeviceStatusServicePropertyChanged;
                // Change highlighting is turned on only when a live controller is present.
                _HighlightDataBufferChanges = true;
            }
            else
            {
                _LiveDeviceStatusService = null;
                _HighlightDataBufferChanges = false;
            }

            // Monitor the data export buffer:
            if (sensorContext.InspectionNotifier.FeatureFlags.SupportsFeatureDataExport)
            {
                // The `as` cast yields null if the value exists but is of another type. That case
                // is treated the same as an unsupported feature.
                _PublishBufferValue = sensor.GetDataValue(@"Sensor.Inspection.Results.DataExport.Buffer") as BelveTor.Model.Values.ByteArrayValue;
                if (_PublishBufferValue != null)
                {
                    _PublishBufferValue.PropertyChanged += OnPublishBufferValuePropertyChanged;
                }

                // Resolved independently of the buffer, so the outcome status can show even if the
                // buffer value is absent, and the other way round.
                _PublishOutcomeValue = sensor.GetDataValue(@"Sensor.Inspection.Results.DataExport.PublishOutcome") as BelveTor.Model.Values.EnumerationValue;
                if (_PublishOutcomeValue != null)
                {
                    _PublishOutcomeValue.PropertyChanged += OnPublishOutcomeValuePropertyChanged;
                }

                //  This is supported
                UpdateDataExportEnabledVisibility();
            }
            else
            {
                _PublishBufferValue = null;
                _PublishOutcomeValue = null;
            }

            // Add the byte value ViewModel items with defaults:
            for (int k = 0; k < 50; k++)
            {
                // Each slot starts in its reset, empty state until a frame fills it.
                BannerBinaryByteViewerControlViewModel vm = new BannerBinaryByteViewerControlViewModel();
                vm.ResetValue();
                _ByteValueVMs.Add(vm);
            }

            // Update the UI to match the current data values:
            UpdatePublishOutcomeStatus();
            // A missing or omitted buffer returns true and keeps its dashed display. Otherwise the
            // current frame is parsed without highlighting, since there is no earlier frame to
            // compare against.
            if (UpdateMissingPublishData() == false)
            {
                UpdateActualPublishData(false);
            }

            // Check for any pending changes:
            UpdateLiveDeviceStatus();

            // Generate the tool-tip header for the data table (which has a hard-coded fixed maximum width):
            _ToolTipTableTop = "";
            // With 25 columns this yields "____ ____ … ____". Each group sits over one 5-character
            // byte cell.
            for (int d = 0; d < MAXIMUM_PUBLISH_TOOL_TIP_ROW_BYTES; d++)
            {
                if (d > 0)
                {
                    _ToolTipTableTop += " ";
                }
                _ToolTipTableTop += @"____";
            }
        }


        /// <summary>
        /// Shows the data export area only when the buffer value exists and is neither omitted nor
        /// disabled. A missing buffer value hides it.
        /// </summary>
        private void UpdateDataExportEnabledVisibility()
        {
            // The flags are re-read on every call, so UpdateMissingPublishData keeps this
            // visibility current when they change.
            if ((_PublishBufferValue == null) ||
                (_PublishBufferValue.IsResultOmitted == true) ||
                (_PublishBufferValue.IsResultDisabled == true))
            {
                DataExportEnabledVisibility = Visibility.Collapsed;
            }
            else
            {
                DataExportEnabledVisibility = Visibility.Visible;
            }
        }


        /// <summary>
        /// Shows the yellow pending banner while the live service reports untriggered changes.
        /// Without a live service, or with nothing pending, the banner is cleared.
        /// </summary>
        private void UpdateLiveDeviceStatus()
        {
            if (_LiveDeviceStatusService == null)
            {
                PublishMessageText = "";
                PublishMessageForegroundBrush = Brushes.Transparent;
                PublishMessageBackgroundBrush = Brushes.Transparent;
                PublishMessageVisibility = Visibility.Collapsed;
            }
            else
            {
                // In the pending state the length reads "-" and IsWaitingForTrigger is true. Both
                // stay that way until UpdateActualPublishData parses a new frame, since the else
                // branch does not restore them.
                if (_LiveDeviceStatusService.UntriggeredChangesPending == true)
                {
                    PublishMessageText = BelveTor.Converters.LanguageConverter.ConvertTextKey(TextKey.StillPendingTryTriggeringMessage);
                    PublishMessageForegroundBrush = Brushes.Black;
                    PublishMessageBackgroundBrush = Brushes.Yellow;
                    PublishMessageVisibility = Visibility.Visible;
                    // Once this "-" is shown, any numeric length on the next frame differs from
                    // it. When highlighting is on, that frame's length is flagged.
                    PublishDataLengthBytes = @"-";
                    PublishDataLengthToolTip = BelveTor.Converters.LanguageConverter.ConvertTextKey(TextKey.StillPendingTryTriggeringMessage);
                    IsWaitingForTrigger = true;
                }
                else
                {
                    PublishMessageText = "";
                    PublishMessageForegroundBrush = Brushes.Transparent;
                    PublishMessageBackgroundBrush = Brushes.Transparent;
                    PublishMessageVisibility = Visibility.Collapsed;
                }
            }
        }


        /// <summary>
        /// Returns true when the buffer is omitted, disabled or missing and the display was reset
        /// to dashes. Callers then skip parsing. It returns false when there is no buffer value or
        /// the buffer holds data.
        /// </summary>
        private bool UpdateMissingPublishData()
        {
            // Bail if no values are available:
            if (_PublishBufferValue == null)
            {
                return false;
            }

            // Refreshed here so that flag changes arriving through the live event path also update
            // the export area's visibility.
            UpdateDataExportEnabledVisibility();

            // Check for a missing value:
            if ((_PublishBufferValue.IsResultOmitted == true) ||
                (_PublishBufferValue.IsResultDisabled == true) ||
                (_PublishBufferValue.IsMissing == true))
            {
                PublishDataLengthBytes = @"----";
                PublishDataLengthToolTip = BelveTor.Converters.LanguageConverter.ConvertTextKey(TextKey.Dash);
                PublishHighlightDataLengthVisibility = Visibility.Collapsed;

                // Clears all 50 slots so no bytes from an earlier frame remain visible.
                for (int b = 0; b < _ByteValueVMs.Count; b++)
                {
                    _ByteValueVMs[b].ResetValue();
                }

                return true;
            }

            return false;
        }


        /// <summary>
        /// Parses the frame header, sets the length text and its highlight, fills the byte slots
        /// and builds the tool tip table. highlightChanges is passed on to each slot and also
        /// drives the length highlight.
        /// </summary>
        private void UpdateActualPublishData(bool highlightChanges)
        {
            // Bail if no values are available, or if the header content is missing or invalid:
            if (_PublishBufferValue == null)
            {
                return;
            }
            // A frame shorter than the 28-byte header cannot be read. Reading it would hit the end
            // of the stream, so the display is reset instead. This text is not passed through the
            // language converter.
            if (_PublishBufferValue.ActualValue.Count < 28)
            {
                PublishDataLengthBytes = @"----";
                PublishDataLengthToolTip = @"(Invalid data export frame was generated)";
                PublishHighlightDataLengthVisibility = Visibility.Collapsed;

                for (int b = 0; b < _ByteValueVMs.Count; b++)
                {
                    _ByteValueVMs[b].ResetValue();
                }
                return;
            }

            // Copy the data buffer into a temporary array:
            for (int c = 0; c < 28; c++)
            {
                // Only the header is copied. Payload bytes are read straight from ActualValue,
                // starting at index 28.
                _PublishBufferHeader[c] = _PublishBufferValue.ActualValue[c];
            }

            // Read the temporary array:
            _PublishBinaryReader.BaseStream.Position = 0;
            // Rewinding is needed because the previous parse left the stream at position 28, where
            // the next read would throw EndOfStreamException. BinaryReader reads little-endian, so
            // bytes 4–7 of 2C 00 00 00 give byteLength 44.
            UInt16 exportFrameVersion = _PublishBinaryReader.ReadUInt16();
            UInt16 eventIndex = _PublishBinaryReader.ReadUInt16();
            // The declared payload length at header offset 4. Only this header field is used
            // below.
            UInt32 byteLength = _PublishBinaryReader.ReadUInt32();
            UInt32 InspectionId = _PublishBinaryReader.ReadUInt32();
            UInt32 ResultId = _PublishBinaryReader.ReadUInt32();
            UInt32 checksum = _PublishBinaryReader.ReadUInt32();
            UInt32 requestCounter = _PublishBinaryReader.ReadUInt32();
            UInt32 acknowledgementCounter = _PublishBinaryReader.ReadUInt32();

            // The string compare checks against the text shown before this call. For example, "44"
            // followed by a new frame of 48 shows the highlight, while a repeated 44 hides it.
            if ((highlightChanges == true) &&
                (byteLength.ToString() != PublishDataLengthBytes))
            {
                PublishHighlightDataLengthVisibility = Visibility.Visible;
            }
            else
            {
                PublishHighlightDataLengthVisibility = Visibility.Collapsed;
            }
            
            // Update the actual length:
            PublishDataLengthBytes = byteLength.ToString();
            string toolTipMessage = BelveTor.Converters.LanguageConverter.ConvertTextKey(TextKey.Length) + "0";

            // Update the individual byte values:
            if (byteLength >= 0)
            {
                string byteAsString = "";
                toolTipMessage = BelveTor.Converters.LanguageConverter.ConvertTextKey(TextKey.Length) + byteLength.ToString();
                if ((byteLength > 0) &&
                    (byteLength > MAXIMUM_PUBLISH_TOOL_TIP_BYTES))
                {
                    toolTipMessage += @" (Showing first " + MAXIMUM_PUBLISH_TOOL_TIP_BYTES + @" bytes)";
                }
                toolTipMessage += Environment.NewLine;
                toolTipMessage += _ToolTipTableTop;
                toolTipMessage += Environment.NewLine;
                // The payload actually present after the header. It can be smaller than the length
                // the header declares.
                int availableBytes = _PublishBufferValue.ActualValue.Count - 28;
                // Takes the smaller of the declared and the present length, so indexing never runs
                // past ActualValue. A declared 100 with 60 bytes present shows 60.
                int shownBytes = (byteLength < (UInt32)availableBytes) ? (int)byteLength : availableBytes;
                for (int d = 0; d < shownBytes; d++)
                {
                    byte thisDataByte = _PublishBufferValue.ActualValue[28 + d];
                    // Bytes 0x20 (space) through 0x7E (tilde) print as the character. Every other
                    // byte prints as two hex digits.
                    if ((thisDataByte >= (byte)' ') &&
                        (thisDataByte <= (byte)'~'))
                    {
                        // Printable ASCII character:
                        byteAsString = " " + Convert.ToChar(thisDataByte) + "   ";
                    }
                    else
                    {
                        // Binary or control character:
                        byteAsString = "0x" + String.Format("{0:X2}", thisDataByte) + " ";
                    }

                    // The tool tip stops after 250 bytes, which is 10 rows of 25. The byte slots
                    // below are still filled past this point.
                    if (d < MAXIMUM_PUBLISH_TOOL_TIP_BYTES)
                    {
                        toolTipMessage += byteAsString;
                        // Breaks the row after every 25th byte, but not after the last declared
                        // byte. This keeps a trailing empty line off a length that is an exact
                        // multiple of 25.
                        if (((d + 1) < byteLength) &&
                            (((d + 1)  % MAXIMUM_PUBLISH_TOOL_TIP_ROW_BYTES) == 0))
                        {
                            toolTipMessage += Environment.NewLine;
                        }
                    }

                    // Only show the bytes that fit, with an ellipsis in the last slot:
                    if ((d + 1) < _ByteValueVMs.Count)
                    {
                        _ByteValueVMs[d].SetByteValue(thisDataByte, highlightChanges);
                    }
                    else if ((d + 1) == _ByteValueVMs.Count)
                    {
                        _ByteValueVMs[d].SetEllipse();
                    }
                }
                // Clean up any unused ViewModels:
                for (int e = shownBytes; e < _ByteValueVMs.Count; e++)
                {
                    _ByteValueVMs[e].ResetValue();
                }
                // Marks the tool tip as cut off. This is keyed to the declared length, not to the
                // bytes actually present.
                if (byteLength > MAXIMUM_PUBLISH_TOOL_TIP_BYTES)
                {
                    toolTipMessage += @"...";
                }
            }
            PublishDataLengthToolTip = toolTipMessage;
            // Ends the pending state set by UpdateLiveDeviceStatus, since a new frame has now been
            // parsed.
            IsWaitingForTrigger = false;
        }


        /// <summary>
        /// Maps the outcome TextID to a status label, tool tip and colours. Any outcome that
        /// matches none of the names and does not contain "ERROR" leaves the previous status
        /// unchanged.
        /// </summary>
        private void UpdatePublishOutcomeStatus()
        {
            // Bail if no values are available:
            if (_PublishOutcomeValue == null)
            {
                return;
            }

            // Determine the outcome:
            string publishOutcomeAsString = _PublishOutcomeValue.ActualValue.TextID;
            // Names are matched exactly and case-sensitively. Only the error test below ignores
            // case.
            if (publishOutcomeAsString == @"Disabled")
            {
                PublishStatusText = BelveTor.Converters.LanguageConverter.ConvertTextKey(TextKey.NotEnabled);
                PublishStatusToolTip = BelveTor.Converters.LanguageConverter.ConvertTextKey(TextKey.DataExportIsNotEnabledFrameNotGenerated);
                PublishStatusBackgroundBrush = Brushes.LightGray;
                PublishStatusForegroundBrush = Brushes.Black;
                PublishMessageText = "";
                PublishMessageVisibility = Visibility.Collapsed;
            }
            else if (publishOutcomeAsString == @"NotConnected")
            {
                PublishStatusText = BelveTor.Converters.LanguageConverter.ConvertTextKey(TextKey.NotSent);
                PublishStatusToolTip = BelveTor.Converters.LanguageConverter.ConvertTextKey(TextKey.DataExportFrameWasNotSentNotConnected);
                PublishStatusBackgroundBrush = Brushes.Goldenrod;
                PublishStatusForegroundBrush = Brushes.White;
                PublishMessageText = "";
                PublishMessageVisibility = Visibility.Collapsed;
            }
            else if (publishOutcomeAsString == @"NotSentMapEmpty")
            {
                PublishStatusText = BelveTor.Converters.LanguageConverter.ConvertTextKey(TextKey.NotSentEmptyMap);
                PublishStatusToolTip = BelveTor.Converters.LanguageConverter.ConvertTextKey(TextKey.DataExportFrameWasNotSentEmptyMap);
                PublishStatusBackgroundBrush = Brushes.Goldenrod;
                PublishStatusForegroundBrush = Brushes.White;
                PublishMessageText = "";
                PublishMessageVisibility = Visibility.Collapsed;
            }
            else if (publishOutcomeAsString == @"NotSentFiltered")
            {
                PublishStatusText = BelveTor.Converters.LanguageConverter.ConvertTextKey(TextKey.NotSentFiltered);
                PublishStatusToolTip = BelveTor.Converters.LanguageConverter.ConvertTextKey(TextKey.DataExportFrameWasNotSentFiltered);
                PublishStatusBackgroundBrush = Brushes.DarkBlue;
                PublishStatusForegroundBrush = Brushes.White;
                PublishMessageText = "";
                PublishMessageVisibility = Visibility.Collapsed;
            }
            else if (publishOutcomeAsString == @"NotSentDueToNotHoldReady")
            {
                PublishStatusText = BelveTor.Converters.LanguageConverter.ConvertTextKey(TextKey.HoldNotReady);
                PublishStatusToolTip = BelveTor.Converters.LanguageConverter.ConvertTextKey(TextKey.FrameWasNotSentWhileHoldNotReady);
                PublishStatusBackgroundBrush = Brushes.DarkBlue;
                PublishStatusForegroundBrush = Brushes.White;
                PublishMessageText = "";
                PublishMessageVisibility = Visibility.Collapsed;
            }
            else if (publishOutcomeAsString == @"Sent")
            {
                PublishStatusText = BelveTor.Converters.LanguageConverter.ConvertTextKey(TextKey.Sent);
                PublishStatusToolTip = BelveTor.Converters.LanguageConverter.ConvertTextKey(TextKey.DataExportFrameWasSuccessfullySent);
                PublishStatusBackgroundBrush = Brushes.LightGreen;
                PublishStatusForegroundBrush = Brushes.Black;
                PublishMessageText = "";
                PublishMessageVisibility = Visibility.Collapsed;
            }
            else if (publishOutcomeAsString.ToUpperInvariant().Contains(@"ERROR"))
            {
                PublishData = "";
                PublishDataLengthBytes = @"---";
                PublishHighlightDataLengthVisibility = Visibility.Collapsed;
                PublishStatusText = BelveTor.Converters.LanguageConverter.ConvertTextKey(TextKey.Error);
                // Appends the outcome ID in upper case and a closing parenthesis to the localized
                // failure text.
                PublishStatusToolTip = BelveTor.Converters.LanguageConverter.ConvertTextKey(TextKey.DataExportFailedToSendFrame) + publishOutcomeAsString.ToUpperInvariant() + ")";
                PublishStatusBackgroundBrush = Brushes.Red;
                PublishStatusForegroundBrush = Brushes.White;
                PublishMessageText = _PublishOutcomeValue.ActualValue.TextKeyName;
                PublishMessageBackgroundBrush = Brushes.Transparent;
                PublishMessageForegroundBrush = Brushes.Black;
                PublishMessageVisibility = Visibility.Visible;
            }
        }


        // ==================
        //  Property Changed
        // ==================

        // INotify interface:
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the delegate to a local first. A handler removed between the null check and the
        /// call then cannot cause a null reference.
        /// </summary>
        protected void FirePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handle = PropertyChanged;
            if (handle != null)
            {
                handle(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        public Visibility DataExportEnabledVisibility
        {
            get
            {
                return _DataExportEnabledVisibility;
            }
            private set
            {
                if (_DataExportEnabledVisibility != value)
                {
                    _DataExportEnabledVisibility = value;
                    FirePropertyChanged(@"DataExportEnabledVisibility");
                }
            }
        }

        /// <summary>
        /// Public setter, unlike the other properties. Inside this class it is true only while
        /// untriggered changes are pending and false after each successful parse.
        /// </summary>
        public bool IsWaitingForTrigger
        {
            get
            {
                return _IsWaitingForTrigger;
            }
            set
            {
                if (_IsWaitingForTrigger != value)
                {
                    _IsWaitingForTrigger = value;
                    FirePropertyChanged(@"IsWaitingForTrigger");
                }
            }
        }

        public string PublishStatusText
        {
            get
            {
                return _PublishStatusText;
            }
            private set
            {
                if (_PublishStatusText != value)
                {
                    _PublishStatusText = value;
                    FirePropertyChanged(@"PublishStatusText");
                }
            }
        }

        public string PublishStatusToolTip
        {
            get
            {
                return _PublishStatusToolTip;
            }
            private set
            {
                if (_PublishStatusToolTip != value)
                {
                    _PublishStatusToolTip = value;
                    FirePropertyChanged(@"PublishStatusToolTip");
                }
            }
        }

        public Brush PublishStatusForegroundBrush
        {
            get
            {
                return _PublishStatusForegroundBrush;
            }
            private set
            {
                if (_PublishStatusForegroundBrush != value)
                {
                    _PublishStatusForegroundBrush = value;
                    FirePropertyChanged(@"PublishStatusForegroundBrush");
                }
            }
        }

        public Brush PublishStatusBackgroundBrush
        {
            get
            {
                return _PublishStatusBackgroundBrush;
            }
            private set
            {
                if (_PublishStatusBackgroundBrush != value)
                {
                    _PublishStatusBackgroundBrush = value;
                    FirePropertyChanged(@"PublishStatusBackgroundBrush");
                }
            }
        }

        public string PublishDataLengthBytes
        {
            get
            {
                return _PublishDataLengthBytes;
            }
            private set
            {
                if (_PublishDataLengthBytes != value)
                {
                    _PublishDataLengthBytes = value;
                    FirePropertyChanged(@"PublishDataLengthBytes");
                }
            }
        }

        public Visibility PublishHighlightDataLengthVisibility
        {
            get
            {
                return _PublishHighlightDataLengthVisibility;
            }
            private set
            {
                if (_PublishHighlightDataLengthVisibility != value)
                {
                    _PublishHighlightDataLengthVisibility = value;
                    FirePropertyChanged(@"PublishHighlightDataLengthVisibility");
                }
            }
        }

        public string PublishDataLengthToolTip
        {
            get
            {
                return _PublishDataLengthToolTip;
            }
            private set
            {
                if (_PublishDataLengthToolTip != value)
                {
                    _PublishDataLengthToolTip = value;
                    FirePropertyChanged(@"PublishDataLengthToolTip");
                }
            }
        }

        public string PublishData
        {
            get
            {
                return _PublishData;
            }
            private set
            {
                if (_PublishData != value)
                {
                    _PublishData = value;
                    FirePropertyChanged(@"PublishData");
                }
            }
        }

        public Visibility PublishDataVisibility
        {
            get
            {
                return _PublishDataVisibility;
            }
            private set
            {
                if (_PublishDataVisibility != value)
                {
                    _PublishDataVisibility = value;
                    FirePropertyChanged(@"PublishDataVisibility");
                }
            }
        }

        public string PublishMessageText
        {
            get
            {
                return _PublishMessageText;
            }
            private set
            {
                if (_PublishMessageText != value)
                {
                    _PublishMessageText = value;
                    FirePropertyChanged(@"PublishMessageText");
                }
            }
        }

        public Visibility PublishMessageVisibility
        {
            get
            {
                return _PublishMessageVisibility;
            }
            private set
            {
                if (_PublishMessageVisibility != value)
                {
                    _PublishMessageVisibility = value;
                    FirePropertyChanged(@"PublishMessageVisibility");
                }
            }
        }

        public Brush PublishMessageForegroundBrush
        {
            get
            {
                return _PublishMessageForegroundBrush;
            }
            private set
            {
                if (_PublishMessageForegroundBrush != value)
                {
                    _PublishMessageForegroundBrush = value;
                    FirePropertyChanged(@"PublishMessageForegroundBrush");
                }
            }
        }

        public Brush PublishMessageBackgroundBrush
        {
            get
            {
                return _PublishMessageBackgroundBrush;
            }
            private set
            {
                if (_PublishMessageBackgroundBrush != value)
                {
                    _PublishMessageBackgroundBrush = value;
                    FirePropertyChanged(@"PublishMessageBackgroundBrush");
                }
            }
        }

        /// <summary>
        /// Read-only. The same collection instance is returned for the object's whole lifetime.
        /// </summary>
        public ObservableCollection<BannerBinaryByteViewerControlViewModel> ByteValueVMs
        {
            get
            {
                return _ByteValueVMs;
            }
        }


        // ===================
        //  Event Monitoring
        // ===================

        private void LiveDeviceStatusServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the pending-changes flag matters here. Every other property of the service is
            // ignored.
            switch (e.PropertyName)
            {
                case @"UntriggeredChangesPending":
                    {
                        UpdateLiveDeviceStatus();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        private void OnPublishBufferValuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Bail if no values are available:
            if (_PublishBufferValue == null)
            {
                return;
            }

            // Without a live service, an empty or unchanged value still refreshes the missing
            // state, and the parsed frame unless the buffer is missing. In live mode, flag changes
            // only refresh the missing state, and only a new ActualValue reparses the frame.
            if (_LiveDeviceStatusService == null)
            {
                switch (e.PropertyName)
                {
                    case @"ActualValue":
                    case @"EmptyValue":
                    case @"SameValue":
                        {
                            // Update the UI:
                            if (UpdateMissingPublishData() == false)
                            {
                                // Highlighting requires a live controller and at least one earlier
                                // event-driven update, so the first event after construction shows
                                // unhighlighted.
                                UpdateActualPublishData((_HighlightDataBufferChanges == true) && (_TotalUpdates > 0));
                            }
                            // Counted even when the buffer was missing and nothing was parsed.
                            _TotalUpdates++;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            else
            {
                // Update the Live UI:
                switch (e.PropertyName)
                {
                    case @"IsResultOmitted":
                    case @"IsResultDisabled":
                    case @"IsMissing":
                        {
                            // Flag changes only reset the dashed display. A buffer that becomes
                            // present again waits for the next ActualValue event to be parsed.
                            UpdateMissingPublishData();
                            break;
                        }
                    case @"ActualValue":
                        {
                            UpdateActualPublishData((_HighlightDataBufferChanges == true) && (_TotalUpdates > 0));
                            _TotalUpdates++;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }

        private void OnPublishOutcomeValuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Bail if no values are available:
            if (_PublishOutcomeValue == null)
            {
                return;
            }

            // Only interested in the live result:
            if (e.PropertyName != @"ActualValue")
            {
                return;
            }

            // Update the UI:
            UpdatePublishOutcomeStatus();
        }


        // =====================
        //  IDisposable Methods
        // =====================

        public void Dispose()
        {
            // Detaches every handler attached in the constructor. Without this, the services and
            // data values keep a reference to this instance and keep calling its handlers.
            if (_LiveDeviceStatusService != null)
            {
                _LiveDeviceStatusService.PropertyChanged -= LiveDeviceStatusServicePropertyChanged;
            }

            if (_PublishBufferValue != null)
            {
                _PublishBufferValue.PropertyChanged -= OnPublishBufferValuePropertyChanged;
            }

            if (_PublishOutcomeValue != null)
            {
                _PublishOutcomeValue.PropertyChanged -= OnPublishOutcomeValuePropertyChanged;
            }
        }
    }
}
