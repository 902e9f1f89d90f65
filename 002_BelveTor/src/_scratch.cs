namespace BelveTor.ViewModel { public class MathOperandListNode : ViewModelBase { protected virtual void ListValueViewModel_PropertyChanged(object s, System.ComponentModel.PropertyChangedEventArgs e){} } public interface IMathOperandListRegex{} }
namespace BelveTor.Model.Values { public class GenericReferenceListValue{} public class GenericReferenceValue{} public class GenericReferenceListVciNode{} }
namespace BelveTor.UserControls.ViewModel { public class DIO_InfoVM{} public class BannerCombinedRangeControlViewModel : BelveTor.ViewModel.Parameters.LayoutDataViewModel { public BannerCombinedRangeControlViewModel():base(null,null){} } public class MathOperatorWrapper{} public class LogScale{} }
namespace BelveTor.UserControls.ViewModel { public class CategoryEnumerationEntry{} }
