using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Brimeto.SCS900.Monogame3D.Classes
{
    /// <summary>
    /// The camera of the 3D view: looks from a position at a target, with a 45 degree field of view.
    /// </summary>
    public class c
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
        public Vector3 jt;
        //viewing direction: target - position
        public Vector3 ju;
        //world matrix
        public Matrix jv;
        //view matrix
        public Matrix jw;
        //projection matrix
        public Matrix jx;

        public c(GraphicsDevice device, Vector3 position, Vector3 target, Vector3 up, float aspectRatio, float nearPlane, float farPlane, Vector3 top, Vector3 bottom)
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

            jv = Matrix.Identity;

            cu();
        }

        /// <summary>
        /// Zoom: moves along the viewing direction by d, nearer the target when d is positive.
        /// The camera stops short of the surface top; the far plane grows so that the bottom stays in view.
        /// </summary>
        public void cp(float d)
        {
            Vector3 direction = Vector3.Normalize(ju);

            float room = Vector3.Dot(m_Top - m_Position, direction) - m_NearPlane;
            if (d > 0 && d > room)
                d = Math.Max(0f, room);

            m_Position = m_Position + direction * d;
            m_FarPlane = Math.Max(m_FarPlane, Vector3.Dot(m_Bottom - m_Position, direction));

            UpdateMatrices();
        }

        /// <summary>
        /// Pan: the scene moves d world units right on screen.
        /// </summary>
        public void cq(float d)
        {
            Vector3 right = Vector3.Normalize(Vector3.Cross(ju, jt));
            Move(right * -d);
        }

        /// <summary>
        /// Pan: the scene moves d world units down on screen.
        /// </summary>
        public void cr(float d)
        {
            Vector3 right = Vector3.Cross(ju, jt);
            Vector3 screenUp = Vector3.Normalize(Vector3.Cross(right, ju));
            Move(screenUp * d);
        }

        /// <summary>
        /// Plan view: straight above the target at the present distance, up as created.
        /// </summary>
        public void cs()
        {
            m_Position = m_Target + Vector3.UnitZ * ju.Length();
            jt = m_InitialUp;

            UpdateMatrices();
        }

        /// <summary>
        /// Orbit about the target: yaw about the world Z axis, pitch about the camera's right axis.
        /// </summary>
        public void ct(float yaw, float pitch)
        {
            Vector3 right = Vector3.Normalize(Vector3.Cross(ju, jt));
            Matrix rotation = Matrix.CreateFromAxisAngle(right, pitch) * Matrix.CreateRotationZ(yaw);

            m_Position = m_Target + Vector3.Transform(m_Position - m_Target, rotation);
            jt = Vector3.Transform(jt, rotation);

            UpdateMatrices();
        }

        /// <summary>
        /// Back to the view as created.
        /// </summary>
        public void cu()
        {
            m_Position = m_InitialPosition;
            m_Target = m_InitialTarget;
            m_FarPlane = m_InitialFarPlane;
            jt = m_InitialUp;

            UpdateMatrices();
        }

        /// <summary>
        /// The ray through a screen point.
        /// </summary>
        public Ray cv(Vector2 screen)
        {
            Vector3 near = m_Device.Viewport.Unproject(new Vector3(screen.X, screen.Y, 0f), jx, jw, jv);
            Vector3 far = m_Device.Viewport.Unproject(new Vector3(screen.X, screen.Y, 1f), jx, jw, jv);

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
            ju = m_Target - m_Position;
            jw = Matrix.CreateLookAt(m_Position, m_Target, jt);
            jx = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, m_AspectRatio, m_NearPlane, m_FarPlane);
        }
    }
}
