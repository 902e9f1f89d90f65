namespace BelveTor.Model
{
    public class SensorPortConstants
    {
        #region Timing
        /// <summary>
        /// Static initializers run in textual order, so this must stay above the fields that use
        /// it. Declared below them, it would still read 0 and make CONNECT_TIMED_OUT_MSEC and
        /// RECEIVE_TIMED_OUT_MSEC 0.
        /// </summary>
        private static readonly int DEBUG_TIMEOUT_MULTIPLIER                                    = 1;

        // Ping Interval: runs multiple times, times out 20 seconds
        public static readonly int _SENSOR_DETECTION_PING_TIMEOUT_MSEC                          = 20000;
        public static readonly int _SENSOR_DETECTION_PING_FIRST_DISCOVERED_TIMEOUT_MSEC         = 10000;

        // Keep Alive: Ping every 6 seconds, connection dropped after 10 seconds of no activity 
        public static readonly uint KEEP_ALIVE_ACTIVITY_TIMEOUT_MSEC                            = 10000;
        /// <summary>
        /// Keep this below KEEP_ALIVE_ACTIVITY_TIMEOUT_MSEC: a ping every 6000 ms fits inside each
        /// 10000 ms activity window.
        /// </summary>
        public static readonly uint KEEP_ALIVE_INTERVAL_MSEC                                    = 6000;

        // Disconnection: add a delay between socket.Disconnect () and socket.Close () calls to allow detection of disconnection event on remote end
        //      Background: It seems calling socket.Close () BEFORE the remote end disconnects results in the remote never knowing!
        //                  We don't experience this on VSOne but experience it on VSTwo!
        public static readonly int DISCONNECTION_DELAY_MSEC                                     = 100;

        // Keep Alive = check for if socket has become disconnected (via Poll using connectivity check) at high frequency
        public static readonly int CONNECTION_DROPPED_POLL_USEC                                 =   10;       // Poll for drop connection at this frequency! (check since connect has passed)

        // Connect
        public static readonly int CONNECTION_REFUSED_WAIT_MSEC                                 =   300;      // When connection refused, we retry on a regular basis.  This is the interval
        public static readonly int CONNECT_TIMED_OUT_MSEC                                       =   30000 * DEBUG_TIMEOUT_MULTIPLIER; // Passes only sometimes with a 10s timeout

        // Receive
        public static readonly int RECEIVE_TIMED_OUT_MSEC                                       =   90000 * DEBUG_TIMEOUT_MULTIPLIER; // 5 seconds was too fast => increased to 90 seconds
        /// <summary>
        /// (50000 / 10) is 5000 ms.
        /// </summary>
        public static readonly int VERIFY_CONNECTION_INTERVAL_MSEC                              =   (50000 / 10);

        // Warnings
        public static readonly int CONNECT_WARNING_MSEC                                         =   5000;
        public static readonly int TRANSMIT_WARNING_MSEC                                        =   500;
        /// <summary>
        /// SensorDeviceStatusPort passes this to its status updates during the payload phase only;
        /// the header phase passes 0.
        /// </summary>
        public static readonly int RECEIVE_WARNING_MSEC                                         =   1000;
        #endregion // Timing

        // TX Buffer Sizes
        public static readonly int CAPTURED_INSPECTION_PORT_TX_BUFFER_SIZE                      =   1000;        // Depends on message itself!
        /// <summary>
        /// 2500000 bytes, about 2.4 MiB, for each of these receive buffers.
        /// </summary>
        public static readonly int CAPTURED_INSPECTION_PORT_RX_BUFFER_SIZE                      =   2500000;     // Depends on message itself!
        
        public static readonly int SYNCRHONIZATION_PORT_TX_BUFFER_SIZE                          =   1000;        // Depends on message itself!
        public static readonly int SYNCHRONIZATION_PORT_RX_BUFFER_SIZE                          =   2500000;     // Depends on message itself!

        // TX Buffer Sizes
        public static readonly int DEBUG_LOG_PORT_TX_BUFFER_SIZE                                =   1000;        // Depends on message itself!
        /// <summary>
        /// 100000 bytes, one twenty-fifth of the inspection and synchronization receive buffers.
        /// </summary>
        public static readonly int DEBUG_LOG_PORT_RX_BUFFER_SIZE                                =   100000;      // Depends on message itself!

    } // END class
} // END namespace
