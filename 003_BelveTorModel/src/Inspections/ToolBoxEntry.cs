namespace BelveTor.Model.Inspections
{
    public enum ToolCategoryType
    {
        SOURCE_TOOL,
        INSPECTION_TOOL,
        SCRIPT_TOOL,
        Vision = INSPECTION_TOOL,
        Analysis = SCRIPT_TOOL,
    }

    /// <summary>
    /// How a tool of this kind is placed when added: CAMERA tools are sources the others attach
    /// to; NOT_ASSOCIATED tools stand alone.
    /// </summary>
    public enum AddToolRuleType
    {
        NOT_ASSOCIATED,
        CAMERA,
        Normal = NOT_ASSOCIATED,
    }

    /// <summary>
    /// A kind of tool that can be added to an inspection, as the tool box offers it.
    /// </summary>
    public class ToolBoxEntry
    {
        public ToolBoxEntry(ToolCategoryType toolCategory, bool isLicensed, AddToolRuleType addRule, string textID,
            int numericID, string name, string description)
        {
            ToolCategory = toolCategory;
            IsLicensed = isLicensed;
            AddRule = addRule;
            TextID = textID;
            NumericID = numericID;
            Name = name;
            Description = description;
        }

        public ToolCategoryType ToolCategory { get; private set; }

        public bool IsLicensed { get; private set; }

        public AddToolRuleType AddRule { get; private set; }

        /// <summary>
        /// The tool type's name in the sensor's enumeration of tool types.
        /// </summary>
        public string TextID { get; private set; }

        public int NumericID { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }
    }
}
