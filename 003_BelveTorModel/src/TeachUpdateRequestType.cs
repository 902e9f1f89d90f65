namespace BelveTor.Model
{
    /// <summary>
    /// The teach a tool asks for after its reference changed (the low half of
    /// "Sensor.Inspection.Tools.Base.Inputs.TeachUpdateRequest"); the numbers are those of the
    /// sensor's "TeachUpdateRequestType" enumeration set, which names each one's reminder text.
    /// </summary>
    public enum TeachUpdateRequestType : short
    {
        NoRequestPending = 0,
        FullTeach = 2,
        BriteTeach = 3,
        ScaleTeach = 4,
        TranslationTeach = 5,
        ScaleAndBriteTeach = 6,
    }
}
