// Stand-in for MonoGame (Microsoft.Xna.Framework): only the members GeoQuick3D calls.
// The math is real: it is done by System.Numerics.
using System;
using N = System.Numerics;

namespace Microsoft.Xna.Framework
{
    public static class MathHelper
    {
        public const float Pi = (float)Math.PI;
        public const float PiOver4 = (float)(Math.PI / 4.0);
    }

    public struct Point
    {
        public int X;
        public int Y;

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 Zero => new Vector3(0, 0, 0);
        public static Vector3 UnitY => new Vector3(0, 1, 0);
        public static Vector3 UnitZ => new Vector3(0, 0, 1);

        internal N.Vector3 ToNumerics() => new N.Vector3(X, Y, Z);
        internal static Vector3 From(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);

        public float Length() => ToNumerics().Length();
        public static float Dot(Vector3 a, Vector3 b) => N.Vector3.Dot(a.ToNumerics(), b.ToNumerics());
        public static Vector3 Cross(Vector3 a, Vector3 b) => From(N.Vector3.Cross(a.ToNumerics(), b.ToNumerics()));
        public static Vector3 Normalize(Vector3 v) => From(N.Vector3.Normalize(v.ToNumerics()));
        public static Vector3 Min(Vector3 a, Vector3 b) => From(N.Vector3.Min(a.ToNumerics(), b.ToNumerics()));
        public static Vector3 Max(Vector3 a, Vector3 b) => From(N.Vector3.Max(a.ToNumerics(), b.ToNumerics()));
        public static Vector3 Transform(Vector3 v, Matrix m) => From(N.Vector3.Transform(v.ToNumerics(), m.Value));

        public static Vector3 operator +(Vector3 a, Vector3 b) => From(a.ToNumerics() + b.ToNumerics());
        public static Vector3 operator -(Vector3 a, Vector3 b) => From(a.ToNumerics() - b.ToNumerics());
        public static Vector3 operator -(Vector3 v) => From(-v.ToNumerics());
        public static Vector3 operator *(Vector3 v, float f) => From(v.ToNumerics() * f);
    }

    public struct Matrix
    {
        internal N.Matrix4x4 Value;

        internal Matrix(N.Matrix4x4 value)
        {
            Value = value;
        }

        public static Matrix Identity => new Matrix(N.Matrix4x4.Identity);

        public static Matrix CreateScale(float scale) => new Matrix(N.Matrix4x4.CreateScale(scale));
        public static Matrix CreateRotationX(float radians) => new Matrix(N.Matrix4x4.CreateRotationX(radians));
        public static Matrix CreateRotationY(float radians) => new Matrix(N.Matrix4x4.CreateRotationY(radians));
        public static Matrix CreateRotationZ(float radians) => new Matrix(N.Matrix4x4.CreateRotationZ(radians));
        public static Matrix CreateFromAxisAngle(Vector3 axis, float radians) => new Matrix(N.Matrix4x4.CreateFromAxisAngle(axis.ToNumerics(), radians));
        public static Matrix CreateTranslation(Vector3 position) => new Matrix(N.Matrix4x4.CreateTranslation(position.ToNumerics()));
        public static Matrix CreateLookAt(Vector3 position, Vector3 target, Vector3 up) => new Matrix(N.Matrix4x4.CreateLookAt(position.ToNumerics(), target.ToNumerics(), up.ToNumerics()));
        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlane, float farPlane) => new Matrix(N.Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlane, farPlane));

        public static Matrix operator *(Matrix a, Matrix b) => new Matrix(a.Value * b.Value);
    }

    public struct Plane
    {
        public Vector3 Normal;
        public float D;

        public Plane(Vector3 normal, float d)
        {
            Normal = normal;
            D = d;
        }
    }

    public struct Ray
    {
        public Vector3 Position;
        public Vector3 Direction;

        public Ray(Vector3 position, Vector3 direction)
        {
            Position = position;
            Direction = direction;
        }

        /// <summary>
        /// Gives null for a ray nearly parallel to the plane (dot under 1e-6) or for any negative
        /// distance; MonoGame's parallel limit is 1e-5, and a distance between -1e-5 and 0 gives 0
        /// there rather than null.
        /// </summary>
        public float? Intersects(Plane plane)
        {
            float denominator = Vector3.Dot(plane.Normal, Direction);
            if (Math.Abs(denominator) < 1e-6f)
                return null;

            float distance = -(Vector3.Dot(plane.Normal, Position) + plane.D) / denominator;
            return distance < 0 ? (float?)null : distance;
        }
    }

    public struct BoundingSphere
    {
        public Vector3 Center;
        public float Radius;

        public BoundingSphere(Vector3 center, float radius)
        {
            Center = center;
            Radius = radius;
        }
    }

    public struct BoundingBox
    {
        public Vector3 Min;
        public Vector3 Max;

        public BoundingBox(Vector3 min, Vector3 max)
        {
            Min = min;
            Max = max;
        }

        public static BoundingBox CreateFromSphere(BoundingSphere sphere)
        {
            Vector3 r = new Vector3(sphere.Radius, sphere.Radius, sphere.Radius);
            return new BoundingBox(sphere.Center - r, sphere.Center + r);
        }
    }

    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int Left => X;

        public bool Contains(Vector2 point) => point.X >= X && point.X < X + Width && point.Y >= Y && point.Y < Y + Height;
    }

    public struct Color
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public Color(float r, float g, float b, float a)
        {
            R = ToByte(r);
            G = ToByte(g);
            B = ToByte(b);
            A = ToByte(a);
        }

        private static byte ToByte(float f) => (byte)Math.Round(Math.Max(0f, Math.Min(1f, f)) * 255f);

        public static Color Transparent => new Color(0, 0, 0, 0);
        public static Color Black => new Color(0, 0, 0, 1);
        public static Color White => new Color(1, 1, 1, 1);
        public static Color Red => new Color(1, 0, 0, 1);
    }
}
