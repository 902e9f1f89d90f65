/*
 * Keeps a view's summary of the loaded inspection's tool tests as a master list of every test and
 * a filtered list of enabled tests. On each inspection-loaded event, both lists are cleared and
 * rebuilt from the sensor's non-camera tools, four test summaries per Test. Each Test is watched
 * through a weak subscription, and a change to its enabled value rebuilds the enabled list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BelveTor.Common.WeakEvents;
using BelveTor.Events;
using BelveTor.Languages;
using BelveTor.Model.Inspections;
using BelveTor.Model.Values;
using BelveTor.SensorScreen.ViewModel;
using BelveTor.Services;
using BelveTor.ViewModel;

namespace BelveTor.SensorScreen.ViewModel
{
	/// <summary>
	/// View model for the test results summary screen.
	/// </summary>
	public class TestResulsSummaryViewModel : ViewModelBase
	{
		#region Fields

		private readonly SensorContext _sensorContext;

		#endregion

		#region Ctor

		public TestResulsSummaryViewModel(SensorContext sensorContext)
		{
			_sensorContext = sensorContext;

			_sensorContext.EventAggregator.GetEvent<InspectionLoadedEvent>()
				.Subscribe(OnInspectionLoaded);
		}

		private void OnInspectionLoaded(IInspectionNotifier obj)
		{
			var sensor = _sensorContext.InspectionNotifier.Sensor;
			// With no sensor, nothing is cleared, so the previous lists stay as they are.
			if (sensor == null) return;

			// Clearing first keeps a reload from duplicating entries.
			Cleanup();

			foreach (var tool in sensor.Inspection.Tools.Where(t => t.ToolTypeString.ToUpperInvariant() != "CAMERA"))
			{
				// Passing false makes HasTestsEnabled raise once, after the loop, rather than once
				// per tool.
				AppendTool(tool, false);
			}
			
			NotifyPropertyChanged(() => HasTestsEnabled);
		}

		/// <summary>
		/// Parses the tests attached to the tool and appends them to the test result collections.
		/// </summary>
		public void AppendTool(Tool tool, bool notifySubscribers = true)
		{
			Test test = null;
			// Integer division drops a trailing partial group; for example, 10 summaries give 2
			// tests and the last 2 are ignored.
			for (int i = 0; i < tool.TestSummaries.Count / 4; i++)
			{
				var summaries = tool.TestSummaries.Skip(i * 4).Take(4).ToList();
				
				test = new Test(GetTextKey(tool, summaries), summaries[0], summaries[1], summaries[2], summaries[3], tool);

				test.PropertyChangedWeakSubscribe(this, (t, s, e) =>
				{
					if (e.PropertyName == "IsEnabledValue")
					{
						// A test counts as enabled when its pending value is true and its input is
						// not inactive, the same rule used below and in HasTestsEnabled.
						var allTestResults = _masterToolTestResultsCollection.Where(et => et.Test.IsEnabledValue.PendingValue && !et.Test.IsEnabledValue.IsInputInactive);
						// This replaces the collection instance instead of changing it, so
						// bindings see the new list only through the notification that follows.
						_enabledTestResultsCollection = new ObservableCollection<ToolTestResult>(allTestResults);
						NotifyPropertyChanged(() => EnabledTestResultsCollection);
						NotifyPropertyChanged(() => HasTestsEnabled);
					}
				});
				var singleToolTest = new ToolTestResult(tool.ToolNameValue, test);
				_masterToolTestResultsCollection.Add(singleToolTest);
				if (singleToolTest.Test.IsEnabledValue.PendingValue && !singleToolTest.Test.IsEnabledValue.IsInputInactive)
				{
					_enabledTestResultsCollection.Add(singleToolTest);
				}
			}
			if (notifySubscribers)
				NotifyPropertyChanged(() => HasTestsEnabled);
		}

		private static TextKey GetTextKey(Tool tool, List<DataValue> testSummaries)
		{
			TextKey textKey;
			// The text key comes from summary 1 or summary 3, depending on tool type;
			// "Tests.Counts" would become "VCI_TESTS_COUNTS". When TryParse fails, textKey is left
			// at the enum's default value.
			if (tool.ToolType.TextID == "LocateEx" || tool.ToolType.TextID == "Object")
			{
				Enum.TryParse("VCI_" + testSummaries[1].TextID.ToUpperInvariant().Replace('.', '_'), true,
					out textKey);
			}
			else if (tool.ToolType.TextID == "Match" &&
					 !testSummaries[1].TextID.Contains("Tests.Counts")) //Match tools handled differently
			{
				Enum.TryParse("VCI_" + testSummaries[1].TextID.ToUpperInvariant().Replace('.', '_'), true,
					out textKey);
			}
			else if (tool.ToolType.TextID == "Barcode" && testSummaries[3].TextID.Contains("Results.Data"))
			{
				textKey = TextKey.VCI_RESULTS_DATA;
			}
			else
			{
				Enum.TryParse("VCI_" + testSummaries[3].TextID.ToUpperInvariant().Replace('.', '_'), true,
					out textKey);
			}
			return textKey;
		}

		#endregion

		#region Props

		private ObservableCollection<ToolTestResult> _masterToolTestResultsCollection = new ObservableCollection<ToolTestResult>();
		private ObservableCollection<ToolTestResult> _enabledTestResultsCollection = new ObservableCollection<ToolTestResult>();

		public ObservableCollection<ToolTestResult> EnabledTestResultsCollection
		{
			get { return _enabledTestResultsCollection; }
		}

		public bool HasTestsEnabled
		{
			get { return _masterToolTestResultsCollection.Any(t=>t.Test.IsEnabledValue.PendingValue && !t.Test.IsEnabledValue.IsInputInactive); }
		}

		#endregion

		#region Methods

		private void Cleanup()
		{
			if (_enabledTestResultsCollection.Count > 0)
			{
				// Only tests in the enabled list have Cleanup called before both lists are
				// emptied.
				foreach (var a in _enabledTestResultsCollection)
				{
					a.Test.Cleanup();
				}
				_enabledTestResultsCollection.Clear();
			}

			if (_masterToolTestResultsCollection.Count > 0)
				_masterToolTestResultsCollection.Clear();
		}
		#endregion
	}
}
