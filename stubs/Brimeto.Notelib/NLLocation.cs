// Stand-in replacement for Brimeto.Notelib (the maker's shared library, not available): only the members GeoQuick3D calls.
using System;

namespace Brimeto.Notelib
{
    public class NLLocation
    {
        public double x;
        public double y;
        public double z;

        public NLLocation(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public NLLocation(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public void Inverse(NLLocation to, out double distance, out double dX, out double dY, out double dZ)
        {
            dX = to.x - x;
            dY = to.y - y;
            dZ = to.z - z;
            distance = Math.Sqrt(dX * dX + dY * dY);
        }
    }
}
