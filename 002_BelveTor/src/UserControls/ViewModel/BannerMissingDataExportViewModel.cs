/*
 * Builds view models for how missing values are formatted in data export: a publish-control
 * enumeration plus a fill-string byte-array editor for numeric values, and a second pair for
 * string values when extended string input is supported. The constructor reads each setting from
 * the sensor configuration by path, wraps it in a view model and weakly subscribes to changes of
 * each publish-control value. On each change, and once at the end of construction, a fill editor
 * is visible only while its publish control's pending value has text ID "Fill". If string input is
 * unsupported or there is no sensor, the constructor returns early and every view model stays
 * null.
 */
using System;
using System.ComponentModel;
using BelveTor.Common.WeakEvents;
using BelveTor.Model;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.UserControls.ViewModel
{
    public class BannerMissingDataExportViewModel : BelveTor.ViewModel.ViewModelBase
    {
        public EnumerationValueViewModel PublishControlVM_Numeric { get; set; }
        /// <summary>
        /// Model value behind PublishControlVM_Numeric, kept so the change handler can read its
        /// pending value.
        /// </summary>
        public BelveTor.Model.Values.EnumerationValue PublishControlValue_Numeric;
        public ByteArrayValueViewModel FillCharControlVM_Numeric { get; set; }

        public EnumerationValueViewModel PublishControlVM_String { get; set; }
        BelveTor.Model.Values.EnumerationValue PublishControlValue_String;
        public ByteArrayValueViewModel FillCharControlVM_String { get; set; }


        public BannerMissingDataExportViewModel(SensorContext sensorContext)
        {
            if (sensorContext == null)
                throw new ArgumentNullException("sensorContext");

            var controller = sensorContext.SensorController;
            if (controller == null)
                throw new ArgumentNullException("sensorController");

            // Returning here leaves all view model properties null, so bindings and consumers must
            // cope with null.
            if (controller.FeatureFlags.SupportsFeatureInputString == false)
                return;

            var configSensor = controller.Sensor;
            if (configSensor == null)
                return;

            // The extended layout splits numeric and string settings; otherwise the single
            // combined setting is exposed through the numeric properties and both string
            // properties stay null.
            if (controller.FeatureFlags.SupportsFeatureInputStringExt)
            {
                PublishControlValue_Numeric = configSensor.GetDataValue("Sensor.Communications.Channels.DataExport.MissingValueFormat_Numeric.PublishControl_Numeric") as BelveTor.Model.Values.EnumerationValue;
                PublishControlVM_Numeric = new EnumerationValueViewModel(PublishControlValue_Numeric, null);
                FillCharControlVM_Numeric = new ByteArrayValueViewModel(configSensor.GetDataValue("Sensor.Communications.Channels.DataExport.MissingValueFormat_Numeric.FillString_Numeric"));
                // The weak subscription lets this view model be collected even while the model
                // value lives on.
                PublishControlValue_Numeric.PropertyChangedWeakSubscribe(this, (t, s, e) => t.PublishControlValue_PropertyChanged(s, e));

                PublishControlValue_String = configSensor.GetDataValue("Sensor.Communications.Channels.DataExport.MissingValueFormat_String.PublishControl_String") as BelveTor.Model.Values.EnumerationValue;
                PublishControlVM_String = new EnumerationValueViewModel(PublishControlValue_String, null);
                FillCharControlVM_String = new ByteArrayValueViewModel(configSensor.GetDataValue("Sensor.Communications.Channels.DataExport.MissingValueFormat_String.FillString_String"));
                PublishControlValue_String.PropertyChangedWeakSubscribe(this, (t, s, e) => t.PublishControlValue_PropertyChanged(s, e));
            }
            else
            {
                PublishControlValue_Numeric = configSensor.GetDataValue("Sensor.Communications.Channels.DataExport.MissingValueFormat.PublishControl") as BelveTor.Model.Values.EnumerationValue;
                PublishControlVM_Numeric = new EnumerationValueViewModel(PublishControlValue_Numeric, null);
                FillCharControlVM_Numeric = new ByteArrayValueViewModel(configSensor.GetDataValue("Sensor.Communications.Channels.DataExport.MissingValueFormat.FillString"));
                PublishControlValue_Numeric.PropertyChangedWeakSubscribe(this, (t, s, e) => t.PublishControlValue_PropertyChanged(s, e));
            }

            // Syncs visibility with the current values, since no change event has fired yet; the
            // handler ignores sender and args.
            PublishControlValue_PropertyChanged(this, new PropertyChangedEventArgs("PendingValue"));
        }

        /// <summary>
        /// Shared by both publish controls, so either change recomputes both visibilities.
        /// </summary>
        private void PublishControlValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            FillCharControlVM_Numeric.IsVisible = PublishControlValue_Numeric.PendingValue.TextID.Equals("Fill");
            // Null in the non-extended layout, where only the numeric pair exists.
            if (FillCharControlVM_String != null)
                FillCharControlVM_String.IsVisible = PublishControlValue_String.PendingValue.TextID.Equals("Fill");
        }
    }
}
