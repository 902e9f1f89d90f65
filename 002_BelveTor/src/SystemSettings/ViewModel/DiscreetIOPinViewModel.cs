/*
 * View model for one discrete I/O pin, exposing its meaning, active level, latch type, output
 * delay and pulse duration for binding. Edits go through a DIO_DefinitionValueViewModel wrapping
 * dio_info.Definition: each setter reads ParameterValue, changes one field and assigns it back.
 * When that wrapper reports "ParameterValue", the change fans out into notifications for every
 * selection, visibility flag and number. Option lists are the sensor dictionary's enumeration sets
 * filtered by the definition's Limits, and selections run through DelegateCommands whose
 * CanExecute rejects entries marked omitted, disabled or read-only. Two numeric editor view models
 * are built lazily and kept in step with this object in both directions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using BelveTor.Common.WeakEvents;
using BelveTor.ControlLibrary.UserControls.ViewModel;
using BelveTor.Model;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Values;
using static BelveTor.Model.Values.EnumerationValue;
using BelveTor.Services;
using BelveTor.Converters;
using BelveTor.Languages;
using BelveTor.UserControls.ViewModel;
using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.SystemSettings.ViewModel
{
	public class DiscreetIOPinViewModel : ViewModelBase
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly ISensorController _sensorController;
		private readonly DIO_Info _dio_info;
		/// <summary>
		/// These three sets are assigned only when the controller had a sensor at construction;
		/// otherwise they stay null.
		/// </summary>
		private readonly EnumerationSet _enum_DIO_Meaning;
		private readonly EnumerationSet _enum_DIO_ActiveLevel;
		private readonly EnumerationSet _enum_DIO_Latched_Type;

		private BannerNumericControlViewModel _OutputDelayVM;
		private BannerNumericControlViewModel _PulseDurationVM;

		private int _pinNumber;

		/// <summary>
		/// Output delay in milliseconds; the stored value is unsigned and is cast to int for
		/// binding.
		/// </summary>
		public int OutputDelay
		{
			get
			{
				return (int)_definitionViewModel.ParameterValue.OutputDelay;
			}
			private set
			{
				// An equal value returns early, so an echo from OutputDelayVM that carries the
				// same number writes nothing to the definition.
				if (value == this.OutputDelay)
					return;

				// Read, change one field, assign back: the ParameterValue setter is the path whose
				// change notification drives definitionViewModel_PropertyChanged.
				var value_ = _definitionViewModel.ParameterValue;
				value_.OutputDelay = (uint)value;
				_definitionViewModel.ParameterValue = value_;
			}
		}

		/// <summary>
		/// Shown only for output meanings, except those whose TextID starts, ignoring case, with
		/// output_ready, output_online or output_system_error; for example "Output_Online_2" is
		/// hidden by the prefix test.
		/// </summary>
		public bool OutputDelayVisible
		{
			get
			{
				EnumerationEntry meaning = this.MeaningSelected;
				if (meaning == null)
					return false;

				if (!IsOutput(meaning))
					return false;

				if (meaning.TextID.StartsWith("output_ready", StringComparison.InvariantCultureIgnoreCase))
					return false;

				if (meaning.TextID.StartsWith("output_online", StringComparison.InvariantCultureIgnoreCase))
					return false;

				if (meaning.TextID.StartsWith("output_system_error", StringComparison.InvariantCultureIgnoreCase))
					return false;

				return true;
			}
		}

		public int PinNumber
		{
			get
			{ return _pinNumber; }
			private set
			{ this.Set(() => this.PinNumber, ref _pinNumber, value); }
		}

		public EnumerationEntry CableColor
		{
			get
			{ return _dio_info.CableColor.ActualValue; }
		}

		public int IONumber
		{
			get
			{ return _dio_info.IONumber; }
		}

		public DIO_DefinitionValue.Rules Limits
		{
			// Reads the rules from the wrapped parameter; every option list and every CanExecute
			// check below is filtered by these.
			get
			{ return (_definitionViewModel.Parameter as DIO_DefinitionValue).Limits; }
		}

		public ISensorController SensorController
		{
			get
			{ return _sensorController; }
		}

		public DIO_Info DIO_Info
		{
			get
			{ return _dio_info; }
		}

		/// <summary>
		/// Created on first access: range from the definition's Min/MaxOutputDelay, units from the
		/// "Units" entry whose TextID is exactly "Milliseconds", or left unset when there is no
		/// sensor or no such entry.
		/// </summary>
		public BannerNumericControlViewModel OutputDelayVM
		{
			get
			{
				if (_OutputDelayVM == null)
				{
					_OutputDelayVM = new BannerNumericControlViewModel();

					_OutputDelayVM.Parameter.AllowedRange.Upper = (int)this.DIO_Info.Definition.Limits.MaxOutputDelay;
					_OutputDelayVM.Parameter.AllowedRange.Lower = (int)this.DIO_Info.Definition.Limits.MinOutputDelay;
					_OutputDelayVM.Parameter.IsLocked = false;

					Sensor sensor = SensorController.Sensor;
					if (sensor != null)
					{
						_OutputDelayVM.Units = sensor.Dictionary.GetEnumerationSet("Units").FirstOrDefault(r => r.TextID == "Milliseconds");
					}
					
					// The starting value is seeded before the handlers below are attached, so
					// seeding does not write back into the definition.
					_OutputDelayVM.ParameterValue = this.OutputDelay;
					_OutputDelayVM.IsSlidersVisible = false;

					// Two-way link: editor changes flow into OutputDelay, and OutputDelay
					// notifications, raised after any ParameterValue change, flow back into the
					// editor.
					_OutputDelayVM.PropertyChanged += (s, e) =>
					{
						if (e.PropertyName == "ParameterValue")
							this.OutputDelay = _OutputDelayVM.ParameterValue;
					};

					this.PropertyChanged += (s, e) =>
					{
						if (e.PropertyName == "OutputDelay")
							_OutputDelayVM.ParameterValue = this.OutputDelay;
					};

				}
				return _OutputDelayVM;
			}
		}

		public int PulseDuration
		{
			get
			{
				return (int)_definitionViewModel.ParameterValue.PulseDuration;
			}
			private set
			{
				if (value == this.PulseDuration)
					return;

				var value_ = _definitionViewModel.ParameterValue;
				value_.PulseDuration = (uint)value;
				_definitionViewModel.ParameterValue = value_;
			}
		}

		/// <summary>
		/// Unlike OutputDelayVisible, the ready and online checks use whole-string equality,
		/// output_system_error is not excluded, and the latch type must be "pulsed"; for example
		/// "output_general" with latch "Pulsed" is visible, with any other latch it is hidden.
		/// </summary>
		public bool PulseDurationVisible
		{
			get
			{
				EnumerationEntry meaning = this.MeaningSelected;
				if (meaning == null)
					return false;

				if (!IsOutput(meaning))
					return false;

				if (meaning.TextID.Equals("output_ready", StringComparison.InvariantCultureIgnoreCase))
					return false;

				if (meaning.TextID.Equals("output_online", StringComparison.InvariantCultureIgnoreCase))
					return false;

				var latchType = this.LatchTypeSelected;
				if (latchType == null)
					return false;
				if (!latchType.TextID.Equals("pulsed", StringComparison.InvariantCultureIgnoreCase))
					return false;

				return true;
			}
		}

		/// <summary>
		/// Built the same way as OutputDelayVM but bounded by Min/MaxOutputPulseDuration and linked
		/// to PulseDuration.
		/// </summary>
		public BannerNumericControlViewModel PulseDurationVM
		{
			get
			{
				if (_PulseDurationVM == null)
				{
					_PulseDurationVM = new BannerNumericControlViewModel();

					_PulseDurationVM.Parameter.AllowedRange.Upper = (int)this.DIO_Info.Definition.Limits.MaxOutputPulseDuration;
					_PulseDurationVM.Parameter.AllowedRange.Lower = (int)this.DIO_Info.Definition.Limits.MinOutputPulseDuration;
					_PulseDurationVM.Parameter.IsLocked = false;

					Sensor sensor = SensorController.Sensor;
					if (sensor != null)
					{
						_PulseDurationVM.Units = sensor.Dictionary.GetEnumerationSet("Units").FirstOrDefault(r => r.TextID == "Milliseconds");
					}

					_PulseDurationVM.ParameterValue = this.PulseDuration;
					_PulseDurationVM.IsSlidersVisible = false;

					_PulseDurationVM.PropertyChanged += (s, e) =>
					{
						if (e.PropertyName == "ParameterValue")
							this.PulseDuration = _PulseDurationVM.ParameterValue;
					};

					this.PropertyChanged += (s, e) =>
					{
						if (e.PropertyName == "PulseDuration")
							_PulseDurationVM.ParameterValue = this.PulseDuration;
					};

				}
				return _PulseDurationVM;
			}
		}

		/// <summary>
		/// Passes straight through to the wrapper; change notification for it arrives from the
		/// definition via DIO_DefinitionValue_PropertyChanged.
		/// </summary>
		public bool HoldChanges
		{
			get
			{ return _definitionViewModel.HoldChanges; }
			set
			{ _definitionViewModel.HoldChanges = value; }
		}

		/// <summary>
		/// Entries whose rule mask is VARIABLE_OMITTED are left out; disabled or read-only entries
		/// are still listed but refused by MeaningSelectCommand. The filter runs again on every
		/// enumeration.
		/// </summary>
		public IEnumerable<EnumerationEntry> Meanings
		{
			get
			{
				var omitted = Limits.Meaning.Where(er => er.Mask == EnumerationEntry.ENUM_BITS.VARIABLE_OMITTED).Select(er => er.enumValue).ToList();

				foreach (var item in _enum_DIO_Meaning.Where(en => !omitted.Contains(en.NumericID)))
				{
					yield return item;
				}
			}
		}

		/// <summary>
		/// Returns null when the stored meaning is omitted or absent from the dictionary set, which
		/// makes every visibility flag below false.
		/// </summary>
		public EnumerationEntry MeaningSelected
		{
			get
			{
				var entry = this.Meanings.FirstOrDefault(f => (f.NumericID == this._definitionViewModel.ParameterValue.Meaning));
				var s = (entry == null) ? "(null)" : entry.NumericID.ToString();
				Log.DebugFormat("{0}.MeaningSelected.Get.{1}", this._definitionViewModel.Parameter.TextID, s);
				return entry;
			}
			set
			{
				Log.DebugFormat("{0}.MeaningSelected.Set.{1}", this._definitionViewModel.Parameter.TextID, value.NumericID);
				// When leaving a meaning whose TextID is exactly "Output_General", the logic tools
				// using the related discrete output are looked up; a non-empty result shows an
				// informational alert with a single OK button.
				if (this.MeaningSelected != null && this.MeaningSelected.TextID == "Output_General")
				{
					var dataValue = LogicOutputIOViewModel.RelatedDiscreteOutput(this.DIO_Info, this._sensorController.Sensor);
					var tool_using_io = this._sensorController.Sensor.Inspection.LogicToolsUsingIO(dataValue.DictionaryObject.NumericID);
					if (tool_using_io != "")
					{
						var bodyText = String.Format(LanguageConverter.ConvertTextKey(TextKey.IODeviceInUseByLogicConfirmation), tool_using_io);

						var alertViewModel2 = new AlertWindowViewModel(false);

						alertViewModel2.Buttons.Clear();
						alertViewModel2.Buttons.Add(TextKey.OK, true);

						alertViewModel2.Body.Add(bodyText);

						AlertWindowViewModel.Show(alertViewModel2);
					}


				}

				// The alert does not stop the change: the command still runs, and an entry the
				// limits mark omitted, disabled or read-only is ignored without a message.
				if (MeaningSelectCommand.CanExecute(value))
				{
					MeaningSelectCommand.Execute(value);
				}
			}
		}

		/// <summary>
		/// True only when the current entry's TextID is "ActiveLow"; setting maps true/false to the
		/// "ActiveLow"/"ActiveHigh" entries and does nothing if that entry has been filtered out.
		/// </summary>
		public bool ActiveLevelIsInverted
		{
			get
			{
				return (this.ActiveLevelTypeSelected.TextID == "ActiveLow");
			}
			set
			{
				var entry = (value) ? ActiveLevelTypes.FirstOrDefault(en => en.TextID == "ActiveLow") : ActiveLevelTypes.FirstOrDefault(en => en.TextID == "ActiveHigh");

				if (entry != null)
				{
					ActiveLevelTypeSelected = entry;
				}
			}
		}

		public IEnumerable<EnumerationEntry> ActiveLevelTypes
		{
			get
			{
				var omitted = Limits.ActiveLevelType.Where(er => er.Mask == EnumerationEntry.ENUM_BITS.VARIABLE_OMITTED).Select(er => er.enumValue).ToList();

				foreach (var item in _enum_DIO_ActiveLevel.Where(en => !omitted.Contains(en.NumericID)))
				{
					yield return item;
				}
			}
		}

		/// <summary>
		/// The getter reads dio_info.Definition.PendingValue directly, while the setter writes
		/// through the wrapper's ParameterValue.
		/// </summary>
		public EnumerationEntry ActiveLevelTypeSelected
		{
			get
			{
				return this.ActiveLevelTypes.FirstOrDefault(f => (f.NumericID == this.DIO_Info.Definition.PendingValue.ActiveLevelType));
			}
			set
			{
				Log.DebugFormat("{0}.ActiveLevelTypeSelected.Set.{1}", this._definitionViewModel.Parameter.TextID, value.NumericID);
				if (ActiveLevelTypeSelectCommand.CanExecute(value))
				{
					ActiveLevelTypeSelectCommand.Execute(value);
				}
			}
		}

		/// <summary>
		/// Active level is hidden only when no meaning is selected or its TextID starts with
		/// "disabled", so it shows for inputs and outputs alike.
		/// </summary>
		public bool ActiveLevelVisible
		{
			get
			{
				EnumerationEntry meaning = this.MeaningSelected;
				if (meaning == null)
					return false;

				if (meaning.TextID.StartsWith("disabled", StringComparison.InvariantCultureIgnoreCase))
					return false;

				return true;
			}
		}

		public IEnumerable<EnumerationEntry> LatchTypes
		{
			get
			{
				var omitted = Limits.LatchedType.Where(er => er.Mask == EnumerationEntry.ENUM_BITS.VARIABLE_OMITTED).Select(er => er.enumValue).ToList();

				foreach (var item in _enum_DIO_Latched_Type.Where(en => !omitted.Contains(en.NumericID)))
				{
					yield return item;
				}
			}
		}

		/// <summary>
		/// Like ActiveLevelTypeSelected, this reads PendingValue on the definition and writes
		/// through LatchTypeSelectCommand.
		/// </summary>
		public EnumerationEntry LatchTypeSelected
		{
			get
			{ return this.LatchTypes.FirstOrDefault(f => (f.NumericID == this.DIO_Info.Definition.PendingValue.LatchedType)); }
			set
			{
				Log.DebugFormat("{0}.LatchTypeSelected.Set.{1}", this._definitionViewModel.Parameter.TextID, value.NumericID);
				if (LatchTypeSelectCommand.CanExecute(value))
				{
					LatchTypeSelectCommand.Execute(value);
				}
			}
		}

		/// <summary>
		/// Case-insensitive prefix test, so "Output_General" and "output_ready" both count as
		/// outputs.
		/// </summary>
		private static bool IsOutput(EnumerationEntry meaning)
		{
			if (meaning == null)
				return false;

			return meaning.TextID.StartsWith("output", StringComparison.InvariantCultureIgnoreCase);
		}

		public bool LatchTypeVisible
		{
			get
			{
				EnumerationEntry meaning = this.MeaningSelected;
				if (meaning == null)
					return false;

				return IsOutput(meaning);
			}
		}

		DelegateCommand _ActiveLevelTypeSelectCommand;
		/// <summary>
		/// Each command is created once; an argument that is not an EnumerationEntry makes
		/// CanExecute false and Execute do nothing.
		/// </summary>
		public DelegateCommand ActiveLevelTypeSelectCommand
		{
			get
			{
				if (_ActiveLevelTypeSelectCommand == null)
				{
					_ActiveLevelTypeSelectCommand = new DelegateCommand(
						(a) => { if (a is EnumerationEntry) ActiveLevelTypeSelect((EnumerationEntry)a); },
						(a) => { return (a is EnumerationEntry) ? ActiveLevelTypeSelectEnabled((EnumerationEntry)a) : false; }
					);
				}
				return _ActiveLevelTypeSelectCommand;
			}
		}
	
		DelegateCommand _MeaningSelectCommand;
		public DelegateCommand MeaningSelectCommand
		{
			get
			{
				if (_MeaningSelectCommand == null)
				{
					_MeaningSelectCommand = new DelegateCommand(
						(a) => { if (a is EnumerationEntry) MeaningSelect((EnumerationEntry)a); },
						(a) => { return (a is EnumerationEntry) ? MeaningSelectEnabled((EnumerationEntry)a) : false; }
					);
				}
				return _MeaningSelectCommand;
			}
		}

		DelegateCommand _LatchTypeSelectCommand;
		public DelegateCommand LatchTypeSelectCommand
		{
			get
			{
				if (_LatchTypeSelectCommand == null)
				{
					_LatchTypeSelectCommand = new DelegateCommand(
						(a) => { if (a is EnumerationEntry) LatchTypeSelect((EnumerationEntry)a); },
						(a) => { return (a is EnumerationEntry) ? LatchTypeSelectEnabled((EnumerationEntry)a) : false; }
					);
				}
				return _LatchTypeSelectCommand;
			}
		}

		/// <summary>
		/// Single write path for pin settings; every select method and the numeric setters modify
		/// ParameterValue here.
		/// </summary>
		private DIO_DefinitionValueViewModel _definitionViewModel;

		/// <summary>
		/// The sensor controller is checked for null; dio_info is dereferenced at once for the pin
		/// number.
		/// </summary>
		public DiscreetIOPinViewModel(ISensorController sensorController, DIO_Info dio_info)
		{
			if (sensorController == null)
				throw new ArgumentNullException("sensorController");

			_sensorController = sensorController;
			_dio_info = dio_info;
			this.PinNumber = dio_info.Pin.ActualValue;

			var sensor = SensorController.Sensor;
			if (sensor != null)
			{
				_enum_DIO_Meaning = sensor.Dictionary.GetEnumerationSet("DIO_Meaning");
				_enum_DIO_ActiveLevel = sensor.Dictionary.GetEnumerationSet("ActiveLevelType");
				_enum_DIO_Latched_Type = sensor.Dictionary.GetEnumerationSet("DIO_Latched_Type");
			}

			_definitionViewModel = new DIO_DefinitionValueViewModel(dio_info.Definition);

			// The handler receives the subscriber as t instead of capturing this, and forwards to
			// definitionViewModel_PropertyChanged.
			_definitionViewModel.PropertyChangedWeakSubscribe(this, (t, s, e) =>
			{
				t.definitionViewModel_PropertyChanged(s, e);
			});

			this.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == "MeaningSelected")
				{
					Log.DebugFormat("{0}.PropertyChanged.{1}", this._definitionViewModel.Parameter.TextID, e.PropertyName);
				}
			};


			// Subscribes to the raw definition for its Limits and HoldChanges changes, handled by
			// DIO_DefinitionValue_PropertyChanged.
			dio_info.Definition.PropertyChangedWeakSubscribe(this, (t, s, e) =>
			{
				t.DIO_DefinitionValue_PropertyChanged(s, e);
			});

		}

		/// <summary>
		/// Only Limits and HoldChanges are forwarded; value changes come through the wrapper
		/// instead.
		/// </summary>
		void DIO_DefinitionValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Limits")
			{
				this.NotifyPropertyChanged(() => this.Limits);
			}
			if (e.PropertyName == "HoldChanges")
			{
				this.NotifyPropertyChanged(() => this.HoldChanges);
			}
		}

		/// <summary>
		/// One ParameterValue change may alter any field, so every dependent selection, visibility
		/// flag and number is re-raised; the OutputDelay and PulseDuration notifications are what
		/// update the two editor view models.
		/// </summary>
		void definitionViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ParameterValue")
			{
				this.NotifyPropertyChanged(() => this.MeaningSelected);
				this.NotifyPropertyChanged(() => this.ActiveLevelTypeSelected);
				this.NotifyPropertyChanged(() => this.ActiveLevelIsInverted);

				this.NotifyPropertyChanged(() => this.LatchTypeSelected);

				this.NotifyPropertyChanged(() => this.ActiveLevelVisible);
				this.NotifyPropertyChanged(() => this.LatchTypeVisible);
				this.NotifyPropertyChanged(() => this.OutputDelayVisible);
				this.NotifyPropertyChanged(() => this.PulseDurationVisible);
				this.NotifyPropertyChanged(() => this.PulseDuration);
				this.NotifyPropertyChanged(() => this.OutputDelay);
			}
		}

		/// <summary>
		/// Runs the pull through ViewModelBase.Invoke and skips it while a status request is still
		/// pending, so requests do not overlap.
		/// </summary>
		private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			ViewModelBase.Invoke(() =>
			{
				if (!this.DIO_Info.Status.IsRequestPending)
				{
					this.DIO_Info.Status.PullValueFromServer();
				}
			}, null);
		}

		private void MeaningSelect(EnumerationEntry entry)
		{
			Log.InfoFormat("{0}.MeaningSelect({2},{1})", this._definitionViewModel.Parameter.TextID, entry, entry.NumericID);
			var value = _definitionViewModel.ParameterValue;
			// NumericID is cast to ushort without a range check; in the default unchecked context
			// 65537 would be stored as 1.
			value.Meaning = (ushort)entry.NumericID;
			_definitionViewModel.ParameterValue = value;
		}

		/// <summary>
		/// An entry is refused when any Limits rule with its enumValue has a Mask equal to exactly
		/// one of the three values; rules with other masks do not block it.
		/// </summary>
		private bool MeaningSelectEnabled(EnumerationEntry entry)
		{
			// omitted, disabled, or readonly, means not enabled
			bool enabled = !Limits.Meaning.Where(er => er.Mask == EnumerationEntry.ENUM_BITS.VARIABLE_OMITTED ||
													  er.Mask == EnumerationEntry.ENUM_BITS.VARIABLE_DISABLED ||
													  er.Mask == EnumerationEntry.ENUM_BITS.VARIABLE_READONLY)
													 .Any(er => er.enumValue == entry.NumericID);

			Log.DebugFormat("MeaningSelectEnabled({0}) == {1}", entry, enabled);
			return enabled;
		}

		private void ActiveLevelTypeSelect(EnumerationEntry entry)
		{
			var value = _definitionViewModel.ParameterValue;
			// Same read-modify-assign pattern as MeaningSelect, for the active level field.
			value.ActiveLevelType = (ushort)entry.NumericID;
			_definitionViewModel.ParameterValue = value;
		}

		/// <summary>
		/// Same rule as MeaningSelectEnabled, checked against the ActiveLevelType rules.
		/// </summary>
		private bool ActiveLevelTypeSelectEnabled(EnumerationEntry entry)
		{
			// omitted, disabled, or readonly, means not enabled
			bool enabled = !Limits.ActiveLevelType.Where(er => er.Mask == EnumerationEntry.ENUM_BITS.VARIABLE_OMITTED ||
															  er.Mask == EnumerationEntry.ENUM_BITS.VARIABLE_DISABLED ||
															  er.Mask == EnumerationEntry.ENUM_BITS.VARIABLE_READONLY)
													 .Any(er => er.enumValue == entry.NumericID);

			Log.DebugFormat("ActiveLevelTypeSelectEnabled({0}) == {1}", entry, enabled);
			return enabled;
		}

		private void LatchTypeSelect(EnumerationEntry entry)
		{
			var value = _definitionViewModel.ParameterValue;
			// Same pattern for the latch type; a change here also flips PulseDurationVisible
			// through the ParameterValue fan-out.
			value.LatchedType = (ushort)entry.NumericID;
			_definitionViewModel.ParameterValue = value;
		}

		/// <summary>
		/// Same rule as MeaningSelectEnabled, checked against the LatchedType rules.
		/// </summary>
		private bool LatchTypeSelectEnabled(EnumerationEntry entry)
		{
			// omitted, disabled, or readonly, means not enabled
			bool enabled = !Limits.LatchedType.Where(er => er.Mask == EnumerationEntry.ENUM_BITS.VARIABLE_OMITTED ||
														  er.Mask == EnumerationEntry.ENUM_BITS.VARIABLE_DISABLED ||
														  er.Mask == EnumerationEntry.ENUM_BITS.VARIABLE_READONLY)
													 .Any(er => er.enumValue == entry.NumericID);

			Log.DebugFormat("LatchTypeSelectEnabled({0}) == {1}", entry, enabled);
			return enabled;
		}

	}
}
