/*
 * An immutable carrier for one gripper event: its type plus, when given, the cursor position and
 * the cursor's movement along X and Y.
 */
using System.Windows;

namespace BelveTor.ControlLibrary.UserControls
{
    public class GripperEventArgs
    {
        private readonly GripperEventType _EventType;
        private readonly Point _CursorPoint;
        private readonly double _CursorDeltaX;
        private readonly double _CursorDeltaY;
        /// <summary>
        /// For events without cursor data; the position and both deltas are zero.
        /// </summary>
        public GripperEventArgs(GripperEventType eventType) 
        {
            _EventType = eventType;
            _CursorPoint = new Point(0, 0);
            _CursorDeltaX = 0;
            _CursorDeltaY = 0;
        }
        public GripperEventArgs(GripperEventType eventType, Point cursorPoint, double cursorDeltaX, double cursorDeltaY) 
        {
            _EventType = eventType;
            _CursorPoint = cursorPoint;
            _CursorDeltaX = cursorDeltaX;
            _CursorDeltaY = cursorDeltaY;
        }
        /// <summary>
        /// Leaves CursorPoint at the default Point, (0,0), as the first constructor does.
        /// </summary>
        public GripperEventArgs(GripperEventType eventType, double cursorDeltaX, double cursorDeltaY) 
        {
            _EventType = eventType;
            _CursorDeltaX = cursorDeltaX;
            _CursorDeltaY = cursorDeltaY;
        }

        public GripperEventType EventType
        { get { return _EventType; } }
        public Point CursorPoint
        { get { return _CursorPoint; } }
        public double CursorDeltaX
        { get { return _CursorDeltaX; } }
        public double CursorDeltaY
        { get { return _CursorDeltaY; } }
    }
}
