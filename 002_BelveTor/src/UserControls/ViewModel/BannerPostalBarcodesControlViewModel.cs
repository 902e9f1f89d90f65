/*
 * Exposes four boolean layout settings from a layout aggregate (Postnet, IMB, Checksum and
 * RelaxedQuietZone), plus a localized Selection text naming which postal barcode types are on.
 * Changes to Postnet and IMB re-raise Selection, because those two are what it is built from.
 */
using BelveTor.ViewModel.Parameters;
using BelveTor.Model.Layouts;
using BelveTor.ViewModel;
using log4net;
using BelveTor.Converters;
using BelveTor.Languages;

namespace BelveTor.UserControls.ViewModel
{
    public class BannerPostalBarcodesControlViewModel : LayoutDataViewModel
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public BannerPostalBarcodesControlViewModel(ToolViewModel toolVm, LayoutDataAggregate layoutDataAggregate) : base(toolVm, layoutDataAggregate)
        {
            // Each key is looked up in the aggregate and cast to LayoutData; a missing key or
            // another type fails here, in the constructor.
            Postnet = new BooleanValueViewModel((LayoutData)layoutDataAggregate["Postnet"]);
            IMB = new BooleanValueViewModel((LayoutData)layoutDataAggregate["IMB"]);
            Checksum = new BooleanValueViewModel((LayoutData)layoutDataAggregate["Checksum"]);
            RelaxedQuietZone = new BooleanValueViewModel((LayoutData)layoutDataAggregate["RelaxedQuietZone"]);

            // Any property change on these two parameters, not just their value, re-raises
            // Selection.
            Postnet.Parameter.PropertyChanged += Parameter_PropertyChanged;
            IMB.Parameter.PropertyChanged += Parameter_PropertyChanged;
        }

        public BooleanValueViewModel Postnet { get; set; }
        public BooleanValueViewModel IMB { get; set; }
        public BooleanValueViewModel Checksum { get; set; }
        public BooleanValueViewModel RelaxedQuietZone { get; set; }

        public string Selection
        {
            get
            {
                // Checks in order of priority: both on gives the combined text, then Postnet
                // alone, then IMB alone, otherwise the disable text; for example, Postnet off with
                // IMB on gives the IMB text.
                if (Postnet.ParameterValue == true && IMB.ParameterValue == true)
                    return LanguageConverter.ConvertTextKey(TextKey.PostnetAndIMB_KeywordText);
                else if (Postnet.ParameterValue == true)
                    return LanguageConverter.ConvertTextKey(TextKey.Postnet_KeywordText);
                else if (IMB.ParameterValue == true)
                    return LanguageConverter.ConvertTextKey(TextKey.IMB_KeywordText);
                else
                    return LanguageConverter.ConvertTextKey(TextKey.Disable_KeywordText);
            }
        }

        void Parameter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("Selection");
        }

    }
}
