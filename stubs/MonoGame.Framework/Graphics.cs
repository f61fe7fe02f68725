// Stand-in for MonoGame (Microsoft.Xna.Framework.Graphics): only the members GeoQuick3D calls.
// A renderer is not rebuilt: devices, effects and buffers keep what is set on them and draw nothing;
// textures take their size from their images.
using System;
using System.Collections.Generic;
using System.IO;
using N = System.Numerics;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SurfaceFormat { Color }
    public enum DepthFormat { Depth24 }
    public enum BufferUsage { WriteOnly }
    public enum IndexElementSize { SixteenBits }
    public enum PrimitiveType { TriangleList }
    public enum FillMode { Solid, WireFrame }
    public enum SpriteEffects { None }

    [Flags]
    public enum ClearOptions { Target = 1, DepthBuffer = 2 }

    public struct Viewport
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Viewport(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float MaxDepth => 1f;

        public float AspectRatio => Height == 0 ? 0f : (float)Width / Height;

        /// <summary>Screen point (depth 0 near plane .. 1 far plane) back to world space.</summary>
        public Vector3 Unproject(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            N.Matrix4x4.Invert(world.Value * view.Value * projection.Value, out N.Matrix4x4 inverse);
            N.Vector4 v = N.Vector4.Transform(new N.Vector4((source.X - X) / Width * 2f - 1f, 1f - (source.Y - Y) / Height * 2f, source.Z, 1f), inverse);
            return new Vector3(v.X / v.W, v.Y / v.W, v.Z / v.W);
        }
    }

    public class GraphicsDevice
    {
        internal GraphicsDevice(Viewport viewport)
        {
            Viewport = viewport;
        }

        public Viewport Viewport { get; set; }
        public IndexBuffer Indices { get; set; }
        public RasterizerState RasterizerState { get; set; } = new RasterizerState();
        internal RenderTarget2D RenderTarget { get; private set; }
        internal VertexBuffer VertexBuffer { get; private set; }

        public void SetRenderTarget(RenderTarget2D renderTarget)
        {
            RenderTarget = renderTarget;
        }

        public void SetVertexBuffer(VertexBuffer vertexBuffer)
        {
            VertexBuffer = vertexBuffer;
        }

        /// <summary>
        /// Both Clear overloads and DrawIndexedPrimitives return without doing anything here;
        /// MonoGame clears the render target or draws the triangles.
        /// </summary>
        public void Clear(Color color)
        {
        }

        public void Clear(ClearOptions options, Color color, float depth, int stencil)
        {
        }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount)
        {
        }
    }

    public class RasterizerState
    {
        public FillMode FillMode { get; set; }
        public bool MultiSampleAntiAlias { get; set; }
    }

    public class Texture2D : IDisposable
    {
        internal Texture2D(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }

        /// <summary>
        /// Only the image's width and height are kept; MonoGame's FromStream loads the decoded
        /// pixels into the texture.
        /// </summary>
        public static Texture2D FromStream(GraphicsDevice graphicsDevice, Stream stream)
        {
            using (System.Drawing.Image image = System.Drawing.Image.FromStream(stream))
                return new Texture2D(image.Width, image.Height);
        }

        public static Texture2D FromBitmap(GraphicsDevice graphicsDevice, System.Drawing.Bitmap bitmap)
        {
            return new Texture2D(bitmap.Width, bitmap.Height);
        }

        public void Dispose()
        {
        }
    }

    public class RenderTarget2D : Texture2D
    {
        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, bool mipMap, SurfaceFormat preferredFormat, DepthFormat preferredDepthFormat)
            : base(width, height)
        {
        }
    }

    public class SpriteFont
    {
    }

    public class SpriteBatch
    {
        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
        }

        /// <summary>
        /// Every SpriteBatch call here draws nothing and checks nothing; MonoGame throws if Draw or
        /// End comes without Begin, and draws the queued sprites at End.
        /// </summary>
        public void Begin()
        {
        }

        public void End()
        {
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color)
        {
        }

        public void Draw(Texture2D texture, Vector2? position)
        {
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
        }
    }

    public class VertexDeclaration
    {
    }

    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;

        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration();
    }

    public class VertexBuffer : IDisposable
    {
        private Array m_Data;

        public VertexBuffer(GraphicsDevice graphicsDevice, VertexDeclaration vertexDeclaration, int vertexCount, BufferUsage bufferUsage)
        {
        }

        /// <summary>
        /// Keeps the caller's array itself, where MonoGame copies the data into the buffer.
        /// </summary>
        public void SetData<T>(T[] data) where T : struct
        {
            m_Data = data;
        }

        public void Dispose()
        {
        }
    }

    public class IndexBuffer : IDisposable
    {
        private Array m_Data;

        public IndexBuffer(GraphicsDevice graphicsDevice, IndexElementSize indexElementSize, int indexCount, BufferUsage usage)
        {
        }

        public void SetData<T>(T[] data) where T : struct
        {
            m_Data = data;
        }

        public void Dispose()
        {
        }
    }

    public class EffectPass
    {
        public void Apply()
        {
        }
    }

    public class EffectTechnique
    {
        public List<EffectPass> Passes { get; } = new List<EffectPass> { new EffectPass() };
    }

    public class BasicEffect
    {
        public BasicEffect(GraphicsDevice device)
        {
        }

        public Matrix World { get; set; } = Matrix.Identity;
        public Matrix View { get; set; } = Matrix.Identity;
        public Matrix Projection { get; set; } = Matrix.Identity;
        public bool VertexColorEnabled { get; set; }
        public bool LightingEnabled { get; set; }
        public EffectTechnique CurrentTechnique { get; } = new EffectTechnique();

        /// <summary>
        /// Only sets the flag here; MonoGame also sets up its default three directional lights and
        /// ambient color.
        /// </summary>
        public void EnableDefaultLighting()
        {
            LightingEnabled = true;
        }
    }

    public class ModelBone
    {
        public Matrix Transform { get; set; } = Matrix.Identity;
    }

    public class ModelMesh
    {
        public BoundingSphere BoundingSphere { get; set; }
        public List<BasicEffect> Effects { get; } = new List<BasicEffect>();

        public void Draw()
        {
        }
    }

    /// <summary>A placeholder model: one bone, one mesh with one BasicEffect, bounding sphere of radius 1 at the origin.</summary>
    public class Model
    {
        internal Model(GraphicsDevice device)
        {
            Bones.Add(new ModelBone());
            ModelMesh mesh = new ModelMesh { BoundingSphere = new BoundingSphere(Vector3.Zero, 1f) };
            mesh.Effects.Add(new BasicEffect(device));
            Meshes.Add(mesh);
        }

        public List<ModelBone> Bones { get; } = new List<ModelBone>();
        public List<ModelMesh> Meshes { get; } = new List<ModelMesh>();

        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            for (int i = 0; i < Bones.Count; i++)
                destinationBoneTransforms[i] = Bones[i].Transform;
        }
    }
}
