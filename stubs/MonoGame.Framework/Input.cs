// Stand-in for MonoGame (Microsoft.Xna.Framework.Input, .Input.Touch): only the members GeoQuick3D calls.
// The mouse is read from Windows Forms; no touch device is driven here.
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Input
{
    public enum ButtonState { Released, Pressed }

    public struct KeyboardState
    {
    }

    public struct MouseState
    {
        public MouseState(int x, int y, ButtonState leftButton)
        {
            X = x;
            Y = y;
            LeftButton = leftButton;
        }

        public int X { get; }
        public int Y { get; }
        public ButtonState LeftButton { get; }
        public Point Position => new Point(X, Y);
    }

    public static class Mouse
    {
        // the game surface that the pointer position is relative to
        internal static Control Surface;

        public static MouseState GetState()
        {
            System.Drawing.Point p = Surface.IsDisposed ? Control.MousePosition : Surface.PointToClient(Control.MousePosition);
            return new MouseState(p.X, p.Y, (Control.MouseButtons & MouseButtons.Left) != 0 ? ButtonState.Pressed : ButtonState.Released);
        }
    }
}

namespace Microsoft.Xna.Framework.Input.Touch
{
    [System.Flags]
    public enum GestureType { None = 0, Tap = 1, DoubleTap = 2, HorizontalDrag = 4, Pinch = 8, Flick = 16 }

    public enum TouchLocationState { Invalid, Moved, Pressed, Released }

    public static class TouchPanel
    {
        private static readonly List<KeyValuePair<int, TouchLocationState>> s_Events = new List<KeyValuePair<int, TouchLocationState>>();

        public static bool EnableMouseTouchPoint { get; set; }
        public static bool EnableMouseGestures { get; set; }
        public static GestureType EnabledGestures { get; set; }

        /// <summary>Queues a touch event of the touch location with this id.</summary>
        public static void AddEvent(int id, TouchLocationState state, Vector2 position)
        {
            s_Events.Add(new KeyValuePair<int, TouchLocationState>(id, state));
        }
    }
}
