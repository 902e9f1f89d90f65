/*
 * Backs a reference anchor tool. It binds EnableTranslation and offers a command that asks the
 * sensor session service to set the reference anchor for this tool instance. It also drives the
 * tool's reminder icon and text from the TeachUpdateRequest input: the first two bytes of that
 * value give the request type, and the next two are stored in latched. The constructor builds a
 * NumericID-to-TextKey map from the sensor dictionary, applies the current input value, subscribes
 * to its changes, and listens for tool-selection changes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BelveTor.ViewModel.Parameters;
using BelveTor.Model.Layouts;
using BelveTor.ViewModel;
using BelveTor.Services;
using BelveTor.Converters;
using BelveTor.Languages;
using BelveTor.Model.Values;
using BelveTor.Model.Inspections;
using BelveTor.Model;
using BelveTor.Model.Dictionary;
using BelveTor.Events;


namespace BelveTor.UserControls.ViewModel
{
	public class BannerReferenceAnchorViewModel : LayoutDataViewModel
	{
		int latched;
		uint toolindex;

		Integer32Value teachrequestvalue;


		/// <summary>
		/// Filled by GetEnumerationMeaning; the reminder switch reads keys 2 to 5 directly, so
		/// those IDs must be present in the dictionary.
		/// </summary>
		Dictionary<int,TextKey> TeachUpdatedRequestType = new Dictionary<int,TextKey>();

		public BannerReferenceAnchorViewModel(ToolViewModel toolVM, LayoutDataAggregate layoutDataAggregate)
			: base(toolVM, layoutDataAggregate)
		{
			EnableTranslationVm = new BooleanValueViewModel((LayoutData)layoutDataAggregate["EnableTranslation"]);
			SetReferenceAnchorCommand = new DelegateCommand(() => OnSetReferenceAnchorCommand(toolVM.Tool.InstanceIndex));
			GetEnumerationMeaning(toolVM);

			// The constructor throws if the input is missing or is not an Integer32Value.
			teachrequestvalue = toolVM.Tool.GetDataValue("Sensor.Inspection.Tools.Base.Inputs.TeachUpdateRequest") as Integer32Value;
			if (teachrequestvalue == null)
			{
				throw new Exception("Match missed Sensor.Inspection.Tools.Base.Inputs.TeachUpdateRequest");
			}
			// Applies the current value directly, so the reminder is correct before any change
			// event arrives.
			teachrequestvalue_PropertyChanged(teachrequestvalue, new System.ComponentModel.PropertyChangedEventArgs("ActualValue"));
			teachrequestvalue.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(teachrequestvalue_PropertyChanged);
			toolindex = toolVM.Tool.InstanceIndex;
			toolVM.SensorContext.EventAggregator.GetEvent<SelectedToolChangedEvent>().Subscribe(OnToolChanged);		
		}

		private void GetEnumerationMeaning(ToolViewModel toolVM)
		{
			// When no sensor is available the map stays empty.
			Sensor s = toolVM.SensorContext.InspectionNotifier.Sensor;
			if (s != null)
			{
				EnumerationSet set = s.Dictionary.GetEnumerationSet("TeachUpdateRequestType");

				TextKey defaultvalue = TextKey.Disable_KeywordText;
				TextKey outvalue;
				foreach (EnumerationEntry enumerator in set)
				{
					// Names that are not TextKey members fall back to the disable text; a repeated
					// NumericID makes Add throw.
					if (!Enum.TryParse(enumerator.TextKeyName, out outvalue))
					{
						outvalue = defaultvalue;
					}

					TeachUpdatedRequestType.Add(enumerator.NumericID, outvalue);
				}
			}

		}

		private void OnToolChanged(Tool obj)
		{
			// When this same tool is selected again, the reminder is cleared only for request
			// types below 3.
			Int16 type = BitConverter.ToInt16(BitConverter.GetBytes(teachrequestvalue.ActualValue), 0);
			if (obj != null && ToolVM != null)
			{
				if (obj.InstanceIndex == toolindex && ToolVM.ReminderIconActive == true && type < 3)
				{
					ToolVM.ReminderIconActive = false;
				}
			}
		}

		private void teachrequestvalue_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ActualValue")
			{
				Byte[] buffer = BitConverter.GetBytes(teachrequestvalue.ActualValue);
				Int16 type = BitConverter.ToInt16(buffer, 0);
				Int16 isupdateinprogress = BitConverter.ToInt16(buffer, 2);
				

				// Cleared first; each case that needs the icon sets it again.
				ToolVM.ReminderIconActive = false;
				switch (type)
				{
					case (Int16)TeachUpdateRequestType.NoRequestPending:
						ToolVM.ReminderIconActive = false;
						break;
					case (Int16)TeachUpdateRequestType.FullTeach:
						ToolVM.ReminderIconActive = true;
						ToolVM.ReminderText = TeachUpdatedRequestType[2];
						break;
					case (Int16)TeachUpdateRequestType.BriteTeach:
						ToolVM.ReminderIconActive = true;
						ToolVM.ReminderText = TeachUpdatedRequestType[3];
						break;
					case (Int16)TeachUpdateRequestType.ScaleTeach:
					case (Int16)TeachUpdateRequestType.ScaleAndBriteTeach:
						ToolVM.ReminderIconActive = true;
						ToolVM.ReminderText = TeachUpdatedRequestType[4];
						break;
					case (Int16)TeachUpdateRequestType.TranslationTeach:
						ToolVM.ReminderIconActive = true;
						ToolVM.ReminderText = TeachUpdatedRequestType[5];
						break;
					default:
						ToolVM.ReminderIconActive = false;
						break;
				}
				latched = isupdateinprogress;
			}		
		}

		private void OnSetReferenceAnchorCommand(uint toolIndex)
		{
			ApplicationService.Instance.VESensorSessionService.SetReferenceAnchor(toolIndex);
		}

		public BooleanValueViewModel EnableTranslationVm { get; private set; }
		
		public DelegateCommand SetReferenceAnchorCommand { get; private set; }


	}
}
