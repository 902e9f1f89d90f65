namespace BelveTor.ViewModel
{
    /// <summary>
    /// Base of the view models made and disposed again while the program runs (a screen's area,
    /// the home screen), as opposed to those that live as long as the program.
    /// </summary>
    public abstract class TransientLifetimeViewModel : ViewModelBase
    {
    }
}
