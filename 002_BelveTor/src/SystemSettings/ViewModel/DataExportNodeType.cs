namespace BelveTor.SystemSettings.ViewModel
{
    /// <summary>What a data export result tree offers: inspection values, sensor-wide values or a tool's results.</summary>
    public enum DataExportNodeType
    {
        Inspection,
        Global,
        Tool,
    }
}
