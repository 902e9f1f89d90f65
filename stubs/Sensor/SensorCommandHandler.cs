// Stand-in for the sensor device: how it answers the requests on its command port. A request is
// "OPERATION ARGUMENT"; the reply is "OK", "OK" with the value (plain for GET, length-encoded for
// READ), or "ERROR <code>" with or without a text.
using System;
using System.Text;

namespace SensorStandIn
{
    public class SensorCommandHandler
    {
        public const string UNKNOWN_OPERATION = "100";
        public const string UNKNOWN_VALUE = "101";
        public const string MISSING_VALUE = "102";

        private readonly SensorState _State;

        public SensorCommandHandler(SensorState state)
        {
            _State = state;
        }

        /// <summary>The reply to one request (given without its CR LF).</summary>
        public virtual byte[] Handle(string request)
        {
            int space = request.IndexOf(' ');
            string operation = (space < 0) ? request : request.Substring(0, space);
            string argument = (space < 0) ? "" : request.Substring(space + 1);
            string value;

            switch (operation.ToUpperInvariant())
            {
                case "GET":
                    if (!_State.TryGet(argument, out value))
                        return Reply("ERROR " + UNKNOWN_VALUE + " Unknown value " + argument);
                    return Reply("OK\r\n" + value);
                case "READ":
                    if (!_State.TryGet(argument, out value))
                        return Reply("ERROR " + UNKNOWN_VALUE + " Unknown value " + argument);
                    return Reply("OK\r\n{" + Encoding.UTF8.GetByteCount(value).ToString("D7") + ":" + value + "}");
                case "SET":
                    int split = argument.IndexOf(' ');
                    if (split <= 0)
                        return Reply("ERROR " + MISSING_VALUE + " No value for " + argument);
                    _State.Set(argument.Substring(0, split), argument.Substring(split + 1));
                    return Reply("OK");
                default:
                    return Reply("ERROR " + UNKNOWN_OPERATION);
            }
        }

        private static byte[] Reply(string text)
        {
            return Encoding.UTF8.GetBytes(text + "\r\n");
        }
    }
}
