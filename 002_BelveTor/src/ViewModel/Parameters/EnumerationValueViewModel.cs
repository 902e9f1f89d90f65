/*
 * Shows an enumeration parameter as a list of combo-box items and writes the user's choice back as
 * the value's pending entry. Normally the parameter itself is the EnumerationValue. When delimiter
 * choices are supplied, the parameter is a byte array instead, a separate EnumerationValue built
 * from those choices drives the list, and a positional table converts between entries and byte
 * sequences in both directions. Selection goes through ParameterValue, which can ask a cancel
 * handler and revert on the dispatcher. Changes to the enumeration's pending value or limits
 * refresh the list and the selection binding.
 */
namespace BelveTor.ViewModel.Parameters
{
    using log4net;


    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Collections.ObjectModel;
    using BelveTor.Common;
    using BelveTor.Common.WeakEvents;
    using BelveTor.Converters;
    using BelveTor.Model.Dictionary;
    using BelveTor.Model.Values;
    using BelveTor.Model.Layouts;
    using System.Windows.Threading;

    /// <summary>
	/// Summary description for EnumerationValueViewModel.
	/// </summary>
	public class EnumerationValueViewModel : ToolParameterViewModel
    {
        private EnumerationValue _enumerationValue;
        private ByteArrayValue _byteArrayValue;

        public ObservableCollection<ComboBoxEnumItem> PossibleValues { get; private set; }

        /// <summary>
        /// Rows are matched by position. Bytes-to-entry uses the row index into PossibleValues, and
        /// entry-to-bytes uses the entry's NumericID as the row, so the delimiter entries must be
        /// listed in table order with IDs equal to their row.
        /// </summary>
        private readonly List<byte>[] _ConversionTable = new List<byte>[]
        {
            new List<byte>{ 44 /*Comma*/, 0x00},
            new List<byte>{ 58 /*Colon*/, 0x00},
            new List<byte>{ 59 /*Semicolon*/, 0x00},
            new List<byte>{ 13 /* <CR>  */, 10 /*<LF>*/, 0x00},
            new List<byte>{ 10 /* <LF>  */, 13 /*<CR>*/, 0x00},
            new List<byte>{ 13 /* <CR>  */, 0x00},
            new List<byte>{ 10 /*<LF>*/, 0x00},
            new List<byte>{ 0x00},
            
        };
        /// <summary>
        /// Receives the currently shown item and the requested one; returning true makes the
        /// ParameterValue setter revert to the old entry after applying the new one.
        /// </summary>
        public delegate bool Del(ComboBoxEnumItem oldItem, ComboBoxEnumItem newItem);

        /// <summary>
        /// Passing dataExportDelimeters selects delimiter mode: the parameter must then be a
        /// ByteArrayValue, and a new EnumerationValue built from the choices plus the parameter's
        /// lock, instance and calibration data becomes the list's model. Otherwise the parameter
        /// must be an EnumerationValue; either mismatch throws.
        /// </summary>
        public EnumerationValueViewModel(DataValue parameter, EnumerationObject dataExportDelimeters = null)
            : base(parameter)
        {
            PossibleValues = new ObservableCollection<ComboBoxEnumItem>();

            if (dataExportDelimeters != null)
            {
                _byteArrayValue = parameter as ByteArrayValue;
                if (_byteArrayValue == null)
                {
                    throw new InvalidOperationException("EnumerationValueViewModel expected ByteArrayValue in contructor");
                }
                // This subscription is removed in Dispose.
                _byteArrayValue.PropertyChanged += _byteArrayValue_PropertyChanged;
                _enumerationValue = new EnumerationValue(parameter.IsLocked, dataExportDelimeters, parameter.InstanceIndex,
                    parameter.InstanceLifeTimeID, parameter.CalibrationSettings);
            }
            else
            {
                _enumerationValue = parameter as EnumerationValue;
                if (_enumerationValue == null)
                {
                    throw new InvalidOperationException("EnumerationValueViewModel expected EnumerationValue in contructor");
                }
            }


            // Routes the enumeration value's changes to enumerationValue_PropertyChanged through
            // the weak-event helper, unlike the direct byte-array subscription that Dispose
            // removes.
            _enumerationValue.PropertyChangedWeakSubscribe(this, (t, s, e) => t.enumerationValue_PropertyChanged(s, e));

            PossibleValues = new ObservableCollection<ComboBoxEnumItem>();
            UpdatePossibleValues();
        }

        /// <summary>
        /// Finds the table row equal to the byte array's actual value and selects the item at the
        /// same position; e.g. a match on row 2 sets PendingValue to PossibleValues[2].Entry. If no
        /// row matches, the loop ends with index at the row count and the method throws.
        /// </summary>
        void _byteArrayValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var index = 0;
            for (; index < _ConversionTable.Count(); index++)
            {
                if (ByteArrayValue.ValueEquals(_ConversionTable[index], _byteArrayValue.ActualValue))
                {
                    _enumerationValue.PendingValue = PossibleValues[index].Entry;
                    break;
                }
            }

            if (index >= _ConversionTable.Count())
            {
                throw new Exception("Byte to Enum ConversionTable wrong index");
            }
        }

