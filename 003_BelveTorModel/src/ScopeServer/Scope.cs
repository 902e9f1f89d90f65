namespace BelveTor.Model.ScopeServer
{
    /// <summary>
    /// The application's scope channel sets, one per traced part.
    /// </summary>
    public static partial class Scope
    {
        public static readonly CommandPortChannels CommandChannel = new CommandPortChannels("Command Channel");
    }
}
