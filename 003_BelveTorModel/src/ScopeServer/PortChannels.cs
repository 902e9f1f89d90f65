/*
 * Defines the scope channel sets of the sensor ports: a base with connect, connected and
 * disconnect signals, and command, publish and acknowledging publish sets that add their own
 * transmit, receive and event signals. Each constructor adds its channels after those of its base,
 * and the scope server prints them in that order. Each Set... method calls Record with no
 * argument, so its count is kept under the method's own name in that set instance. Methods of one
 * name in two classes, such as SetBeginReceiveInvalidState, never share a count.
 */
namespace BelveTor.Model.ScopeServer
{
    /// <summary>
    /// The scope channels every sensor port has: connecting, connected and disconnecting.
    /// </summary>
    public abstract class PortChannels : ScopeChannels
    {
        /// <summary>
        /// The base constructor runs first and registers the set in the shared list, so these three
        /// channels always head a port set's output.
        /// </summary>
        protected PortChannels(string name) : base(name)
        {
            Connect = AddChannel("Connect");
            Connected = AddChannel("Connected");
            Disconnect = AddChannel("Disconnect");
        }

        public ScopeChannel Connect { get; private set; }

        public ScopeChannel Connected { get; private set; }

        public ScopeChannel Disconnect { get; private set; }
    }

    /// <summary>
    /// The scope channels of a command port; the Set... calls record why a request was refused.
    /// </summary>
    public class CommandPortChannels : PortChannels
    {
        /// <summary>
        /// These come after the three base channels, so a command set prints ten channels in all.
        /// </summary>
        public CommandPortChannels(string name) : base(name)
        {
            TXBegin = AddChannel("TXBegin");
            TXCallback = AddChannel("TXCallback");
            RXBegin = AddChannel("RXBegin");
            RXCallback = AddChannel("RXCallback");
            RXParsing = AddChannel("RXParsing");
            RXTimeout = AddChannel("RXTimeout");
            EventProtocol = AddChannel("EventProtocol");
        }

        public ScopeChannel TXBegin { get; private set; }
        public ScopeChannel TXCallback { get; private set; }
        public ScopeChannel RXBegin { get; private set; }
        public ScopeChannel RXCallback { get; private set; }
        public ScopeChannel RXParsing { get; private set; }
        public ScopeChannel RXTimeout { get; private set; }
        public ScopeChannel EventProtocol { get; private set; }

        /// <summary>
        /// Each call adds one to its own count: two calls to SetTransmitBufferNull show in the
        /// scope output as the line "SetTransmitBufferNull x2". A reason that was never recorded
        /// prints no line.
        /// </summary>
        public void SetTransmitBufferNull() { Record(); }
        public void SetTransmitBufferInvalidLength() { Record(); }
        public void SetBeginTransmitNullSocket() { Record(); }
        public void SetBeginTransmitSocketDisconnected() { Record(); }
        public void SetBeginReceiveInvalidState() { Record(); }
        public void SetChannelStatusUpdateException() { Record(); }
    }

    /// <summary>
    /// The scope channels of a port the sensor publishes on; the Set... calls record which
    /// receive phase timed out.
    /// </summary>
    public class PublishPortChannels : PortChannels
    {
        /// <summary>
        /// Adds only receive and capture channels, so a publish set prints seven channels.
        /// </summary>
        public PublishPortChannels(string name) : base(name)
        {
            RXBegin = AddChannel("RXBegin");
            RXCallback = AddChannel("RXCallback");
            RXTimeout = AddChannel("RXTimeout");
            EventCapture = AddChannel("EventCapture");
        }

        public ScopeChannel RXBegin { get; private set; }
        public ScopeChannel RXCallback { get; private set; }
        public ScopeChannel RXTimeout { get; private set; }
        public ScopeChannel EventCapture { get; private set; }

        /// <summary>
        /// These name the receive phase that timed out: the header or the data, with none or only
        /// part of it received, or a state that is not known.
        /// </summary>
        public void SetReceiveTimeoutHeaderNone() { Record(); }
        public void SetReceiveTimeoutHeaderPartial() { Record(); }
        public void SetReceiveTimeoutDataNone() { Record(); }
        public void SetReceiveTimeoutDataPartial() { Record(); }
        public void SetReceiveTimeoutStateUnknown() { Record(); }
    }

    /// <summary>
    /// A publish port that also sends acknowledgements (frame releases) back to the sensor.
    /// </summary>
    public class PublishACKPortChannels : PublishPortChannels
    {
        /// <summary>
        /// The acknowledging set adds its four channels after the publish set's seven, so it prints
        /// eleven.
        /// </summary>
        public PublishACKPortChannels(string name) : base(name)
        {
            RXBeginInternal = AddChannel("RXBeginInternal");
            TXBegin = AddChannel("TXBegin");
            TXCallback = AddChannel("TXCallback");
            EventReleaseFrame = AddChannel("EventReleaseFrame");
        }

        public ScopeChannel RXBeginInternal { get; private set; }
        public ScopeChannel TXBegin { get; private set; }
        public ScopeChannel TXCallback { get; private set; }
        public ScopeChannel EventReleaseFrame { get; private set; }

        /// <summary>
        /// Reasons recorded here and the inherited time-out reasons share one count table per
        /// instance, so all of them appear under this set's heading.
        /// </summary>
        public void SetReceiveBufferNull() { Record(); }
        public void SetBeginReceiveInvalidState() { Record(); }
        public void SetBeginReceiveNullSocket() { Record(); }
        public void SetBeginReceiveSocketDisconnected() { Record(); }
        public void SetBeginReceiveAlreadyReceiving() { Record(); }
        public void SetBeginReceiveException() { Record(); }
        public void SetReceiveCallbackReEntered() { Record(); }
        public void SetHeaderPrepareException() { Record(); }
        public void SetHeaderBytesNeededUnderflow() { Record(); }
        public void SetBeginTransmitInvalidState() { Record(); }
        public void SetBeginTransmitNullSocket() { Record(); }
        public void SetBeginTransmitSocketDisconnected() { Record(); }
        public void SetBeginTransmitAlreadyTransmitting() { Record(); }
        public void SetBeginTransmitException() { Record(); }
        public void SetChannelStatusUpdateException() { Record(); }
    }
}