        /// <summary>
        /// Rebuilds from scratch. With limits, only rules whose mask is CONDITIONAL_ON or RESULT_ON
        /// are listed, in rule order, each paired with the entry whose NumericID equals its
        /// enumValue. Without limits, every possible entry is listed with a rule of its own ID and
        /// value zero.
        /// </summary>
        public void UpdatePossibleValues()
        {
            PossibleValues.Clear();

            if (_enumerationValue.HasLimits)
                foreach (var rule in _enumerationValue.Limits.Choices.Where(r => r.Mask == EnumerationEntry.ENUM_BITS.CONDITIONAL_ON || r.Mask == EnumerationEntry.ENUM_BITS.RESULT_ON))
                {
                    var entry = _enumerationValue.PossibleEntries.FirstOrDefault(e => e.NumericID == rule.enumValue);
                    PossibleValues.Add(new ComboBoxEnumItem(entry, rule));
                }
            else
                foreach (var entry in _enumerationValue.PossibleEntries)
                {
                    PossibleValues.Add(new ComboBoxEnumItem(entry, new EnumerationValue.EnumerationRule((ushort)entry.NumericID, (ushort)0)));
                }
        }

        /// <summary>
        /// A Limits change rebuilds the list first so the selection getter searches the new items;
        /// property names other than PendingValue and Limits are ignored.
        /// </summary>
        void enumerationValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PendingValue")
            {
                NotifyPropertyChanged(() => ParameterValue);
            }
            else if (e.PropertyName == "Limits")//update PossibleValues when the Display decides to limit allowable values
            {
                UpdatePossibleValues();
                NotifyPropertyChanged(() => ParameterValue);
            }
        }

        /// <summary>
        /// Main ctString for Laser Port LayoutData parameters
        /// </summary>
        /// <param name="layoutData"></param>
        public EnumerationValueViewModel(LayoutData layoutData) : this(layoutData.DataValue)
        {
            LanguageOverride = layoutData.LayoutItem;
        }

        Del _ShouldOperationBeCancelHandler;

        /// <summary>
        /// can set this property to subscribe to the comboBox Selection Changed
        /// </summary>
        public void setComboBoxSelectionCancelHandler(Del handler)
        {
            _ShouldOperationBeCancelHandler = handler;
        }

        /// <summary>
        /// when will it be null?.  When PendingValue is not set and if Limits.Choices.Length == 0
        /// </summary>
        public ComboBoxEnumItem ParameterValue
        {
            get
            {
                // Null whenever the pending entry is not among the listed items, for example after
                // a Limits change drops it.
                return PossibleValues.FirstOrDefault(e => e.Entry.Equals(_enumerationValue.PendingValue));
            }

            set
            {
                if (Parameter.IsLocked)
                    return;

                if (value == null)
                    return;

                if (value.Entry.Equals(_enumerationValue.PendingValue))
                    return;

                EnumerationEntry oldItem = _enumerationValue.PendingValue;
                bool fShouldOperationBeCanceled = false;
                
                if (_ShouldOperationBeCancelHandler != null)
                {
                     // Called before PendingValue changes, so ParameterValue here still yields the
                     // old item.
                     fShouldOperationBeCanceled = this._ShouldOperationBeCancelHandler(ParameterValue,value);
                }
                
                _enumerationValue.PendingValue = value.Entry;

                // The new entry was applied even when cancelling. The revert is queued at
                // ContextIdle on the current thread's dispatcher, so it runs after the current
                // selection handling, restores oldItem and re-raises ParameterValue to move the
                // combo back.
                if (fShouldOperationBeCanceled)
                {
                    //rollbackvalue after called delegate
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                    {
                        _enumerationValue.PendingValue = oldItem;
                        NotifyPropertyChanged(() => ParameterValue);
                    }), DispatcherPriority.ContextIdle);
                }
                else
                {
                    _enumerationValue.PendingValue = value.Entry;
                    // In delimiter mode the byte array receives the matching sequence before the
                    // value is pushed.
                    if (_byteArrayValue != null)
                    {
                        ConvertEnumToByteArray();
                    }
                    PushValueToServer();
                    NotifyPropertyChanged("ParameterValue");
                }

            }

        }

        /// <summary>
        /// Uses the entry's NumericID directly as the table row; e.g. NumericID 3 selects row 3. An
        /// ID at or past the row count throws instead of indexing.
        /// </summary>
        private void ConvertEnumToByteArray()
        {
            if (_enumerationValue.PendingValue.NumericID >= _ConversionTable.Count())
            {
                throw new Exception("Byte to Enum ConversionTable wrong index");
            }
            _byteArrayValue.PendingValue = _ConversionTable[_enumerationValue.PendingValue.NumericID];
        }

        public override string Summary
        {
            get
            {
                // Falls back to the pending entry's TextID when that entry is not among the listed
                // items.
                if (ParameterValue != null)
                    return ParameterValue.ToString();
                else
                    return _enumerationValue.PendingValue.TextID;
            }
        }

		


		#region Implementation of IDisposable

		/// <summary>
		/// Disposes _enumerationValue, which in normal mode is the parameter passed in and in
		/// delimiter mode the value built by the constructor.
		/// </summary>
		public override void Dispose()
		{
            if (PossibleValues != null)
                            {
                PossibleValues.Clear();
            }
            if (_byteArrayValue != null)
            {
                _byteArrayValue.PropertyChanged -= _byteArrayValue_PropertyChanged;
            }
            _enumerationValue.Dispose();
            base.Dispose();
        }

		#endregion
	}

    public partial class ComboBoxEnumItem
    {
        /// <summary>
        /// The shown text is the entry's translated resource, not its ID. With a non-empty
        /// ValFormat, the rule value is formatted into brackets after the entry text.
        /// </summary>
        public override string ToString()
        {
            // e.g. ValFormat "{0}%" with Value 5 shows the entry text followed by (5%); an empty
            // ValFormat shows the entry text alone.
            if (Rule == null)
                return Entry.ConvertResource();
            else if (!Rule.ValFormat.Equals(""))
                return string.Format("{0} ({1})", Entry.ConvertResource(), string.Format(Rule.ValFormat, Rule.Value));
            else
                return Entry.ConvertResource();
        }
    }
}
