/*
 * Offers a choice among the allowed ROI shapes other than Line and Arc, and keeps the chosen type
 * in step with a ROIShape model. Choosing a type converts the current model through
 * ROIConverter.ConvertTo, and replacing the model re-raises SelectedItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.UserControls.ViewModel
{
    public class BannerShapeSelectionViewModel : ViewModelBase
    {

        [Obsolete("Do not use - only needed for Visual Studio design data")]
        public BannerShapeSelectionViewModel()
        { }
        public BannerShapeSelectionViewModel(IEnumerable<ROIShapeType> allowedShapes, bool isLocked)
        {
            // Where is deferred, so the filter runs again each time Items is enumerated.
            Items = allowedShapes.Where(s => s != ROIShapeType.Line && s != ROIShapeType.Arc);
            IsEnabled = !isLocked;
        }
        
        ROIShape _Model;

        public ROIShapeType? SelectedItem
        {
            get
            {
                if (Model == null)
                    return null;

                return Model.ShapeType;
            }
            set
            {
                // Reselecting the current type keeps the existing model, and null clears it.
                if (SelectedItem != value)
                {
                    if (value != null)
                        Model = ROIConverter.ConvertTo(Model, value.Value);
                    else
                        Model = null;
                }
            }
        }

        public IEnumerable<ROIShapeType> Items { get; private set; }

        public bool IsEnabled { get; private set; }

        public ROIShape Model
        {
            get { return _Model; }
            set
            {
                // Set returns true only when the reference changes, so SelectedItem is announced
                // only then.
                if (Set(ref _Model, value, "Model"))
                {
                    NotifyPropertyChanged(() => SelectedItem);
                }
            }
        }
    }
}
