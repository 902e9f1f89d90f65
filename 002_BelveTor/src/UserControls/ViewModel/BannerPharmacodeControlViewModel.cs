/*
 * Wraps the aggregate's "ScanDirection" and "RelaxedQuietZone" entries as an enumeration view
 * model and a boolean view model, built once in the constructor and exposed read-only.
 */
using BelveTor.Model.Layouts;
using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.UserControls.ViewModel {
	public class BannerPharmacodeControlViewModel : LayoutDataViewModel {
		private EnumerationValueViewModel scanDirection;
		private BooleanValueViewModel relaxedQuietZone;

		public EnumerationValueViewModel ScanDirection => scanDirection;

		public BooleanValueViewModel RelaxedQuietZone => relaxedQuietZone;

		public BannerPharmacodeControlViewModel(ToolViewModel toolVm, LayoutDataAggregate layoutDataAggregate) : base(toolVm, layoutDataAggregate) {
			// Each entry is cast to LayoutData, so an entry of another type throws
			// InvalidCastException during construction.
			this.scanDirection = new EnumerationValueViewModel((LayoutData)layoutDataAggregate["ScanDirection"]);
			this.relaxedQuietZone = new BooleanValueViewModel((LayoutData)layoutDataAggregate["RelaxedQuietZone"]);
		}
	}
}
