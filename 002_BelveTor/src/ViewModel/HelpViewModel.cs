/*
 * Defines an empty view model with a parameterless constructor and no state.
 */
namespace BelveTor.ViewModel
{
    public class HelpViewModel
    {
        public HelpViewModel()
        { }

    }
}
