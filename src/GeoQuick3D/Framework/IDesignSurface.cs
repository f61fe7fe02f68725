using System.Collections.Generic;

using Brimeto.Notelib;
using Brimeto.Notelib.Units;

namespace Brimeto.SCS900.Framework.Data
{
    /// <summary>
    /// A triangulated surface shown by the 3D view.
    /// </summary>
    public interface IDesignSurface
    {
        /// <summary>
        /// Gives the triangles of the surface. Vertex keys run 1..N; indices are triples of vertex keys
        /// (1-based). Null vertices or indices mean a surface without triangles.
        /// </summary>
        void GetTriangles(out Dictionary<uint, NLLocation> vertices, out List<ushort> indices, out NLExtents extents);

        /// <summary>
        /// Gives the lowest and highest elevation of the surface; both are -9.99e+27 when undefined.
        /// </summary>
        void GetMinMaxElev(out double minElev, out double maxElev);
    }
}
