using System.Collections.Generic;
using System.Linq;
using BelveTor.Model.Diagnostics;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// An operation of the sensor (reboot, product change, add tool, ...) with its arguments.
    /// The arguments are data values named "&lt;command&gt;.Arguments.&lt;name&gt;"; executing
    /// the command sends their pending values.
    /// </summary>
    public class CommandValue : DataValue
    {
        private readonly List<DataValue> _Arguments = new List<DataValue>();

        public CommandValue(string textID) : base(textID)
        {
        }

        /// <summary>
        /// How the sensor's frames are held while the last execution runs.
        /// </summary>
        public FrameLockType FrameLock { get; private set; }

        public void AddArgument(DataValue argument)
        {
            _Arguments.Add(argument);
        }

        /// <summary>
        /// The argument with the given full name, or null.
        /// </summary>
        public DataValue GetParam(string textID)
        {
            return _Arguments.FirstOrDefault(a => a.TextID == textID);
        }

        public void ExecuteCommandOnServer(FrameLockType frameLock = FrameLockType.PreFrameLock)
        {
            FrameLock = frameLock;
            SendRequest(DataValueRequestType.Execute);
        }

        /// <summary>
        /// The arguments as "name=value" pairs separated by tabs.
        /// </summary>
        public override string PendingValueText
        {
            get { return string.Join("\t", _Arguments.Select(a => a.TextID + "=" + ValueText.Escape(a.PendingValueText))); }
        }

        public override void SetValueFromServer(string text)
        {
            MarkServerProvided();
        }
    }
}
