/*
 * Holds one tool type identifier string that is fixed at construction, because its setter is
 * private.
 */
namespace BelveTor.ViewModel
{
    public class AddToolViewModel : ViewModelBase
    {
        public string ToolVmTypeId { get; private set; }

        public AddToolViewModel(string toolVmTypeId)
        {
            ToolVmTypeId = toolVmTypeId;
        }
    }
}
