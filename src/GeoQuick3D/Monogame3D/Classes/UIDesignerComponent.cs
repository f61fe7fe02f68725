/*
 * Holds a list of image items whose rectangles are in virtual units, turns left-button presses and
 * releases into click events in Update, and draws only when the owner calls DrawOnRequest. Update
 * compares each mouse state with the one from its previous call, so a press and a release are each
 * seen once. A click counts only when the button goes down and comes up over the same item. A
 * selectable component keeps the last clicked item marked selectable; a popup also reports clicks
 * outside its items and repeats each item click after the next DrawOnRequest has drawn.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Brimeto.SCS900.Framework.Application;

namespace Brimeto.SCS900.Monogame3D.Classes
{
    /// <summary>
    /// A strip of image buttons drawn over the 3D view, or a popup of items.
    /// </summary>
    public class UIDesignerComponent : GameComponent
    {
        /// <summary>
        /// An item: image, rectangle, label, selectable, pressed image (none: the item takes no press).
        /// </summary>
        public class MyTuple<T1, T2, T3, T4, T5>
        {
            public T1 Item1;
            public T2 Item2;
            public T3 Item3;
            public T4 Item4;
            public T5 Item5;

            public MyTuple(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5)
            {
                Item1 = item1;
                Item2 = item2;
                Item3 = item3;
                Item4 = item4;
                Item5 = item5;
            }
        }

        #region Fields

        private IApplicationLogger m_Logger;
        private string m_Title;
        private SpriteFont m_Font;
        private MyTuple<Texture2D, Rectangle, string, bool, Texture2D> m_Background;
        private ResolutionRenderer m_ResolutionRenderer;
        private bool m_IsPopup;
        private bool m_IsSelectable;

        private SpriteBatch m_SpriteBatch;

        /// <summary>
        /// Read in the constructor, so a button already held when the component is created is not
        /// taken as a new press.
        /// </summary>
        private MouseState m_LastMouseState;

        //item pressed and not yet released, -1 when none
        private int m_PressedIndex = -1;
        //selected item, -1 when none
        private int m_SelectedIndex = -1;
        //clicked popup item whose press is reported after the next drawing, -1 when none
        private int m_PressFinishIndex = -1;

        #endregion

        public List<MyTuple<Texture2D, Rectangle, string, bool, Texture2D>> Textures;

        public float FontScale = 1f;

        public bool UseRedTintOnSelectedTexture;

        public event EventHandler OnComponentClicked;
        public event EventHandler OnComponentPressFinishRendereing;
        public event EventHandler OnOutsideOfComponentClicked;

        public UIDesignerComponent(IApplicationLogger logger, Game game, string title, SpriteFont font, List<MyTuple<Texture2D, Rectangle, string, bool, Texture2D>> textures, MyTuple<Texture2D, Rectangle, string, bool, Texture2D> background, ResolutionRenderer renderer, bool isPopup, bool isSelectable)
            : base(game)
        {
            m_Logger = logger;
            m_Title = title;
            m_Font = font;
            Textures = textures;
            m_Background = background;
            m_ResolutionRenderer = renderer;
            m_IsPopup = isPopup;
            m_IsSelectable = isSelectable;

            // The first item with Item4 set starts selected; FindIndex gives -1 when none is.
            if (m_IsSelectable)
                m_SelectedIndex = Textures.FindIndex(t => t.Item4);

            m_SpriteBatch = new SpriteBatch(game.GraphicsDevice);
            m_LastMouseState = Mouse.GetState();
        }

        public Texture2D SelectedTexture
        {
            // Gives the normal image (Item1) of the selected item, not its pressed image.
            get { return m_SelectedIndex < 0 ? null : Textures[m_SelectedIndex].Item1; }
        }

        /// <summary>
        /// True from the press on an item until the left button is up.
        /// </summary>
        public bool IsTexurePressed()
        {
            // Reads the live mouse, so it turns false as soon as the button is up, before the next
            // Update clears m_PressedIndex.
            return m_PressedIndex >= 0 && Mouse.GetState().LeftButton == ButtonState.Pressed;
        }

        public override void Update(GameTime gameTime)
        {
            MouseState mouseState = Mouse.GetState();
            int index = GetItemAt(mouseState);

            // Press edge: down now and up at the previous Update, so a held button fires once.
            if (mouseState.LeftButton == ButtonState.Pressed && m_LastMouseState.LeftButton == ButtonState.Released)
            {
                if (index < 0)
                {
                    if (m_IsPopup && OnOutsideOfComponentClicked != null)
                        OnOutsideOfComponentClicked(this, EventArgs.Empty);
                }
                else if (Textures[index].Item5 != null)
                {
                    // Items without a pressed image are never recorded here, so they can never be
                    // clicked or selected by the mouse.
                    m_PressedIndex = index;
                }
            }
            else if (mouseState.LeftButton == ButtonState.Released && m_LastMouseState.LeftButton == ButtonState.Pressed)
            {
                // The release must be over the item that was pressed: pressing item 2 and
                // releasing over item 3 raises nothing and only clears the press.
                if (m_PressedIndex >= 0 && m_PressedIndex == index)
                {
                    if (m_IsSelectable && Textures[index].Item4)
                        m_SelectedIndex = index;

                    if (m_IsPopup)
                        m_PressFinishIndex = index;

                    if (OnComponentClicked != null)
                        OnComponentClicked(this, new DesignCompEventArgs(index));
                }

                // Cleared on every release, including one that began outside any item.
                m_PressedIndex = -1;
            }

            m_LastMouseState = mouseState;
        }

        public void DrawOnRequest(GameTime gameTime)
        {
            m_SpriteBatch.Begin();

            if (m_Background != null)
                m_SpriteBatch.Draw(m_Background.Item1, m_Background.Item2, Color.White);

            for (int i = 0; i < Textures.Count; i++)
            {
                MyTuple<Texture2D, Rectangle, string, bool, Texture2D> item = Textures[i];

                // Pressed items and the selected item both show their pressed image, the selected
                // one tinted red when UseRedTintOnSelectedTexture is set.
                if (i == m_PressedIndex)
                    m_SpriteBatch.Draw(item.Item5, item.Item2, Color.White);
                else if (i == m_SelectedIndex)
                    m_SpriteBatch.Draw(item.Item5, item.Item2, UseRedTintOnSelectedTexture ? Color.Red : Color.White);
                else
                    m_SpriteBatch.Draw(item.Item1, item.Item2, Color.White);

                if (m_Font != null)
                    m_SpriteBatch.DrawString(m_Font, item.Item3, new Vector2(item.Item2.X, item.Item2.Y), Color.Black, 0f, new Vector2(0, 0), FontScale, SpriteEffects.None, 0f);
            }

            // The title goes at the first item's top-left corner, after the loop so it lands over
            // that item's label.
            if (m_Font != null && Textures.Count > 0)
                m_SpriteBatch.DrawString(m_Font, m_Title, new Vector2(Textures[0].Item2.X, Textures[0].Item2.Y), Color.Black, 0f, new Vector2(0, 0), FontScale, SpriteEffects.None, 0f);

            m_SpriteBatch.End();

            if (m_PressFinishIndex >= 0)
            {
                int index = m_PressFinishIndex;
                // Cleared before the event is raised, so a handler that calls DrawOnRequest again
                // does not report the same item twice.
                m_PressFinishIndex = -1;

                if (OnComponentPressFinishRendereing != null)
                    OnComponentPressFinishRendereing(this, new DesignCompEventArgs(index));
            }
        }

        private int GetItemAt(MouseState mouseState)
        {
            Vector2 point = m_ResolutionRenderer.ScreenToVirtual(new Vector2(mouseState.X, mouseState.Y));

            // Hit testing uses virtual units; on overlapping rectangles the earlier item wins, and
            // -1 means none.
            return Textures.FindIndex(t => t.Item2.Contains(point));
        }
    }
}
