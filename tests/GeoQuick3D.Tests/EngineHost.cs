/*
 * Test support for running the 3D engine end to end. TestSurface supplies a regular grid surface,
 * and EngineHost places a GameEngine on a form's panel and runs it on the calling thread. Run
 * starts a script on a second thread; when the script ends, that thread asks the engine's thread
 * to close the engine, and Run then rethrows any exception the script raised. Scripts move the
 * real screen pointer through the external xdotool program. They read engine state through Read
 * and Field, which call Invoke on the panel. Test parallelization is off for the assembly, so no
 * two hosts drive the pointer at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using Brimeto.Notelib;
using Brimeto.Notelib.Units;
using Brimeto.SCS900.Framework.Application;
using Brimeto.SCS900.Framework.Classes;
using Brimeto.SCS900.Framework.Converters;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Monogame3D;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace GeoQuick3D.Tests
{
    /// <summary>
    /// A surface of n x n cells, 10 m each, from x 500 and y 700, with the elevation of a formula;
    /// without triangles when the formula is null.
    /// </summary>
    public class TestSurface : IDesignSurface
    {
        public readonly int Cells;
        private readonly Func<double, double, double> m_Elevation;

        public TestSurface(int cells, Func<double, double, double> elevation)
        {
            Cells = cells;
            m_Elevation = elevation;
        }

        public void GetTriangles(out Dictionary<uint, NLLocation> vertices, out List<ushort> indices, out NLExtents extents)
        {
            // Extents are given even without a formula. For example, with Cells 4 they run left
            // 500, right 540, bottom 700 and top 740, so Width and Height are both 40.
            extents = new NLExtents(500, 700 + Cells * 10, 500 + Cells * 10, 700);
            vertices = null;
            indices = null;
            if (m_Elevation == null)
                return;

            // Vertex keys run from 1 to (Cells+1)^2, row by row. With Cells 2, row 1 and column 2
            // give key 1*3+2+1 = 6 at (520, 710). The formula receives the column and row indices,
            // not metres.
            vertices = new Dictionary<uint, NLLocation>();
            indices = new List<ushort>();
            for (int row = 0; row <= Cells; row++)
                for (int column = 0; column <= Cells; column++)
                    vertices.Add((uint)(row * (Cells + 1) + column + 1), new NLLocation(500 + column * 10, 700 + row * 10, m_Elevation(column, row)));
            for (int row = 0; row < Cells; row++)
                for (int column = 0; column < Cells; column++)
                {
                    // Each cell gets a single triangle: its corner, the next vertex in the row,
                    // and the vertex one row up. With Cells 2, the cell at row 0, column 0 gives
                    // 1, 2, 4. The keys are cast to ushort, so (Cells+1)^2 must stay at or below
                    // 65535.
                    ushort corner = (ushort)(row * (Cells + 1) + column + 1);
                    indices.AddRange(new ushort[] { corner, (ushort)(corner + 1), (ushort)(corner + Cells + 1) });
                }
        }

        public void GetMinMaxElev(out double minElev, out double maxElev)
        {
            // Both values keep the undefined marker when there is no formula. Otherwise they come
            // from the corners (0,0) and (Cells,Cells), which are the true extremes only when the
            // formula grows with both column and row.
            minElev = maxElev = -9.99e+27;
            if (m_Elevation == null)
                return;
            minElev = m_Elevation(0, 0);
            maxElev = m_Elevation(Cells, Cells);
        }
    }

    /// <summary>
    /// Hosts GameEngine on a panel of a form, as the example does, and runs it while a script
    /// on another thread moves the real pointer with xdotool and reads the engine's state.
    /// </summary>
    public class EngineHost : IApplication, IApplicationLogger
    {
        public readonly Form Form;
        public readonly Panel Panel;
        public readonly GameEngine Engine;

        public EngineHost(IDesignSurface measured, IDesignSurface design, List<View3D_MapObject> mapObjects = null, int width = 800, int height = 480, int x = 0, int y = 0)
        {
            // The client area is enlarged by the offset x, y so that a view placed at that offset
            // still fits. The form sits at the screen origin.
            Form = new Form { ClientSize = new System.Drawing.Size(width + x, height + y), StartPosition = FormStartPosition.Manual, Location = new System.Drawing.Point(0, 0) };
            Panel = new Panel { Dock = DockStyle.Fill };
            Form.Controls.Add(Panel);
            Form.Show();
            // This host serves as both the application and the logger.
            Engine = new GameEngine(this, this, measured, design, null, GridCoordinate.Easting_SW, mapObjects, Panel, x, y, width, height, 64, false);
        }

        /// <summary>Runs the engine until the script ends; the script's failure is the test's.</summary>
        public void Run(Action script)
        {
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    // The pause gives the engine time to start before the script acts.
                    Wait();
                    script();
                }
                catch (Exception e)
                {
                    failure = e;
                }
                finally
                {
                    // BeginInvoke does not wait on the engine's thread. Because it sits in
                    // finally, the close request is posted even when the script throws.
                    Panel.BeginInvoke(new Action(Engine.Close));
                }
            });
            thread.Start();
            // The engine runs on the calling thread. The form is disposed only after the script
            // thread has finished.
            Engine.Run();
            thread.Join();
            Form.Dispose();
            if (failure != null)
                throw new Exception("script failed", failure);
        }

        public static void Wait(int milliseconds = 300) => Thread.Sleep(milliseconds);

        /// <summary>A value computed on the engine's thread.</summary>
        public T Read<T>(Func<T> read) => (T)Panel.Invoke(read);

        /// <summary>
        /// Reads a private instance field of GameEngine on the engine's thread. A misspelt name
        /// makes GetField return null, and the read then throws.
        /// </summary>
        public T Field<T>(string name) => Read(() => (T)typeof(GameEngine).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Engine));

        /// <summary>
        /// Reads on the calling thread, with no marshalling. It finds only fields declared on the
        /// owner's runtime type, not private fields of its base types.
        /// </summary>
        public static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        /// <summary>Left button down at a point of the view, moved through the offsets, then up.</summary>
        public void Press(int x, int y, params int[] moves)
        {
            // xdotool works in screen coordinates, so the panel point is converted on the engine's
            // thread.
            System.Drawing.Point p = Read(() => Panel.PointToScreen(new System.Drawing.Point(x, y)));
            Xdotool($"mousemove {p.X} {p.Y}");
            Xdotool("mousedown 1");
            // Moves are x,y pairs of offsets from the press point, not from the previous move. A
            // trailing unpaired value is ignored. Press(100, 100, 20, 0, 40, 0) visits +20 and
            // then +40 to the right.
            for (int i = 0; i + 1 < moves.Length; i += 2)
                Xdotool($"mousemove {p.X + moves[i]} {p.Y + moves[i + 1]}");
            Xdotool("mouseup 1");
        }

        public void MoveTo(int x, int y)
        {
            System.Drawing.Point p = Read(() => Panel.PointToScreen(new System.Drawing.Point(x, y)));
            Xdotool($"mousemove {p.X} {p.Y}");
        }

        private static void Xdotool(string arguments)
        {
            // xdotool must be found on the path, or Process.Start throws. Every call waits for the
            // process to exit and then 300 ms, so the engine's frames can read the new pointer
            // state.
            using (Process process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }))
                process.WaitForExit();
            Wait();
        }
    }
}
