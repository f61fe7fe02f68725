using System.Drawing;

using Brimeto.Notelib;
using Brimeto.SCS900.Resources.Strings;

namespace Brimeto.SCS900.Resources
{
    /// <summary>
    /// Images of the surface selection items: a check box at the left, the measured-surface label right of it.
    /// Each access gives a new bitmap that the caller owns.
    /// </summary>
    public static class SCS900Bitmaps
    {
        private const int ItemWidth = 240;
        private const int ItemHeight = 48;

        public static NLSmartBitmap View3DSurfaceSelectionChecked => CreateItem(true, Color.Empty);

        public static NLSmartBitmap View3DSurfaceSelectionUnchecked => CreateItem(false, Color.Empty);

        public static NLSmartBitmap View3DSurfaceSelectionGrayout => CreateItem(false, Color.Gray);

        private static NLSmartBitmap CreateItem(bool isChecked, Color textColor)
        {
            Bitmap bitmap = new Bitmap(ItemWidth, ItemHeight);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.DimGray);
                g.DrawRectangle(Pens.White, 12, 12, 24, 24);
                if (isChecked)
                    g.FillRectangle(Brushes.White, 17, 17, 15, 15);
            }

            NLSmartBitmapStringInfo label = new NLSmartBitmapStringInfo(SCS900Strings.Item_MeasuredSurface, new Rectangle(ItemHeight, 0, ItemWidth - ItemHeight, ItemHeight), StringAlignment.Near, StringAlignment.Center, 11, textColor);
            return new NLSmartBitmap(bitmap, "", new NLSmartBitmapStringInfo[] { label });
        }
    }
}
