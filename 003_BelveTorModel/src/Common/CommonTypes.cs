namespace BelveTor.Model.Common
{
    /// <summary>
    /// Holder of types shared by the model's users (imported with "using static").
    /// </summary>
    public static class CommonTypes
    {
    }
}
