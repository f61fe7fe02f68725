/*
 * Converts pointer positions from screen pixels to the virtual layout by scaling each axis by
 * virtual size over screen size, with both sizes fixed at construction.
 */
using Microsoft.Xna.Framework;

namespace Brimeto.SCS900.Monogame3D.Classes
{
    /// <summary>
    /// Maps the screen onto the virtual layout that the components are placed in.
    /// </summary>
    public class ResolutionRenderer
    {
        private int m_VirtualWidth;
        private int m_VirtualHeight;
        private int m_ScreenWidth;
        private int m_ScreenHeight;

        public ResolutionRenderer(Game game, int virtualWidth, int virtualHeight, int screenWidth, int screenHeight)
        {
            m_VirtualWidth = virtualWidth;
            m_VirtualHeight = virtualHeight;
            m_ScreenWidth = screenWidth;
            m_ScreenHeight = screenHeight;
        }

        public Vector2 ScreenToVirtual(Vector2 screenPoint)
        {
            // Example: an 800 x 480 virtual layout on a 1600 x 960 screen maps (400, 300) to (200,
            // 150); the math is float, so a zero screen size gives infinity or NaN, not an
            // exception.
            return new Vector2(screenPoint.X * m_VirtualWidth / m_ScreenWidth, screenPoint.Y * m_VirtualHeight / m_ScreenHeight);
        }
    }
}
