/*
 * Shows a window filled by one docked panel, builds two grid surfaces whose elevations come from
 * formulas, and hands both to a GameEngine with four map objects and that panel. The window size
 * comes from the first two arguments when at least two are given, otherwise 800 x 480. Both
 * surfaces cover the same 100 x 100 square, easting 1000 to 1100 and northing 2000 to 2100, and
 * every map object lies inside it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Brimeto.Notelib;
using Brimeto.Notelib.Units;
using Brimeto.SCS900.Framework.Application;
using Brimeto.SCS900.Framework.Classes;
using Brimeto.SCS900.Framework.Converters;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Monogame3D;

namespace GeoQuick3D.Example
{
    /// <summary>
    /// The host's part: a form whose panel shows the 3D view of two surfaces made from a formula.
    /// Usage: GeoQuick3D.Example.exe [width height]
    /// </summary>
    public static class Program
    {
        private class Host : IApplication, IApplicationLogger
        {
        }

        /// <summary>
        /// A square grid of 20 x 20 cells, 5 m each, with elevations from a formula.
        /// </summary>
        private class GridSurface : IDesignSurface
        {
            /// <summary>
            /// 20 cells of 5 give a 100-wide square with 21 x 21 = 441 vertices; vertex numbers are
            /// cast to ushort, so (Cells + 1) squared plus one must stay within 65535.
            /// </summary>
            private const int Cells = 20;
            private const double CellSize = 5.0;

            private Func<double, double, double> m_Elevation;

            public GridSurface(Func<double, double, double> elevation)
            {
                m_Elevation = elevation;
            }

            public void GetTriangles(out Dictionary<uint, NLLocation> vertices, out List<ushort> indices, out NLExtents extents)
            {
                vertices = new Dictionary<uint, NLLocation>();
                indices = new List<ushort>();

                for (int row = 0; row <= Cells; row++)
                {
                    for (int column = 0; column <= Cells; column++)
                    {
                        double x = 1000.0 + column * CellSize;
                        double y = 2000.0 + row * CellSize;
                        // Keys run row by row from 1 as row * 21 + column + 1, so row 0 column 0
                        // is 1, row 1 column 0 is 22 and the last is 441. The formula gets x and y
                        // relative to the grid center (1050, 2050): at row 10, column 10 it sees
                        // (0, 0), where the hill gives 120.
                        vertices.Add((uint)(row * (Cells + 1) + column + 1), new NLLocation(x, y, m_Elevation(x - 1050.0, y - 2050.0)));
                    }
                }

                for (int row = 0; row < Cells; row++)
                {
                    for (int column = 0; column < Cells; column++)
                    {
                        ushort corner = (ushort)(row * (Cells + 1) + column + 1);
                        ushort above = (ushort)(corner + Cells + 1);
                        // Two triangles per cell from its two lower corners and the two above,
                        // using the 1-based keys: row 0, column 0 gives (1, 2, 22) and (2, 23,
                        // 22).
                        indices.AddRange(new ushort[] { corner, (ushort)(corner + 1), above, (ushort)(corner + 1), (ushort)(above + 1), above });
                    }
                }

                // The values are 1000, 2100, 1100 and 2000: smallest x, largest y, largest x and
                // smallest y, in that order.
                extents = new NLExtents(1000.0, 2000.0 + Cells * CellSize, 1000.0 + Cells * CellSize, 2000.0);
            }

            public void GetMinMaxElev(out double minElev, out double maxElev)
            {
                // Rebuilds every vertex on each call just to scan z; starting from MaxValue and
                // MinValue lets the first vertex set both. The hill gives about 100.04 at the
                // corners and 120 at the center.
                GetTriangles(out Dictionary<uint, NLLocation> vertices, out List<ushort> indices, out NLExtents extents);

                minElev = double.MaxValue;
                maxElev = double.MinValue;
                foreach (NLLocation location in vertices.Values)
                {
                    minElev = Math.Min(minElev, location.z);
                    maxElev = Math.Max(maxElev, location.z);
                }
            }
        }

        [STAThread]
        public static void Main(string[] args)
        {
            // A single argument is ignored and both defaults are used; a non-numeric argument
            // makes int.Parse throw.
            int width = args.Length >= 2 ? int.Parse(args[0]) : 800;
            int height = args.Length >= 2 ? int.Parse(args[1]) : 480;

            Form form = new Form { Text = "GeoQuick3D", ClientSize = new System.Drawing.Size(width, height) };
            Panel panel = new Panel { Dock = DockStyle.Fill };
            form.Controls.Add(panel);
            form.Show();

            // measured: a hill; design: a slope; no second surface
            IDesignSurface measured = new GridSurface((x, y) => 100.0 + 20.0 * Math.Exp(-(x * x + y * y) / 800.0));
            // Relative x runs from -50 at the west edge to 50 at the east, so this slope rises
            // from 90 to 110.
            IDesignSurface design = new GridSurface((x, y) => 100.0 + 0.2 * x);

            List<View3D_MapObject> mapObjects = new List<View3D_MapObject>
            {
                new View3D_MapObject { X = 1030, Y = 2030, Z = 105, Width3D = 4, ObjectType = View3D_MapObjectTypes.Observed },
                new View3D_MapObject { X = 1070, Y = 2030, Z = 105, Width3D = 4, ObjectType = View3D_MapObjectTypes.Design },
                new View3D_MapObject { X = 1050, Y = 2050, Z = 120, Width3D = 4, ObjectType = View3D_MapObjectTypes.Observer },
                new View3D_MapObject { X = 1050, Y = 2080, Z = 102, Width3D = 4, ObjectType = View3D_MapObjectTypes.Standard },
            };

            Host host = new Host();
            GameEngine engine = new GameEngine(host, host, measured, design, null, GridCoordinate.Easting_SW, mapObjects, panel, 0, 0, panel.Width, panel.Height, 64, false);
            form.FormClosed += (sender, e) => engine.Close();

            engine.Run();
        }
    }
}
