/*
 * Edits a parameter whose value is a list of float points, but works only with the first point.
 * The X and Y properties and the two spin commands each build a new one-point list and assign it
 * through ParameterValue, which stores it as PendingValue and pushes it to the server. Model
 * changes are relayed by raising ParameterValue and the tool name. The revert methods copy a
 * coordinate back from ActualValue. Every read indexes element 0, so the pending list must hold at
 * least one point.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

using Microsoft.Windows.Controls;

using BelveTor.Common.WeakEvents;
using BelveTor.Converters;
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Layouts;
using BelveTor.Model.Values;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.ViewModel.Parameters
{
    public class FloatPointListValueViewModel : ToolParameterViewModel
    {
        #region Fields

        private readonly FloatPointListValue _floatPointListValue;

        /// <summary>
        /// Scratch list and point used by edits. Each edit replaces both with fresh instances
        /// before filling them.
        /// </summary>
        private List<FloatPointListValue.FloatPoint> _floatPointList = new List<FloatPointListValue.FloatPoint>();

        private FloatPointListValue.FloatPoint _floatPoint = new FloatPointListValue.FloatPoint();
        #endregion

        #region Commands

        /// <summary>
        /// A new command is built on each get. The lower spin steps the X of the first point.
        /// </summary>
        public DelegateCommand<SpinEventArgs> SpinMinCommand
        {
            get
            {
                return new DelegateCommand<SpinEventArgs>(param =>
                {
                    SetParameterValues(param, "lower");
                });
            }
        }
        /// <summary>
        /// The upper spin steps the Y of the first point.
        /// </summary>
        public DelegateCommand<SpinEventArgs> SpinMaxCommand
        {
            get
            {
                return new DelegateCommand<SpinEventArgs>(param =>
                {
                    SetParameterValues(param, "upper");
                });
            }
        }
        #endregion

        #region Auto Properties
        public string PointListXYToolName
        {
            get
            {
                // This is the default label text. It is replaced by the units text when the
                // measure tool RWC constant feature is supported.
                string pointListToolName = LanguageConverter.ConvertTextKey(TextKey.activeToolText);

                if (_floatPointListValue != null && _floatPointListValue.DataValueFeatureFlags.SupportsFeatureMeasureToolRWCConstant)
                {
                    pointListToolName = LanguageConverter.ConvertTextKey(_floatPointListValue.UnitsTextKey);
                }

                // With P as the points text and N as the chosen label, the result is "P  ( N )",
                // with two spaces before the parenthesis.
                return string.Format("{0}{1}", LanguageConverter.ConvertTextKey(TextKey.tool_statistics_points), string.Format("  ( {0} )", pointListToolName));
            }
        }
        #endregion

        #region Function

        /// <summary>
        /// Steps one coordinate by 1.0 in the spin direction: "lower" selects X, and any other
        /// control name selects Y. For example, with a first point of (5, 2), Increase on "lower"
        /// assigns a list holding (6, 2) if WithinLimits(6, 2) passes; otherwise nothing is
        /// assigned. The new list holds only that point, so points after the first are not carried
        /// over.
        /// </summary>
        private void SetParameterValues(SpinEventArgs e, string control)
        {
            // Fresh instances keep the assigned list distinct from PendingValue, so the setter's
            // reference check does not skip it.
            _floatPointList = new List<FloatPointListValue.FloatPoint>();
            _floatPoint = new FloatPointListValue.FloatPoint();
            _floatPointList.Clear();

            switch (e.Direction)
            {
                case SpinDirection.Increase:
                    if (control == "lower")
                    {
                        if (_floatPointListValue.WithinLimits(ParameterValue[0].X + 1.0f, ParameterValue[0].Y))
                        {
                            _floatPoint.X = ParameterValue[0].X + 1;
                            _floatPoint.Y = ParameterValue[0].Y;
                            _floatPointList.Add(_floatPoint);
                            this.ParameterValue = _floatPointList;
                        }
                    }
                    else
                    {
                        if (_floatPointListValue.WithinLimits(ParameterValue[0].X, ParameterValue[0].Y + 1.0f))
                        {
                            _floatPoint.X = ParameterValue[0].X;
                            _floatPoint.Y = ParameterValue[0].Y + 1;
                            _floatPointList.Add(_floatPoint);
                            this.ParameterValue = _floatPointList;
                        }
                    }
                    break;

                case SpinDirection.Decrease:
                    if (control == "lower")
                    {
                        if (_floatPointListValue.WithinLimits(ParameterValue[0].X - 1.0f, ParameterValue[0].Y))
                        {
                            _floatPoint.X = ParameterValue[0].X - 1;
                            _floatPoint.Y = ParameterValue[0].Y;
                            _floatPointList.Add(_floatPoint);
                            this.ParameterValue = _floatPointList;
                        }
                    }
                    else
                    {
                        if (_floatPointListValue.WithinLimits(ParameterValue[0].X, ParameterValue[0].Y - 1.0f))
                        {
                            _floatPoint.X = ParameterValue[0].X;
                            _floatPoint.Y = ParameterValue[0].Y - 1;
                            _floatPointList.Add(_floatPoint);
                            this.ParameterValue = _floatPointList;
                        }
                    }
                    break;
            }
        }
        #endregion

        #region Constructors

        public FloatPointListValueViewModel(DataValue parameter)
            : base(parameter)
        {
            _floatPointListValue = parameter as FloatPointListValue;
            // Calibration settings are taken over only when the parameter has them; otherwise
            // transformSettings is not touched here.
            if (parameter.CalibrationSettings != null)
            {
                this.transformSettings = parameter.CalibrationSettings;
            }
            if (_floatPointListValue == null)
            {
                throw new System.InvalidOperationException("FloatPointListValueViewModel expected FloatPointListValue in constructor");
            }

            Parameter.PropertyChangedWeakSubscribe(this, (t, s, e) => t.Parameter_PropertyChanged(s, e));
        }

        public FloatPointListValueViewModel(LayoutData layoutData)
            : this(layoutData.DataValue)
        {
            LanguageOverride = layoutData.LayoutItem;
        }

        private void Parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any model change may alter the first point or the feature flags, so both the value
            // and the label are raised.
            NotifyPropertyChanged(() => ParameterValue);
            NotifyPropertyChanged(() => PointListXYToolName);
        }

        #endregion

        #region Auto Properties

        public List<FloatPointListValue.FloatPoint> ParameterValue
        {
            get { return _floatPointListValue.PendingValue; }
            set
            {
                // Only a different list instance is stored.
                if(ReferenceEquals(value, _floatPointListValue.PendingValue)) return;

                _floatPointListValue.PendingValue = value;

                // X and Y read element 0 of the list, so they are raised whenever the list is
                // replaced.
                NotifyPropertyChanged(() => ParameterValueX);
                NotifyPropertyChanged(() => ParameterValueY);

                PushValueToServer("ParameterValue");
            }
        }

        public float ParameterValueX
        {
            get
            {
                return ParameterValue[0].X;
            }

            // The value is stored through the _floatPoint and _floatPointList fields, which are
            // rebuilt on each edit so the new list is a different instance from PendingValue.
            set
            {
                // If WithinXLimits rejects the value, no new list is built and the unchanged
                // pending value is pushed. An accepted value is pushed by the ParameterValue
                // setter and again after this block.
                if (ParameterValue[0].X != value)
                {
                    if (_floatPointListValue.WithinXLimits(value))
                    {
                        _floatPointList = new List<FloatPointListValue.FloatPoint>();
                        _floatPoint = new FloatPointListValue.FloatPoint();
                        _floatPoint.X = value;
                        // Y is taken from the current first point, so only X changes.
                        _floatPoint.Y = ParameterValueY;

                        _floatPointList.Add(_floatPoint);
                        this.ParameterValue = _floatPointList;
                    }
                    PushValueToServer("ParameterValue");
                }
            }
        }

        public float ParameterValueY
        {
            get
            {
                return ParameterValue[0].Y;
            }

            set
            {
                // Follows the same flow as the X setter, with WithinYLimits and with X kept from
                // the current first point.
                if (ParameterValue[0].Y != value)
                {
                    if (_floatPointListValue.WithinYLimits(value))
                    {
                        _floatPointList = new List<FloatPointListValue.FloatPoint>();
                        _floatPoint = new FloatPointListValue.FloatPoint();
                        _floatPoint.X = ParameterValueX;
                        _floatPoint.Y = value;

                        _floatPointList.Add(_floatPoint);
                        this.ParameterValue = _floatPointList;
                    }
                    PushValueToServer("ParameterValue");
                }
            }
        }

        public FloatPointListValue DataValue
        {
            get { return _floatPointListValue; }
        }

        #endregion

        public void RevertParameterValueX()
        {
            // The reset goes through the setter, so the limits check and the push apply. Raising
            // afterwards refreshes the bound control even when the setter did nothing because the
            // value was already equal.
            ParameterValueX = _floatPointListValue.ActualValue[0].X;
            NotifyPropertyChanged(() => ParameterValueX);
        }

        public void RevertParameterValueY()
        {
            // Works the same as the X revert, using the first point's Y.
            ParameterValueY = _floatPointListValue.ActualValue[0].Y;
            NotifyPropertyChanged(() => ParameterValueY);
        }
    }
}
