using System;
using BelveTor.Model.Values;

namespace BelveTor.Services
{
    /// <summary>
    /// The sensor refused a command; the message is the sensor's error text.
    /// </summary>
    public class CommandValueException : Exception
    {
        public CommandValueException(CommandValue commandValue) : base(commandValue.LastError)
        {
            CommandValue = commandValue;
        }

        public CommandValue CommandValue { get; private set; }
    }
}
