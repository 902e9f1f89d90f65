namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// Whether a region stays shown while its tool isn't selected.
    /// </summary>
    public enum ROIAvailabilityType
    {
        Visible,
        Hidden,
    }
}
