namespace BelveTor.ViewModel { public class MathOperandListNode : ViewModelBase { protected virtual void ListValueViewModel_PropertyChanged(object s, System.ComponentModel.PropertyChangedEventArgs e){} } public interface IMathOperandListRegex{} }
namespace BelveTor.UserControls.ViewModel { public class CategoryEnumerationEntry{} public class MathOperatorWrapper{} }
