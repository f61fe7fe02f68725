/*
 * Tracks the pointer's left-button state for the current frame and the one before, so that moves
 * and drags show up as differences between the two. LoadContent must run before the first Update
 * so that both states start equal. Each Update then moves the current state into LastMouseState
 * before it reads a new one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using Brimeto.SCS900.Framework.Application;

namespace Brimeto.SCS900.Monogame3D.InputUtilities
{
    /// <summary>
    /// The pointer's state in this frame and the last one.
    /// </summary>
    public class InputHelper
    {
        public MouseState LastMouseState;
        public MouseState MouseState;
        public Vector2 MousePos;

        public InputHelper(Game game)
        {
        }

        public void LoadContent()
        {
            MouseState = Mouse.GetState();
            LastMouseState = MouseState;
            MousePos = new Vector2(MouseState.X, MouseState.Y);
        }

        public void Update(GameTime gameTime, IApplicationLogger logger)
        {
            LastMouseState = MouseState;
            MouseState = Mouse.GetState();
            MousePos = new Vector2(MouseState.X, MouseState.Y);
        }

        public bool IsMouseMoved()
        {
            return MouseState.X != LastMouseState.X || MouseState.Y != LastMouseState.Y;
        }

        public bool IsMouseDragged()
        {
            // The button must be held in both frames. The frame of the press and the frame of the
            // release therefore never count as a drag.
            return IsMouseMoved() && MouseState.LeftButton == ButtonState.Pressed && LastMouseState.LeftButton == ButtonState.Pressed;
        }
    }
}
