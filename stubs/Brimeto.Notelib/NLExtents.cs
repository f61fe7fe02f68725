// Stand-in replacement for Brimeto.Notelib (the maker's shared library, not available): only the members GeoQuick3D calls.
namespace Brimeto.Notelib.Units
{
    public class NLExtents
    {
        public NLExtents(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; }
        public double Right { get; }
        public double Top { get; }
        public double Bottom { get; }
        public double Width => Right - Left;
        public double Height => Top - Bottom;
    }
}
