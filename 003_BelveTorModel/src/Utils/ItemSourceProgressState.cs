namespace Utils
{
    /// <summary>
    /// Where a source delivering a known number of items stands.
    /// </summary>
    public enum ItemSourceProgressState
    {
        Idle,
        Started,
        Paused,
        Completed,
        Error
    }
}
