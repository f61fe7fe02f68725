using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Brimeto.SCS900.Monogame3D.Classes
{
    /// <summary>
    /// The camera of the 3D view: looks from a position at a target, with a 45 degree field of view.
    /// </summary>
    public class Camera
    {
        #region Fields

        private GraphicsDevice m_Device;

        private float m_AspectRatio;
        private float m_NearPlane;
        private float m_FarPlane;

        private Vector3 m_Position;
        private Vector3 m_Target;

        //highest and lowest point of the surface below the target
        private Vector3 m_Top;
        private Vector3 m_Bottom;

        //the view as created
        private Vector3 m_InitialPosition;
        private Vector3 m_InitialTarget;
        private Vector3 m_InitialUp;
        private float m_InitialFarPlane;

        #endregion

        //up vector
        public Vector3 Up;
        //viewing direction: target - position
        public Vector3 Direction;
        //world matrix
        public Matrix World;
        //view matrix
        public Matrix View;
        //projection matrix
        public Matrix Projection;

        /// <summary>
        /// Only the initial view is stored here; Reset sets position, target, far plane and
        /// matrices, so it must come last.
        /// </summary>
        public Camera(GraphicsDevice device, Vector3 position, Vector3 target, Vector3 up, float aspectRatio, float nearPlane, float farPlane, Vector3 top, Vector3 bottom)
        {
            m_Device = device;
            m_AspectRatio = aspectRatio;
            m_NearPlane = nearPlane;
            m_Top = top;
            m_Bottom = bottom;

            m_InitialPosition = position;
            m_InitialTarget = target;
            m_InitialUp = up;
            m_InitialFarPlane = farPlane;

            World = Matrix.Identity;

            Reset();
        }

        /// <summary>
        /// Zoom: moves along the viewing direction by d, nearer the target when d is positive.
        /// The camera stops short of the surface top; the far plane grows so that the bottom stays in view.
        /// </summary>
        public void Zoom(float d)
        {
            Vector3 direction = Vector3.Normalize(Direction);

            // This is the distance the camera can move before the top reaches the near plane and
            // is clipped. Example: camera at z 300 looking straight down, top at 120, near plane
            // 1: room is 179.
            float room = Vector3.Dot(m_Top - m_Position, direction) - m_NearPlane;
            // Only forward steps are limited; once past that point, Max keeps the camera still.
            // Zooming out is never limited.
            if (d > 0 && d > room)
                d = Math.Max(0f, room);

            m_Position = m_Position + direction * d;
            // The far plane only grows here; only Reset shrinks it.
            m_FarPlane = Math.Max(m_FarPlane, Vector3.Dot(m_Bottom - m_Position, direction));

            UpdateMatrices();
        }

        /// <summary>
        /// Pan: the scene moves d world units right on screen.
        /// </summary>
        public void PanHorizontally(float d)
        {
            // The camera moving left moves the scene right. This is undefined when Direction is
            // parallel to Up.
            Vector3 right = Vector3.Normalize(Vector3.Cross(Direction, Up));
            Move(right * -d);
        }

        /// <summary>
        /// Pan: the scene moves d world units down on screen.
        /// </summary>
        public void PanVertically(float d)
        {
            Vector3 right = Vector3.Cross(Direction, Up);
            Vector3 screenUp = Vector3.Normalize(Vector3.Cross(right, Direction));
            Move(screenUp * d);
        }

        /// <summary>
        /// Plan view: straight above the target at the present distance, up as created.
        /// </summary>
        public void SetPlanView()
        {
            // Target and distance are kept; Up is reset because Orbit turns it.
            m_Position = m_Target + Vector3.UnitZ * Direction.Length();
            Up = m_InitialUp;

            UpdateMatrices();
        }

        /// <summary>
        /// Orbit about the target: yaw about the world Z axis, pitch about the camera's right axis.
        /// </summary>
        public void Orbit(float yaw, float pitch)
        {
            Vector3 right = Vector3.Normalize(Vector3.Cross(Direction, Up));
            // XNA multiplies row vectors, so pitch applies first, then yaw.
            Matrix rotation = Matrix.CreateFromAxisAngle(right, pitch) * Matrix.CreateRotationZ(yaw);

            m_Position = m_Target + Vector3.Transform(m_Position - m_Target, rotation);
            Up = Vector3.Transform(Up, rotation);

            UpdateMatrices();
        }

        /// <summary>
        /// Back to the view as created.
        /// </summary>
        public void Reset()
        {
            m_Position = m_InitialPosition;
            m_Target = m_InitialTarget;
            m_FarPlane = m_InitialFarPlane;
            Up = m_InitialUp;

            UpdateMatrices();
        }

        /// <summary>
        /// The ray through a screen point.
        /// </summary>
        public Ray ScreenToRay(Vector2 screen)
        {
            // Depths 0 and 1 lie on the near and far planes.
            Vector3 near = m_Device.Viewport.Unproject(new Vector3(screen.X, screen.Y, 0f), Projection, View, World);
            Vector3 far = m_Device.Viewport.Unproject(new Vector3(screen.X, screen.Y, 1f), Projection, View, World);

            return new Ray(near, Vector3.Normalize(far - near));
        }

        private void Move(Vector3 offset)
        {
            m_Position = m_Position + offset;
            m_Target = m_Target + offset;

            UpdateMatrices();
        }

        private void UpdateMatrices()
        {
            // Direction and both matrices are derived from position, target and up, so every
            // change to those must end here.
            Direction = m_Target - m_Position;
            View = Matrix.CreateLookAt(m_Position, m_Target, Up);
            Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, m_AspectRatio, m_NearPlane, m_FarPlane);
        }
    }
}
