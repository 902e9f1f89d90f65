namespace BelveTor.View
{
    /// <summary>
    /// The main window's pages the window itself tells apart, by their index in its tab control.
    /// </summary>
    public enum MainTabPage
    {
        HomeTab = 0,
    }
}
