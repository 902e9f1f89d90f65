/*
 * Lets the user pick which discrete I/O a logic tool drives. Items always starts with a blank
 * "none" entry, followed either by one entry per DIO info from the session service or, when the
 * output list is locked, a single filler entry filled from the stored meaning and I/O number.
 * Setting SelectedValue rewrites the output list's pending value to zero or one node that
 * references the cached discrete output, then pushes it to the server. PendingValue changes coming
 * back recompute the selection. Warning state (Valid, MessageKey and the tool's reminder) is
 * recomputed after selection, Enabled or Duplicated changes.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using BelveTor.Converters;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Layouts;
using BelveTor.Model.Values;
using BelveTor.Services;
using BelveTor.ViewModel;
using System.Collections.ObjectModel;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.UserControls.ViewModel
{
    public class LogicOutputIOViewModel : LayoutDataViewModel, ILanguageResource
    {
        #region Public Properties

        public GenericReferenceListValue OutputIOList { get; private set; }

        public LayoutDataAggregateValue OutputIOListLayout { get; private set; }

        public EnumerationValueViewModel OutputConditionVM { get; private set; }

        public EnumerationValue OutputIOMeaning { get; private set; }

        public Boolean IsOutputConditionVisible { get; private set; }

        public ToolViewModel ToolVM { get; private set; }

        public Boolean IsLocked { get; private set; }
        #endregion Public Properties

        #region Constructor

        public LogicOutputIOViewModel(ToolViewModel toolVm, LayoutDataAggregate layoutDataAggregate)
            : base(toolVm, layoutDataAggregate)
        {           
            ToolVM = toolVm;            
            OutputIOListLayout = layoutDataAggregate["OutputIOList"];
            OutputIOList = (GenericReferenceListValue) OutputIOListLayout.DataValue;
            OutputConditionVM = new EnumerationValueViewModel(layoutDataAggregate["OutputCondition"]);
            OutputIOMeaning = (EnumerationValue)layoutDataAggregate["OutputIOMeaning"].DataValue;
            _DIO_InfoList = ApplicationService.Instance.VESensorSessionService.DIO_InfoList;

            DIO_Meanings = ToolVM.SensorContext.InspectionNotifier.Sensor.Dictionary.GetEnumerationSet("DIO_Meaning");
            
            // Subscribed before UpdateInputs runs, so later PendingValue, ActualValue and
            // Duplicated changes are all seen.
            OutputIOList.PropertyChanged += _OutputIOList_PropertyChanged;
            IsLocked = OutputIOList.IsLocked;
            // The meaning only drives the selection when locked, because the filler entry is
            // filled from it in UpdateSelection.
            if(IsLocked)
            {
                OutputIOMeaning.PropertyChanged += OutputIOMeaning_PropertyChanged;
            }
            UpdateInputs();
        }
        #endregion Constructor

        #region Private fields

        private readonly ObservableCollection<DIO_InfoVM> _Items = new ObservableCollection<DIO_InfoVM>();
        private IEnumerable<DIO_Info> _DIO_InfoList;        
        private EnumerationSet DIO_Meanings { get; set; }
        private Boolean _Valid;
        private TextKey _MessageKey;
        /// <summary>
        /// UpdateSelection writes this field directly so that recomputing the selection does not
        /// run the SelectedValue setter, which would push to the server again.
        /// </summary>
        public DIO_InfoVM _SelectedValue;

        #endregion

        #region Private Methods

        private void UpdateInputs()
        {
            Items.Clear();

            //First instance will always be default with none selected.
            DIO_InfoVM item = new DIO_InfoVM(DIO_Meanings);
            Items.Add(item);

            if (IsLocked)
            {
                //output was Locked adding a filler to have enough space to add a whole info after.
                item = new DIO_InfoVM(DIO_Meanings);
                Items.Add(item);
            }

            else
            {
                foreach (DIO_Info info in _DIO_InfoList)
                {
                    item = new DIO_InfoVM(info, DIO_Meanings);
                    // Only real DIO entries are subscribed, so an Enabled change on one
                    // re-evaluates the warnings.
                    item.PropertyChanged += Item_PropertyChanged;
                    Items.Add(item);
                }
            }
            UpdateSelection();
        }

        /// <summary>
        /// An empty actual list selects the blank entry. A locked list fills entry 1 from the
        /// stored meaning and first node. Otherwise entries after the blank one are scanned against
        /// the first node's operand ID; the last match wins, and with no match the previous
        /// selection is kept.
        /// </summary>
        private void UpdateSelection()
        {
            //Already seted first na null instance
            if (OutputIOList.ActualValue.Count == 0)
            {
                _SelectedValue = Items[0];
            }

            else if (IsLocked)
            {               
                Items[1].Meaning = (ushort) OutputIOMeaning.ActualValue.NumericID;
                // Turns the first node's numeric ID back into an I/O number via RelatedIONumber.
                Items[1].IO = RelatedIONumber(OutputIOList.ActualValue[0].OperandNumericId);
                _SelectedValue = Items[1];
            }

            else 
            {
                foreach (DIO_InfoVM item in Items)
                {
                    //Needs to skip empty info.
                    if (item != Items[0])
                    {
                        // RelatedDiscreteOutput throws when the derived text ID is missing, so
                        // each listed DIO info must have a cached output.
                        if (OutputIOList.ActualValue[0].OperandNumericId == RelatedDiscreteOutput(item.DIO_info, ToolVM.SensorContext.InspectionNotifier.Sensor).NumericID)
                        {
                            _SelectedValue = item;
                        }
                    }
                }
            }
            NotifyPropertyChanged("SelectedValue");
            UpdateWarningMessage();

        }

        /// <summary>
        /// A disabled I/O takes priority over a duplicated output. The valid branch clears only the
        /// reminder icon, leaving MessageKey and ReminderText as they were.
        /// </summary>
        private void UpdateWarningMessage()
        {
            if (_SelectedValue == null) { return; }
            //Warning Banner Condition.
            if (!_SelectedValue.Enabled)
            {
                Valid = false;
                MessageKey = TextKey.VCI_LOGIC_SELECTION_DISABLED_IO;
                ToolVM.ReminderText = TextKey.VCI_LOGIC_SELECTION_DISABLED_IO;
                ToolVM.ReminderIconActive = true;
            }
            else if (OutputIOList.Duplicated)
            {
                Valid = false;
                MessageKey = TextKey.VCI_LOGIC_TOOL_OUTPUT_INVALID;
                ToolVM.ReminderText = TextKey.VCI_LOGIC_TOOL_OUTPUT_INVALID;
                ToolVM.ReminderIconActive = true;
            }
            else
            {
                Valid = true;
                ToolVM.ReminderIconActive = false;
            }

            //Output Condition visibility
            OutputConditionVM.IsVisible = OutputIOList.PendingValue.Count == 0 ? false : true;
        }
        #endregion Private Methods
        #region Public Properties
        public ObservableCollection<DIO_InfoVM> Items {
            get { return _Items; }
        }

        /// <summary>
        /// Valid mirrors the chosen entry's Enabled flag before the pending list is cleared, so
        /// choosing the blank entry pushes an empty list. Otherwise a single node with tool ID 0 is
        /// pushed, referencing the cached output's numeric ID and object type.
        /// </summary>
        public DIO_InfoVM SelectedValue
        {
            get { return _SelectedValue; }
            set
            {
                _SelectedValue = value;
                Valid = _SelectedValue.Enabled;
                OutputIOList.PendingValue.Clear();
                // Reference comparison: only the exact blank instance created first by
                // UpdateInputs counts as "none".
                if (value != Items[0])
                {
                    DataValue discretOutput = RelatedDiscreteOutput(value.DIO_info, ToolVM.SensorContext.InspectionNotifier.Sensor);
                    ObjectType objectType = discretOutput.ObjectType;
                    Int32 numericID = discretOutput.NumericID;
                    GenericReferenceListVciNode node = new GenericReferenceListVciNode(11, 0, numericID, (Int32)objectType, 0, 0, 0);
                    OutputIOList.PendingValue.Add(node);
                }

                OutputIOList.PushValueToServer();
                UpdateWarningMessage();
            }
        }

        public Boolean Valid
        {
            get { return _Valid; }
            private set
            {
                _Valid = value;
                NotifyPropertyChanged("Valid");
            }
        }

        public TextKey MessageKey
        {
            get { return _MessageKey; }
            private set
            {
                _MessageKey = value;
                NotifyPropertyChanged("MessageKey");
            }
        }
        #endregion Public Properties
        #region  Event Handlers
        private void Item_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Enabled")
            {
                UpdateWarningMessage();
            }
        }
        /// <summary>
        /// ActualValue changes refresh logic-tool warnings across the inspection. PendingValue
        /// changes recompute the selection from ActualValue, and Duplicated changes only
        /// re-evaluate the banner.
        /// </summary>
        private void _OutputIOList_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualValue")
            {
                //DO not delete, it makes warning disapear 2021_08_12
                ToolVM.SensorContext.SensorController.Sensor.Inspection.UpdateLogicToolWarnings();                
            }
            if (e.PropertyName == "PendingValue")
            {
                UpdateSelection();
            }
            else if (e.PropertyName == "Duplicated")
            {
                UpdateWarningMessage();
            }
        }

        //Triggers if output is locked.
        private void OutputIOMeaning_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "ActualValue")
            {
                UpdateSelection();
            }
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Maps a DIO definition text ID to its cached output text ID by removing
        /// "Sensor.IO.Discretes.", ".Definition" and every underscore, then adding the cached
        /// prefix, e.g. "Sensor.IO.Discretes.DIO_3.Definition" becomes
        /// "Sensor.Inspection.Cached.Discrete.Outputs.DIO3". Throws when the sensor has no such
        /// value.
        /// </summary>
        public static DataValue RelatedDiscreteOutput(DIO_Info dio_info, Sensor sensor)
        {
            string textKey = dio_info.Definition.TextID;
            textKey = textKey.Replace("Sensor.IO.Discretes.", "");
            textKey = textKey.Replace(".Definition", "");
            textKey = textKey.Replace("_", "");
            textKey = "Sensor.Inspection.Cached.Discrete.Outputs." + textKey;
            DataValue ioResult = sensor.GetDataValue(textKey);
            if (ioResult == null)
            {
                throw new Exception("TextID " + textKey + " does not exist");
            }
            return ioResult;
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Reverse lookup: finds the value by numeric ID and strips the cached DIO prefix, e.g.
        /// "Sensor.Inspection.Cached.Discrete.Outputs.DIO3" gives "3". Throws for an unknown ID.
        /// </summary>
        private string RelatedIONumber(int numericID)
        {
           DataValue ioResult = ToolVM.SensorContext.InspectionNotifier.Sensor.GetDataValue(numericID);
            if (ioResult == null)
            {
                throw new Exception("NumericID " + numericID + " does not exist");
            }
            return ioResult.DictionaryObject.TextID.Replace("Sensor.Inspection.Cached.Discrete.Outputs.DIO", "");
        }
        #endregion Private Methods
        #region ILanguageResource

        /// <summary>
        /// Both language-resource values come from the base LayoutData layout item, not from the
        /// OutputIOList item.
        /// </summary>
        public string TextKeyName
        {
            get { return LayoutData.LayoutItem.TextKeyName; }
        }

        public string TextFallbackValue
        {
            get { return LayoutData.LayoutItem.TextFallbackValue; }
        }

        #endregion ILanguageResource
    }
}
