// Stand-in for the sensor device: the named values of its device dictionary that a sensor session
// reads (type, value when reset, enumeration entries), kept in the SensorState as the text sent
// on the wire (escaped: '%', tab, CR, LF and '=' written as %XX), and their numeric ids.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SensorStandIn
{
    public class SessionDictionary
    {
        public class Definition
        {
            public string Name, Type, ResetValue, Entries;
        }

        private const string TOOL_TYPES = "9=Camera,1=Area,12=AverageGray,7=Barcode,11=Bead,5=Blemish,10=Blob,14=Edge,17=LocateEx,3=Match,13=Math,18=Measure,16=Object,19=Logic,20=LineDetect,21=CircleDetect";

        // name|type|value when reset|enumeration entries
        private const string DEFINITIONS = @"
Sensor.Info.FirmwareProtocolVersion|Uint32|1|
Sensor.Info.Name|String|Sensor stand-in|
Sensor.Info.ModelNumber|String|STAND-IN|
Sensor.Info.SerialNumber|String|0000001|
Sensor.Info.SeriesID|String|VE|
Sensor.Info.FamilyID|String|VE|
Sensor.Info.FirmwareVersion|String|1.0.0|
Sensor.Info.BuildNumber|String|1|
Sensor.Info.ReleaseType|String|Release|
Sensor.Info.ReleaseLabel|String||
Sensor.Info.PlatformNumericId|Uint32|1|
Sensor.Info.PlatformVersion|Uint32|1|
Sensor.Info.CompatiblePlatforms|ByteArray|0100000001000000|
Sensor.Info.GlobalCRC|Uint32|0|
Sensor.Info.BootCount|Integer32|1|
Sensor.Info.HourCount|Integer32|0|
Sensor.Info.Uptime|TimeStamp|0|
Sensor.Imager.FOVMaximumWidth|Integer32|32|
Sensor.Imager.FOVMaximumHeight|Integer32|24|
Sensor.Imager.BitsPerPixel|Integer32|8|
Sensor.Imager.SupportsColor|Boolean|0|
Sensor.Communications.Ethernet.IPAddress|String|127.0.0.1|
Sensor.Communications.Ethernet.MACAddress|String|02:00:00:00:00:01|
Sensor.Communications.Ethernet.SubnetMask|String|255.0.0.0|
Sensor.Communications.Ethernet.Gateway|String|0.0.0.0|
Sensor.Communications.Ethernet.MaxNegotiationSpeed|Enumeration|0|0=Auto,1=100Mbps
Sensor.Communications.Ethernet.AllowedMaxNegotiationSpeeds|EnumList|0,1|0=Auto,1=100Mbps
Sensor.Communications.Ethernet.CurrentNegotiationSpeed|Enumeration|1|0=Auto,1=100Mbps
Sensor.Communications.Ethernet.UpdateSettings|Command||
Sensor.Communications.Ethernet.UpdateSettings.Arguments.IPAddress|String||
Sensor.Communications.Ethernet.UpdateSettings.Arguments.SubnetMask|String||
Sensor.Communications.Ethernet.UpdateSettings.Arguments.Gateway|String||
Sensor.Communications.FTP.ServerIPAddress|String||
Sensor.Communications.FTP.ServerPortNumber|Integer32|21|
Sensor.Communications.FTP.ServerUsername|String||
Sensor.Communications.FTP.ServerPassword|String||
Sensor.Communications.FTP.ServerPassiveMode|Boolean|1|
Sensor.Communications.FTP.ConnectionMode|Enumeration|0|0=Active,1=Passive
Sensor.Communications.FTP.UpdateServerSettings|Command||
Sensor.Communications.FTP.UpdateServerSettings.Arguments.ServerIPAddress|String||
Sensor.Communications.FTP.UpdateServerSettings.Arguments.ServerPortNumber|Integer32|21|
Sensor.Communications.FTP.UpdateServerSettings.Arguments.ServerUsername|String||
Sensor.Communications.FTP.UpdateServerSettings.Arguments.ServerPassword|String||
Sensor.Communications.FTP.UpdateServerSettings.Arguments.ServerPassiveMode|Boolean|1|
Sensor.Communications.FTP.UpdateServerSettings.Arguments.ConnectionMode|Enumeration|0|0=Active,1=Passive
Sensor.Communications.Channels.ImageExport.ImageFilter|Enumeration|1|0=Disabled,1=All,2=Failed
Sensor.Communications.Channels.ImageExport.ImageType|Enumeration|0|0=BMP,1=JPEG
Sensor.Communications.Channels.ImageExport.FrameTransmitControl|Enumeration|0|0=Ready,1=HoldReady
Sensor.Communications.Channels.ImageExport.PortNumber|Integer32|32200|
Sensor.Communications.Channels.ImageExport.ChannelType|Enumeration|0|0=Standard,1=FTP
Sensor.Communications.Channels.ImageExport.FTP_Filename_Use_DeviceName|Boolean|0|
Sensor.Communications.Channels.ImageExport.FTP_Filename_Use_FrameNumber|Boolean|1|
Sensor.Communications.Channels.ImageExport.FTP_Filename_Use_SlotNumber|Boolean|0|
Sensor.Communications.Channels.ImageExport.FTP_Filename_Use_InspName|Boolean|0|
Sensor.Communications.Channels.ImageExport.FTP_Filename_Use_PassFail|Boolean|0|
Sensor.Communications.Channels.ImageExport.FTP_Filename_Use_GUI_CustomString|Boolean|0|
Sensor.Communications.Channels.ImageExport.FTP_Filename_GUI_CustomString|String||
Sensor.Communications.Channels.ImageExport.FTP_Filename_Use_IE_CustomString|Boolean|0|
Sensor.Communications.Channels.IndustrialEthernet.Mode|Enumeration|0|0=Disabled,1=EtherNetIP,2=ModbusTCP
Sensor.Communications.Channels.IndustrialEthernet.WordFormat|Enumeration|0|0=LSWFirst,1=MSWFirst
Sensor.Communications.Channels.IndustrialEthernet.StringPacking|Enumeration|0|0=LSBFirst,1=MSBFirst
Sensor.Communications.Channels.IndustrialEthernet.StringLengths|Enumeration|0|0=Short,1=Long
Sensor.Communications.Channels.IndustrialEthernet.Map|ByteArray||
Sensor.Communications.Channels.IndustrialEthernet.ResetMap|Command||
Sensor.Communications.Channels.DataExport.State|Enumeration|0|0=Disabled,1=Enabled
Sensor.Communications.Channels.DataExport.ExportFilter|Enumeration|0|0=All,1=Passed,2=Failed
Sensor.Communications.Channels.DataExport.PortNumber|Integer32|32000|
Sensor.Communications.Channels.DataExport.FrameTransmitControl|Enumeration|0|0=Ready,1=HoldReady
Sensor.Communications.Channels.DataExport.Map|ByteArray||
Sensor.Communications.Channels.DataExport.ResetMap|Command||
Sensor.Communications.Serial.BaudRate|Enumeration|0|0=9600,1=19200,2=38400,3=57600,4=115200
Sensor.Communications.Serial.DataBits|Enumeration|0|0=8,1=7
Sensor.Communications.Serial.ParityControl|Enumeration|0|0=None,1=Even,2=Odd
Sensor.Communications.Serial.StopBits|Enumeration|0|0=1,1=2
Sensor.System.Reboot|Command||
Sensor.System.ConfigurationReset|Command||
Sensor.System.Error|Boolean|0|
Sensor.System.ClearError|Command||
Sensor.System.MinimumHoldReadyTime|Uint32|0|
Sensor.System.MinimumHoldReadyTimeEnabled|Boolean|0|
Sensor.System.DebugLog.EnableInfo|Boolean|0|
Sensor.System.DebugLog.EnableErrors|Boolean|1|
Sensor.System.DebugLog.Reset|Command||
Sensor.System.UserProfile|ByteArray|436C6173733D46756C6C0A436C6173733D486967680A436C6173733D4D656469756D0A436C6173733D4C6F770A436C6173733D4D6F6E69746F720A466561747572653D446973706C61797C46756C6C53637265656E4D6F64654F6E6C797C307C307C307C307C310A466561747572653D53656E736F727C4368616E676553656E736F7250726F706572746965737C317C317C307C307C340A466561747572653D496E7370656374696F6E737C4D6F64696679496E7370656374696F6E737C317C317C317C307C340A466561747572653D496E7370656374696F6E737C5472616E73666572496E7370656374696F6E73496E7C317C317C307C307C340A466561747572653D496E7370656374696F6E737C5472616E73666572496E7370656374696F6E734F75747C317C317C317C307C340A466561747572653D4C6F67737C4C6F61644C6F677346726F6D4465766963657C317C317C317C317C340A466561747572653D4C6F67737C44656C6574654C6F67734F6E4465766963657C317C317C307C307C340A466561747572653D4C6F67737C4D6F646966794C6F6767696E6752756C65737C317C317C307C307C340A|
Sensor.System.UserProfile.ResetFeatures|Command||
Sensor.System.Calibration|ByteArray|0200010000000000803F0000803F0000803F|
Sensor.System.Calibration.State|Uint32|0|
Sensor.System.Calibration.FeedbackComputed|Boolean|0|
Sensor.System.Calibration.RWCCalibrations|ByteArray||
Sensor.System.Calibration.Edit|Command||
Sensor.System.Calibration.Edit.Arguments.TransformMode|Integer32|0|
Sensor.System.Calibration.Edit.Arguments.ImagePointsMode|Integer32|0|
Sensor.System.Calibration.Edit.Arguments.Slot|Integer32|1|
Sensor.System.Calibration.Apply|Command||
Sensor.System.Calibration.Apply.Arguments.UserInput|ByteArray||
Sensor.System.Calibration.Abort|Command||
Sensor.System.AvailableTools|EnumList|9,1,12,7,11,5,10,14,17,3,13,18,16,19,20,21|" + TOOL_TYPES + @"
Sensor.System.ProductChange.ChangeByName|Command||
Sensor.System.ProductChange.ChangeByName.Arguments.InspectionName|String||
Sensor.System.ProductChange.ChangeByNumber|Command||
Sensor.System.ProductChange.ChangeByNumber.Arguments.InspectionNumber|Integer32|1|
Sensor.System.ProductChange.AddNewInspection|Command||
Sensor.System.ProductChange.AddNewInspection.Arguments.InspectionNumber|Integer32|1|
Sensor.System.ProductChange.AddNewInspection.Arguments.InspectionName|String||
Sensor.System.ProductChange.ChangeInspectionName|Command||
Sensor.System.ProductChange.ChangeInspectionName.Arguments.InspectionNumber|Integer32|1|
Sensor.System.ProductChange.ChangeInspectionName.Arguments.InspectionName|String||
Sensor.System.ProductChange.CopyInspection|Command||
Sensor.System.ProductChange.CopyInspection.Arguments.InspectionNumberSource|Integer32|1|
Sensor.System.ProductChange.CopyInspection.Arguments.InspectionNumberDestination|Integer32|1|
Sensor.System.ProductChange.CopyInspection.Arguments.InspectionName|String||
Sensor.System.ProductChange.MoveInspection|Command||
Sensor.System.ProductChange.MoveInspection.Arguments.InspectionNumberSource|Integer32|1|
Sensor.System.ProductChange.MoveInspection.Arguments.InspectionNumberDestination|Integer32|1|
Sensor.System.ProductChange.RemoveInspection|Command||
Sensor.System.ProductChange.RemoveInspection.Arguments.InspectionNumber|Integer32|1|
Sensor.System.ProductChange.InspectionDirectory|InspectionInfoList||
Sensor.System.ProductChange.StartupInspectionNumber|Integer32|1|
Sensor.System.ProductChange.DirectoryChangeCount|Uint32|0|
Sensor.Inspection.TriggerImmediate|Command||
Sensor.Inspection.Results.Reset|Command||
Sensor.Inspection.ReleaseFrame|Command||
Sensor.Inspection.AddInspection|Command||
Sensor.Inspection.AddTool|Command||
Sensor.Inspection.AddTool.Arguments.ToolType|Enumeration|9|" + TOOL_TYPES + @"
Sensor.Inspection.RemoveTool|Command||
Sensor.Inspection.RemoveTool.Arguments.ToolIndex|Integer32|1|
Sensor.Inspection.RemoveTool.Arguments.InspectionNumber|Integer32|1|
Sensor.Inspection.RemoveAllToolsFrom|Command||
Sensor.Inspection.RemoveAllToolsFrom.Arguments.ToolIndex|Integer32|1|
Sensor.Inspection.RemoveAllToolsFrom.Arguments.InspectionNumber|Integer32|1|
Sensor.Inspection.CopyTool|Command||
Sensor.Inspection.CopyTool.Arguments.ToolIndex|Integer32|1|
Sensor.Inspection.CopyTool.Arguments.InspectionNumber|Integer32|1|
Sensor.Inspection.MoveTool|Command||
Sensor.Inspection.MoveTool.Arguments.SourceIndex|Integer32|1|
Sensor.Inspection.MoveTool.Arguments.TargetIndex|Integer32|1|
Sensor.Inspection.Inputs.Name|String||
Sensor.Inspection.Inputs.Number|Integer32|1|
Sensor.Inspection.CRC|Uint32|0|
Sensor.Inspection.Inputs.Locked|Boolean|0|
Sensor.Inspection.Results.Status|Enumeration|0|0=Idle,1=Pass,2=Fail
Sensor.Inspection.Results.FrameNumber|Integer32|0|
Sensor.Inspection.Results.AutoExposing|Boolean|0|
Sensor.Inspection.Results.Pass|Boolean|0|
Sensor.Inspection.Results.ExecutionTime|Float|0|
Sensor.Inspection.Results.DataExport.Buffer|ByteArray||
Sensor.Inspection.History.Totals.Passed|Integer32|0|
Sensor.Inspection.History.Totals.Failed|Integer32|0|
Sensor.Inspection.History.Totals.MissedTriggers|Integer32|0|
Sensor.Inspection.History.ExecutionTimes|FloatRange|0,0|
Sensor.Inspection.UntriggeredChangesPending|Boolean|0|
DIO_Meaning|EnumerationSet||0=Unassigned,1=Trigger,2=RemoteTeach,3=ProductChange,4=Pass,5=Fail,6=Ready,7=SystemError,8=Output_General
ActiveLevelType|EnumerationSet||0=ActiveHigh,1=ActiveLow
DIO_Latched_Type|EnumerationSet||0=Latched,1=Pulsed
Units|EnumerationSet||0=Milliseconds
Sensor.InspectionLogs.Pause|Command||
Sensor.InspectionLogs.Publish|Command||
Sensor.InspectionLogs.AbortPublish|Command||
Sensor.InspectionLogs.Flush|Command||
Sensor.InspectionLogs.TotalCaptured|Integer32|0|
Sensor.InspectionLogs.QueueMode|Enumeration|0|0=Stop,1=Wrap
Sensor.InspectionLogs.CollectionFilter|Enumeration|0|0=All,1=Failed
Sensor.InspectionLogs.CaptureLimit|Enumeration|0|0=10,1=100
Sensor.InspectionLogs.CollectSlotNumber|Uint16|0|";

        // The values of tools besides their name, those of every tool (Base) first: tool
        // type|name|type|value when reset|entries. A tool's values are kept by name, so tools of
        // one type share them (Base.Results.Pass is kept by tool type, as the SessionCommandHandler
        // judges each frame). A type's results come before its tests; a test's enable switch is
        // followed by its range, its outcome and the result it tests.
        private const string TOOL_DEFINITIONS = @"
Base|Sensor.Inspection.Tools.Base.Results.ToolStatus|Enumeration|0|0=ToolWaitingForTrigger
Base|Sensor.Inspection.Tools.Base.Results.Pass|Boolean|0|
Base|Sensor.Inspection.Tools.Base.Results.ExecutionTime|Float|0|
Base|Sensor.Inspection.Tools.Base.History.Ranges.ExecutionTimes|FloatRange|0,0|
Base|Sensor.Inspection.Tools.Base.History.Totals.Passed|Integer32|0|
Base|Sensor.Inspection.Tools.Base.History.Totals.Failed|Integer32|0|
Base|Sensor.Inspection.Tools.Base.Inputs.ContributeToInspectionPassFail|Boolean|1|
Camera|Sensor.Inspection.Tools.Camera.Results.FocusNumber|Integer32|0|
Logic|Sensor.Inspection.Tools.Logic.Results.Bool|Boolean|0|
Logic|Sensor.Inspection.Tools.Logic.Inputs.OutputIOList|GenericReferenceList||
Logic|Sensor.Inspection.Tools.Logic.Inputs.OutputCondition|Enumeration|0|0=Pass,1=Fail
Logic|Sensor.Inspection.Tools.Logic.Inputs.OutputIOMeaning|Enumeration|8|8=Output_General
Blob|Sensor.Inspection.Tools.Base.Results.Count|Integer32|0|
Blob|Sensor.Inspection.Tools.Base.Results.PartialResults|Boolean|0|
Blob|Sensor.Inspection.Tools.Base.Results.AnnotationClipped|Boolean|0|
Blob|Sensor.Inspection.Tools.Blob.Results.ThresholdUsed|Integer32|0|
Blob|Sensor.Inspection.Tools.Blob.Results.AreaBlobs|AreaResult||
Blob|Sensor.Inspection.Tools.Blob.Results.Range.Area|FloatRange|0,0|
Blob|Sensor.Inspection.Tools.Blob.Results.Range.Perimeter|FloatRange|0,0|
Blob|Sensor.Inspection.Tools.Blob.Results.Range.Compactness|FloatRange|0,0|
Blob|Sensor.Inspection.Tools.Blob.Results.Range.Eccentricity|FloatRange|0,0|
Blob|Sensor.Inspection.Tools.Blob.Results.Range.MajorAxisAngle|FloatRange|0,0|
Blob|Sensor.Inspection.Tools.Blob.Results.Range.MajorAxisLength|FloatRange|0,0|
Blob|Sensor.Inspection.Tools.Blob.Results.Range.MinorAxisLength|FloatRange|0,0|
Blob|Sensor.Inspection.Tools.Blob.Results.Range.Centroid.X|FloatRange|0,0|
Blob|Sensor.Inspection.Tools.Blob.Results.Range.Centroid.Y|FloatRange|0,0|
Blob|Sensor.Inspection.Tools.Blob.Results.Range.TopLeftBoundingBoxPosition.X|FloatRange|0,0|
Blob|Sensor.Inspection.Tools.Blob.Results.Range.TopLeftBoundingBoxPosition.Y|FloatRange|0,0|
Blob|Sensor.Inspection.Tools.Blob.Results.Range.BottomRightBoundingBoxPosition.X|FloatRange|0,0|
Blob|Sensor.Inspection.Tools.Blob.Results.Range.BottomRightBoundingBoxPosition.Y|FloatRange|0,0|
Blob|Sensor.Inspection.Tools.Blob.Results.Range.Radius.Min|FloatRange|0,0|
Blob|Sensor.Inspection.Tools.Blob.Results.Range.Radius.Max|FloatRange|0,0|
Blob|Sensor.Inspection.Tools.Blob.Results.Range.Radius.MinPosition.X|FloatRange|0,0|
Blob|Sensor.Inspection.Tools.Blob.Results.Range.Radius.MinPosition.Y|FloatRange|0,0|
Blob|Sensor.Inspection.Tools.Blob.Results.Range.Radius.MaxPosition.X|FloatRange|0,0|
Blob|Sensor.Inspection.Tools.Blob.Results.Range.Radius.MaxPosition.Y|FloatRange|0,0|
Blob|Sensor.Inspection.Tools.Blob.Tests.Area.Enabled|Boolean|1|
Blob|Sensor.Inspection.Tools.Blob.Tests.Area.Range|Integer32Range|10,1000|
Blob|Sensor.Inspection.Tools.Blob.Tests.Area.Outcome|Enumeration|1|0=TestPassed,1=TestFailed,2=TestDisabled
Blob|Sensor.Inspection.Tools.Blob.Results.TotalArea|Float|0|
Blob|Sensor.Inspection.Tools.Blob.Tests.Advanced.FilterType|Enumeration|0|0=All,1=First,2=Specific
Blob|Sensor.Inspection.Tools.Blob.Tests.Advanced.BlobIndex|Integer32|1|
Area|Sensor.Inspection.Tools.Base.Results.Count|Integer32|0|
Area|Sensor.Inspection.Tools.Base.Results.PartialResults|Boolean|0|
Area|Sensor.Inspection.Tools.Base.Results.AnnotationClipped|Boolean|0|
Area|Sensor.Inspection.Tools.Area.Results.Area.Range|FloatRange|0,0|
Area|Sensor.Inspection.Tools.Area.Results.Area.Blobs|AreaResult||
AverageGray|Sensor.Inspection.Tools.AverageGray.Results.Average|Float|0|
AverageGray|Sensor.Inspection.Tools.AverageGray.Results.StandardDeviation|Float|0|
Barcode|Sensor.Inspection.Tools.Base.Results.Count|Integer32|0|
Barcode|Sensor.Inspection.Tools.Barcode.Results.Symbols|BCRResultArray|0,-1,|
Barcode|Sensor.Inspection.Tools.Barcode.Inputs.ScanGradeEnabled|Boolean|0|
Barcode|Sensor.Inspection.Tools.Barcode.Inputs.ScanGradeFormat|Enumeration|0|0=Letter,1=Numeric
Bead|Sensor.Inspection.Tools.Bead.Results.NumberGood|Integer32|0|
Bead|Sensor.Inspection.Tools.Bead.Results.NumberNarrow|Integer32|0|
Bead|Sensor.Inspection.Tools.Bead.Results.NumberWide|Integer32|0|
Bead|Sensor.Inspection.Tools.Bead.Results.ThresholdUsed|Integer16|0|
Bead|Sensor.Inspection.Tools.Bead.Results.MinWidthFound|Float|0|
Bead|Sensor.Inspection.Tools.Bead.Results.MaxWidthFound|Float|0|
Bead|Sensor.Inspection.Tools.Bead.Results.AvgWidthFound|Float|0|
Bead|Sensor.Inspection.Tools.Bead.Results.TotalLengthGood|Float|0|
Bead|Sensor.Inspection.Tools.Bead.Results.TotalLengthNarrow|Float|0|
Bead|Sensor.Inspection.Tools.Bead.Results.TotalLengthWide|Float|0|
Bead|Sensor.Inspection.Tools.Bead.Results.LongestGood|Float|0|
Bead|Sensor.Inspection.Tools.Bead.Results.LongestNarrow|Float|0|
Bead|Sensor.Inspection.Tools.Bead.Results.LongestWide|Float|0|
Bead|Sensor.Inspection.Tools.Bead.Results.GoodLengths|FloatList||
Bead|Sensor.Inspection.Tools.Bead.Results.NarrowLengths|FloatList||
Bead|Sensor.Inspection.Tools.Bead.Results.WideLengths|FloatList||
Blemish|Sensor.Inspection.Tools.Base.Results.Count|Integer32|0|
Blemish|Sensor.Inspection.Tools.Base.Results.PartialResults|Boolean|0|
Blemish|Sensor.Inspection.Tools.Base.Results.AnnotationClipped|Boolean|0|
Blemish|Sensor.Inspection.Tools.Blemish.Results.EdgeLengthRange|Integer32Range|0,0|
Blemish|Sensor.Inspection.Tools.Blemish.Results.EdgeLengths|Integer32List||
Edge|Sensor.Inspection.Tools.Edge.Results.TotalCount|Integer32|0|
Edge|Sensor.Inspection.Tools.Edge.Results.BrightToDarkCount|Integer32|0|
Edge|Sensor.Inspection.Tools.Edge.Results.DarkToBrightCount|Integer32|0|
Edge|Sensor.Inspection.Tools.Edge.Results.MaximumEdgeStrength|Float|0|
Edge|Sensor.Inspection.Tools.Edge.Results.Edges|EdgeList||
Edge|Sensor.Inspection.Tools.Edge.Inputs.Characteristics.Polarity|Enumeration|2|0=BrightToDark,1=DarkToBright,2=Both
Edge|Sensor.Inspection.Tools.Edge.Inputs.Threshold.Type|Enumeration|0|0=Relative,1=Absolute,2=EdgeStrength
LocateEx|Sensor.Inspection.Tools.Base.Inputs.EnableTranslation|Boolean|1|
LocateEx|Sensor.Inspection.Tools.Base.Inputs.ReferenceAnchor|AnchorPoint|0,0,0|
LocateEx|Sensor.Inspection.Tools.Base.Results.TransrotProduced|Transrot|0,0,0|
LocateEx|Sensor.Inspection.Tools.LocateEx.Results.MaximumEdgeStrength|Float|0|
LocateEx|Sensor.Inspection.Tools.LocateEx.Results.Edges|EdgeList||
LocateEx|Sensor.Inspection.Tools.LocateEx.Inputs.Threshold.Type|Enumeration|0|0=Relative,1=Absolute,2=EdgeStrength
LocateEx|Sensor.Inspection.Tools.LocateEx.Inputs.EnableRotation|Boolean|0|
Match|Sensor.Inspection.Tools.Base.Results.Count|Integer32|0|
Match|Sensor.Inspection.Tools.Base.Inputs.EnableTranslation|Boolean|1|
Match|Sensor.Inspection.Tools.Base.Inputs.ReferenceAnchor|AnchorPoint|0,0,0|
Match|Sensor.Inspection.Tools.Base.Results.TransrotProduced|Transrot|0,0,0|
Match|Sensor.Inspection.Tools.Match.Results.MatchPercentageRange|FloatRange|0,0|
Match|Sensor.Inspection.Tools.Match.Results.Matches|MatchPointList||
Match|Sensor.Inspection.Tools.Match.Results.SearchBufferFull|Boolean|0|
Match|Sensor.Inspection.Tools.Match.Results.TeachBufferFull|Boolean|0|
Match|Sensor.Inspection.Tools.Match.BinnedResult.TestLocationXBin|FloatStatistics||
Match|Sensor.Inspection.Tools.Match.Tests.FilterType|Enumeration|0|0=All,1=First,2=Specific
Match|Sensor.Inspection.Tools.Match.Tests.MatchIndex|Integer32|1|
Math|Sensor.Inspection.Tools.Math.Results.Calculated.Integer|Integer32|0|
Math|Sensor.Inspection.Tools.Math.Results.Calculated.Single|Float|0|
Math|Sensor.Inspection.Tools.Math.Results.Calculated.Bool|Boolean|0|
Math|Sensor.Inspection.Tools.Math.Inputs.Operator.Type|Enumeration|2|1=Single,2=Dual,3=Array
Math|Sensor.Inspection.Tools.Math.Inputs.Operator.Value.Dual|Enumeration|1|1=Add,2=Subtract,3=Multiply,4=Divide,9=Equal,10=Greater,11=Less
Measure|Sensor.Inspection.Tools.Measure.Results.Distance|Float|0|
Measure|Sensor.Inspection.Tools.Measure.Results.DistanceX|Float|0|
Measure|Sensor.Inspection.Tools.Measure.Results.DistanceY|Float|0|
Measure|Sensor.Inspection.Tools.Measure.Results.Angle|Float|0|
Measure|Sensor.Inspection.Tools.Measure.Results.MeasuredResult|MeasureResult|0,0|
Measure|Sensor.Inspection.Tools.Measure.Inputs.OperationType|Enumeration|1|1=PointToPoint,2=PointToLine,3=LineToLine,4=PointToCircle
Object|Sensor.Inspection.Tools.Object.Results.TotalCount|Integer32|0|
Object|Sensor.Inspection.Tools.Object.Results.BrightCount|Integer32|0|
Object|Sensor.Inspection.Tools.Object.Results.DarkCount|Integer32|0|
Object|Sensor.Inspection.Tools.Object.Results.MaximumEdgeStrength|Float|0|
Object|Sensor.Inspection.Tools.Object.Results.MinDarkWidth|Float|0|
Object|Sensor.Inspection.Tools.Object.Results.Objects|ObjectList||
Object|Sensor.Inspection.Tools.Object.Inputs.Characteristics.Polarity|Enumeration|2|0=Bright,1=Dark,2=Both
Object|Sensor.Inspection.Tools.Object.Inputs.Threshold.Type|Enumeration|0|0=Relative,1=Absolute,2=EdgeStrength
Object|Sensor.Inspection.Tools.Object.Tests.Filter.Type|Enumeration|0|0=All,1=First,2=Specific
Object|Sensor.Inspection.Tools.Object.Tests.Filter.ObjectIndex|Integer32|1|
LineDetect|Sensor.Inspection.Tools.Base.Results.AnnotationClipped|Boolean|0|
LineDetect|Sensor.Inspection.Tools.LineDetect.Results.Midpoint|EdgeList||
LineDetect|Sensor.Inspection.Tools.LineDetect.Results.StartPoint|EdgeList||
LineDetect|Sensor.Inspection.Tools.LineDetect.Results.EndPoint|EdgeList||
LineDetect|Sensor.Inspection.Tools.LineDetect.Results.WorstDistancePoint|EdgeList||
LineDetect|Sensor.Inspection.Tools.LineDetect.Results.WorstDistance|Float|0|
LineDetect|Sensor.Inspection.Tools.LineDetect.Results.Length|Float|0|
LineDetect|Sensor.Inspection.Tools.LineDetect.Results.Angle|Float|0|
LineDetect|Sensor.Inspection.Tools.LineDetect.Results.AverageError|Float|0|
LineDetect|Sensor.Inspection.Tools.LineDetect.Results.IterationLimit|Boolean|0|
CircleDetect|Sensor.Inspection.Tools.Base.Results.AnnotationClipped|Boolean|0|
CircleDetect|Sensor.Inspection.Tools.CircleDetect.Results.Center|EdgeList||
CircleDetect|Sensor.Inspection.Tools.CircleDetect.Results.MinRadiusPoint|EdgeList||
CircleDetect|Sensor.Inspection.Tools.CircleDetect.Results.MaxRadiusPoint|EdgeList||
CircleDetect|Sensor.Inspection.Tools.CircleDetect.Results.Radius|Float|0|
CircleDetect|Sensor.Inspection.Tools.CircleDetect.Results.Circumference|Float|0|
CircleDetect|Sensor.Inspection.Tools.CircleDetect.Results.MinRadius|Float|0|
CircleDetect|Sensor.Inspection.Tools.CircleDetect.Results.MaxRadius|Float|0|
CircleDetect|Sensor.Inspection.Tools.CircleDetect.Results.AverageError|Float|0|
CircleDetect|Sensor.Inspection.Tools.CircleDetect.Results.ArcLength|Float|0|
CircleDetect|Sensor.Inspection.Tools.CircleDetect.Results.ArcAngle|Float|0|
CircleDetect|Sensor.Inspection.Tools.CircleDetect.Results.ArcStart|Float|0|
CircleDetect|Sensor.Inspection.Tools.CircleDetect.Results.ArcEnd|Float|0|
CircleDetect|Sensor.Inspection.Tools.CircleDetect.Results.IterationLimit|Boolean|0|";

        // The regions of interest of tool types, after their other values, in the same form: a
        // rectangle (ROI2D: "x,y,width,height,angle"), the masks (ROI2DList: rectangles separated by
        // ';'), a bead (BeadROI: "width,sampleRate" then ';' and "x,y" per click) or a path
        // (PathROI: "Line;startX,startY,endX,endY,width"), in the 32 x 24 image; a tool with a
        // rectangle or a bead also has the part's move its regions follow (TransrotUsed).
        private const string TOOL_REGIONS = @"
Area|Sensor.Inspection.Tools.Base.Results.TransrotUsed|Transrot|0,0,0|
Area|Sensor.Inspection.Tools.Area.Inputs.ROI|ROI2D|4,4,24,16,0|
Area|Sensor.Inspection.Tools.Area.Inputs.Masks|ROI2DList||
AverageGray|Sensor.Inspection.Tools.Base.Results.TransrotUsed|Transrot|0,0,0|
AverageGray|Sensor.Inspection.Tools.AverageGray.Inputs.ROI|ROI2D|4,4,24,16,0|
Barcode|Sensor.Inspection.Tools.Base.Results.TransrotUsed|Transrot|0,0,0|
Barcode|Sensor.Inspection.Tools.Barcode.Inputs.ROI|ROI2D|4,4,24,16,0|
Bead|Sensor.Inspection.Tools.Base.Results.TransrotUsed|Transrot|0,0,0|
Bead|Sensor.Inspection.Tools.Bead.Inputs.BeadROI|BeadROI|5,1;4,12;28,12|
Bead|Sensor.Inspection.Tools.Bead.Inputs.Masks|ROI2DList||
Blemish|Sensor.Inspection.Tools.Base.Results.TransrotUsed|Transrot|0,0,0|
Blemish|Sensor.Inspection.Tools.Blemish.Inputs.ROI|ROI2D|4,4,24,16,0|
Blemish|Sensor.Inspection.Tools.Blemish.Inputs.Masks|ROI2DList||
Blob|Sensor.Inspection.Tools.Base.Results.TransrotUsed|Transrot|0,0,0|
Blob|Sensor.Inspection.Tools.Blob.Inputs.ROI|ROI2D|4,4,24,16,0|
Blob|Sensor.Inspection.Tools.Blob.Inputs.Masks|ROI2DList||
Match|Sensor.Inspection.Tools.Base.Results.TransrotUsed|Transrot|0,0,0|
Match|Sensor.Inspection.Tools.Match.Inputs.SearchROI|ROI2D|2,2,28,20,0|
LineDetect|Sensor.Inspection.Tools.Base.Results.TransrotUsed|Transrot|0,0,0|
LineDetect|Sensor.Inspection.Tools.LineDetect.Inputs.ROI|ROI2D|4,4,24,16,0|
CircleDetect|Sensor.Inspection.Tools.Base.Results.TransrotUsed|Transrot|0,0,0|
CircleDetect|Sensor.Inspection.Tools.CircleDetect.Inputs.ROI|ROI2D|4,4,24,16,0|
Edge|Sensor.Inspection.Tools.Edge.Inputs.PathROI|PathROI|Line;4,12,28,12,4|
LocateEx|Sensor.Inspection.Tools.LocateEx.Inputs.PathROI|PathROI|Line;4,12,28,12,4|
Object|Sensor.Inspection.Tools.Object.Inputs.PathROI|PathROI|Line;4,12,28,12,4|";

        // The pages of each tool type's parameters: a group of tests holding a range editor for the
        // blob tool, the output editor for the logic tool.
        public const string TOOL_LAYOUTS = @"<LayoutSet Name=""Blob""><Page Text=""Blob""><Item Text=""Tests"" CheckAccessID=""Sensor.Inspection.Tools.Blob.Tests.Area.Enabled"">"
            + @"<Item ViewType=""CombinedRange"" Text=""Area""><Item ValueType=""Range"" AccessID=""Sensor.Inspection.Tools.Blob.Tests.Area.Range""/></Item></Item></Page></LayoutSet>"
            + @"<LayoutSet Name=""Logic""><Page Text=""Logic""><Item AccessID=""Sensor.Inspection.Tools.Base.Inputs.Name"" Text=""Name""/><Item ViewType=""LogicOutputIO"" Text=""Output"">"
            + @"<Item ValueType=""OutputIOList"" AccessID=""Sensor.Inspection.Tools.Logic.Inputs.OutputIOList""/><Item ValueType=""OutputCondition"" AccessID=""Sensor.Inspection.Tools.Logic.Inputs.OutputCondition""/>"
            + @"<Item ValueType=""OutputIOMeaning"" AccessID=""Sensor.Inspection.Tools.Logic.Inputs.OutputIOMeaning""/></Item></Page></LayoutSet>";

        private readonly List<Definition> _Definitions = new List<Definition>();
        private readonly List<KeyValuePair<string, Definition>> _ToolDefinitions = new List<KeyValuePair<string, Definition>>();
        private readonly List<string> _ToolValueNames = new List<string>();

        public SessionDictionary()
        {
            foreach (string line in DEFINITIONS.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = line.TrimEnd('\r').Split('|');
                _Definitions.Add(new Definition { Name = fields[0], Type = fields[1], ResetValue = fields[2], Entries = fields[3] });
            }
            foreach (string line in (TOOL_DEFINITIONS + TOOL_REGIONS).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = line.TrimEnd('\r').Split('|');
                _ToolDefinitions.Add(new KeyValuePair<string, Definition>(fields[0], new Definition { Name = fields[1], Type = fields[2], ResetValue = fields[3], Entries = fields[4] }));
            }
            for (int dio = 1; dio <= 5; dio++)
            {
                string prefix = "Sensor.IO.Discretes.DIO_" + dio + ".";
                _Definitions.Add(new Definition { Name = prefix + "Definition", Type = "DIO_Definition", ResetValue = "0", Entries = "" });
                _Definitions.Add(new Definition { Name = prefix + "Pin", Type = "Integer16", ResetValue = dio.ToString(), Entries = "" });
                _Definitions.Add(new Definition { Name = prefix + "Status", Type = "Enumeration", ResetValue = "0", Entries = "0=Inactive,1=Active" });
                _Definitions.Add(new Definition { Name = prefix + "CableColor", Type = "Enumeration", ResetValue = dio.ToString(), Entries = "1=Brown,2=White,3=Blue,4=Black,5=Gray" });
                _Definitions.Add(new Definition { Name = "Sensor.Inspection.Cached.Discrete.Outputs.DIO" + dio, Type = "Boolean", ResetValue = "0", Entries = "" });
            }
        }

        public IEnumerable<Definition> Definitions
        {
            get { return _Definitions; }
        }

        /// <summary>The values of a tool of that type besides its name.</summary>
        public IEnumerable<Definition> ToolDefinitions(string toolType)
        {
            return _ToolDefinitions.Where(d => d.Key == "Base" || d.Key == toolType).Select(d => d.Value);
        }

        /// <summary>
        /// The numeric id of a named dictionary object: the definitions are numbered in order, the
        /// values of tools after them in the order first asked for.
        /// </summary>
        public int NumericID(string name)
        {
            int index = _Definitions.FindIndex(d => d.Name == name);
            if (index >= 0)
                return index + 1;
            lock (_ToolValueNames)
            {
                if (!_ToolValueNames.Contains(name))
                    _ToolValueNames.Add(name);
                return _Definitions.Count + _ToolValueNames.IndexOf(name) + 1;
            }
        }

        /// <summary>The type name of a tool type's enumeration number, or null.</summary>
        public static string ToolTypeName(string numericID)
        {
            string entry = TOOL_TYPES.Split(',').FirstOrDefault(e => e.Split('=')[0] == numericID);
            return entry == null ? null : entry.Split('=')[1];
        }

        /// <summary>The text of the entry that a value of an enumeration holds, or null.</summary>
        public string EntryText(string name, string value)
        {
            Definition definition = _Definitions.FirstOrDefault(d => d.Name == name);
            string entry = definition == null ? null : definition.Entries.Split(',').FirstOrDefault(e => e.Split('=')[0] == value);
            return entry == null ? null : entry.Split('=')[1];
        }

        /// <summary>Puts every value (commands have none) back to its value when reset.</summary>
        public void Reset(SensorState state)
        {
            foreach (Definition definition in _Definitions.Where(d => d.Type != "Command"))
                state.Set(definition.Name, definition.ResetValue);
        }

        public static string Escape(string text)
        {
            StringBuilder escaped = new StringBuilder();
            foreach (char c in text)
            {
                if (c == '%' || c == '\t' || c == '\r' || c == '\n' || c == '=')
                    escaped.Append('%').Append(((int)c).ToString("X2"));
                else
                    escaped.Append(c);
            }
            return escaped.ToString();
        }

        public static string Unescape(string text)
        {
            StringBuilder plain = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '%' && i + 2 < text.Length)
                {
                    plain.Append((char)Convert.ToInt32(text.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                {
                    plain.Append(text[i]);
                }
            }
            return plain.ToString();
        }
    }
}
