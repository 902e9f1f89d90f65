using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Values;
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    /// <summary>
    /// The results of a tool of a type the program doesn't know: its execution times only.
    /// </summary>
    public class UnspecifiedDetails : ToolDetails
    {
    }
}
