namespace BelveTor.Model.Diagnostics
{
    /// <summary>
    /// Whether the captured frames are held from before a command is sent until it completes.
    /// </summary>
    public enum FrameLockType
    {
        NoFrameLock,
        PreFrameLock,
    }
}
