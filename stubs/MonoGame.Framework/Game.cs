// Stand-in for MonoGame (Microsoft.Xna.Framework): only the members GeoQuick3D calls.
// The window is a Windows Forms container holding the game surface; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Has no members here; MonoGame's GameTime carries total and elapsed game time.
    /// </summary>
    public class GameTime
    {
    }

    public class GameWindow
    {
        internal readonly Form Container = new Form { FormBorderStyle = FormBorderStyle.FixedSingle, StartPosition = FormStartPosition.Manual, ShowInTaskbar = false };
        internal readonly Control Surface = new Control { Dock = DockStyle.Fill };

        internal GameWindow()
        {
            Container.Controls.Add(Surface);
        }

        public IntPtr Handle => Surface.Handle;

        public bool IsBorderless
        {
            get { return Container.FormBorderStyle == FormBorderStyle.None; }
            set { Container.FormBorderStyle = value ? FormBorderStyle.None : FormBorderStyle.FixedSingle; }
        }

        public Point Position
        {
            get { return new Point(Container.Left, Container.Top); }
            set { Container.Location = new System.Drawing.Point(value.X, value.Y); }
        }
    }

    public class GameComponent : IDisposable
    {
        public GameComponent(Game game)
        {
            Game = game;
        }

        public Game Game { get; }

        public virtual void Update(GameTime gameTime)
        {
        }

        public virtual void Dispose()
        {
        }
    }

    public class GraphicsDeviceManager
    {
        private readonly Game m_Game;

        public GraphicsDeviceManager(Game game)
        {
            m_Game = game;
            game.GraphicsDeviceManager = this;
        }

        public int PreferredBackBufferWidth { get; set; } = 800;
        public int PreferredBackBufferHeight { get; set; } = 480;

        public GraphicsDevice GraphicsDevice => m_Game.GraphicsDevice;
    }

    public class Game
    {
        private bool m_IsExiting;

        public Game()
        {
            Window = new GameWindow();
            Mouse.Surface = Window.Surface;
        }

        public GameWindow Window { get; }
        public ContentManager Content { get; } = new ContentManager();
        public List<GameComponent> Components { get; } = new List<GameComponent>();
        public GraphicsDevice GraphicsDevice { get; private set; }
        internal GraphicsDeviceManager GraphicsDeviceManager { get; set; }

        /// <summary>
        /// Shows the window, loads the content and runs about 60 frames a second
        /// until Exit is called or the window is closed.
        /// </summary>
        public void Run()
        {
            GraphicsDevice = new GraphicsDevice(new Viewport(0, 0, GraphicsDeviceManager.PreferredBackBufferWidth, GraphicsDeviceManager.PreferredBackBufferHeight));
            Window.Container.ClientSize = new System.Drawing.Size(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
            Window.Container.Show();

            Initialize();

            GameTime gameTime = new GameTime();
            Stopwatch clock = new Stopwatch();
            while (!m_IsExiting && !Window.Container.IsDisposed)
            {
                Application.DoEvents();
                if (m_IsExiting || Window.Container.IsDisposed)
                    break;

                clock.Restart();
                Update(gameTime);
                Draw(gameTime);

                int wait = 16 - (int)clock.ElapsedMilliseconds;
                if (wait > 0)
                    Thread.Sleep(wait);
            }

            UnloadContent();
            Window.Container.Dispose();
        }

        public void Exit()
        {
            m_IsExiting = true;
        }

        protected virtual void Initialize()
        {
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        /// <summary>
        /// Updates every component in list order; MonoGame updates only enabled components, sorted
        /// by UpdateOrder.
        /// </summary>
        protected virtual void Update(GameTime gameTime)
        {
            // handlers add and remove components while they are updated
            foreach (GameComponent component in Components.ToArray())
                component.Update(gameTime);
        }

        /// <summary>
        /// Draws nothing; MonoGame's Game.Draw draws each visible drawable component.
        /// </summary>
        protected virtual void Draw(GameTime gameTime)
        {
        }
    }
}
