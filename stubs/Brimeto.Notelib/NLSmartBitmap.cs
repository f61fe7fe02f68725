// Stand-in replacement for Brimeto.Notelib (the maker's shared library, not available): only the members GeoQuick3D calls.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Brimeto.Notelib
{
    public class NLSmartBitmapStringInfo
    {
        public NLSmartBitmapStringInfo(string text, Rectangle rectangle, StringAlignment alignmentType, StringAlignment lineAlignmentType, float fontSize)
            : this(text, rectangle, alignmentType, lineAlignmentType, fontSize, Color.Empty)
        {
        }

        public NLSmartBitmapStringInfo(string text, Rectangle rectangle, StringAlignment alignmentType, StringAlignment lineAlignmentType, float fontSize, Color textColor)
        {
            Text = text;
            Rectangle = rectangle;
            AlignmentType = alignmentType;
            LineAlignmentType = lineAlignmentType;
            FontSize = fontSize;
            TextColor = textColor;
        }

        public string Text { get; }
        public Rectangle Rectangle { get; }
        public StringAlignment AlignmentType { get; }
        public StringAlignment LineAlignmentType { get; }
        public float FontSize { get; }
        public Color TextColor { get; }

        public NLSmartBitmapStringInfo ScaleRect(double scale)
        {
            Rectangle r = new Rectangle((int)(Rectangle.X * scale), (int)(Rectangle.Y * scale), (int)(Rectangle.Width * scale), (int)(Rectangle.Height * scale));
            return new NLSmartBitmapStringInfo(Text, r, AlignmentType, LineAlignmentType, (float)(FontSize * scale), TextColor);
        }
    }

    public class NLSmartBitmap : IDisposable
    {
        public NLSmartBitmap(Image image, string name)
            : this(image, name, null)
        {
        }

        public NLSmartBitmap(Image image, string name, NLSmartBitmapStringInfo[] strings)
        {
            InternalImage = image;
            Strings = strings ?? new NLSmartBitmapStringInfo[0];
        }

        public Image InternalImage { get; }
        public int Width => InternalImage.Width;
        public int Height => InternalImage.Height;
        public NLSmartBitmapStringInfo[] Strings { get; }

        public void Dispose()
        {
            InternalImage?.Dispose();
        }
    }

    public static class SmartBitmapUtils
    {
        public static NLSmartBitmap ResizeBitmap(NLSmartBitmap bitmap, int width, int height, bool highQuality, bool center, Color background)
        {
            return ResizeBitmap(bitmap, width, height, highQuality, center, background, bitmap.Strings, true);
        }

        public static NLSmartBitmap ResizeBitmap(NLSmartBitmap bitmap, int width, int height, bool highQuality, bool center, Color background, NLSmartBitmapStringInfo[] strings, bool keepAspect)
        {
            Bitmap result = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(result))
            {
                g.Clear(background);
                if (highQuality)
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                }
                float w = width;
                float h = height;
                if (keepAspect)
                {
                    float scale = Math.Min((float)width / bitmap.Width, (float)height / bitmap.Height);
                    w = bitmap.Width * scale;
                    h = bitmap.Height * scale;
                }
                float x = center ? (width - w) / 2 : 0;
                float y = center ? (height - h) / 2 : 0;
                g.DrawImage(bitmap.InternalImage, x, y, w, h);
            }
            return new NLSmartBitmap(result, "", strings);
        }

        public static NLSmartBitmap CreatePressedButtonImage(NLSmartBitmap bitmap, Color highlight, Color background)
        {
            Bitmap result = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(result))
            using (Pen pen = new Pen(highlight, 3))
            {
                g.Clear(background);
                g.DrawImage(bitmap.InternalImage, 0, 0, bitmap.Width, bitmap.Height);
                pen.Alignment = PenAlignment.Inset;
                g.DrawRectangle(pen, 0, 0, bitmap.Width - 1, bitmap.Height - 1);
            }
            return new NLSmartBitmap(result, "", bitmap.Strings);
        }

        public static NLSmartBitmap GenerateBitmapWithTexts(NLSmartBitmap bitmap, Font font, Color textColor)
        {
            Bitmap result = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(result))
            {
                g.DrawImage(bitmap.InternalImage, 0, 0, bitmap.Width, bitmap.Height);
                foreach (NLSmartBitmapStringInfo info in bitmap.Strings)
                {
                    float size = info.FontSize > 0 ? info.FontSize : font.Size;
                    using (Font f = new Font(font.FontFamily, size, font.Style, font.Unit))
                    using (Brush brush = new SolidBrush(info.TextColor != Color.Empty ? info.TextColor : textColor))
                    using (StringFormat format = new StringFormat { Alignment = info.AlignmentType, LineAlignment = info.LineAlignmentType })
                    {
                        g.DrawString(info.Text, f, brush, info.Rectangle, format);
                    }
                }
            }
            return new NLSmartBitmap(result, "", bitmap.Strings);
        }
    }
}
