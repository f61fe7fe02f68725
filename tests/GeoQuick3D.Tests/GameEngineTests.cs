/*
 * Drives the 3D view's GameEngine through an EngineHost that embeds it in a panel: each test
 * builds a host from a measured surface, a design surface, optional map objects, a size and an
 * offset. It then runs its checks inside host.Run, simulating presses, drags and pointer moves at
 * screen pixels. Private engine and camera state is read by field name instead of through public
 * members. Read wraps each engine or camera call and returns its value, which is why the void
 * calls below return 0 from a lambda.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Classes;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Monogame3D.Classes;
using Xunit;

namespace GeoQuick3D.Tests
{
    /// <summary>
    /// Tests of the 3D view, run through GameEngine hosted on a panel under X.
    /// Landscape 800 x 480: button i at (768, 32 + 64 i); the surface selection's items at (616, 328 + 48 i).
    /// </summary>
    public class GameEngineTests
    {
        // elevation grows with column and row: lowest at vertex 1, highest at the last one
        private static TestSurface Slope() => new TestSurface(10, (column, row) => 100 + column + row);

        /// <summary>
        /// Reads the camera's private m_Position field rather than a derived value, so pans and
        /// zooms are checked against the stored position itself.
        /// </summary>
        private static Vector3 CameraPosition(EngineHost host) => host.Read(() => EngineHost.Field<Vector3>(host.Field<Camera>("m_Camera"), "m_Position"));

        /// <summary>
        /// The direction is normalized so that a Z of -1 means looking straight down, whatever the
        /// camera's distance to its target.
        /// </summary>
        private static Vector3 Direction(EngineHost host) => host.Read(() => Vector3.Normalize(host.Field<Camera>("m_Camera").Direction));

        /// <summary>
        /// Checks the view a freshly selected Slope surface should get: the camera sits over the
        /// expected centre (550, 750) and looks straight down.
        /// </summary>
        private static void AssertStraightDownAtCentre(EngineHost host)
        {
            Vector3 position = CameraPosition(host);
            Vector3 direction = Direction(host);
            Assert.Equal(550f, position.X, 3);
            Assert.Equal(750f, position.Y, 3);
            Assert.Equal(-1f, direction.Z, 3);
        }

        [Fact]
        public void OpensEmbeddedWithTheFirstSurfacePresentSeenFromAbove()
        {
            // Both surfaces have the same shape, so only Assert.Same tells which one the engine
            // picked.
            IDesignSurface measured = Slope(), design = Slope();

            EngineHost host = new EngineHost(measured, design, x: 20, y: 10);
            host.Run(() =>
            {
                Control window = host.Read(() => host.Panel.Controls[0]);
                // The engine's window handle must match the first child of the control added to
                // the panel, which shows the engine window is embedded in that control.
                Assert.Equal(host.Read(() => host.Engine.Window.Handle), host.Read(() => window.Controls[0].Handle));
                Assert.Equal(new System.Drawing.Point(20, 10), host.Read(() => window.Location));
                Assert.Same(measured, host.Field<IDesignSurface>("m_CurrentSurface"));
                AssertStraightDownAtCentre(host);
            });

            // With no measured surface, the design surface becomes the current one.
            host = new EngineHost(null, design);
            host.Run(() => Assert.Same(design, host.Field<IDesignSurface>("m_CurrentSurface")));
        }

        [Fact]
        public void ShadesTheSurfaceByElevationAndOpensOneWithoutTriangles()
        {
            EngineHost host = new EngineHost(Slope(), null);
            host.Run(() =>
            {
                // These are the vertex and index counts expected for Slope(); the index count is
                // three per triangle, so 300 indices make 100 triangles.
                Assert.Equal(121, host.Field<int>("m_VertexCount"));
                Assert.Equal(300, host.Field<int>("m_IndexCount"));
                VertexPositionColor[] vertices = (VertexPositionColor[])EngineHost.Field<Array>(host.Field<VertexBuffer>("m_VertexBuffer"), "m_Data");
                // Elevation runs from lowest at index 0 to highest at index 120, so the lowest
                // vertex must be pure red and the highest pure blue.
                Assert.Equal(new[] { 255, 0, 0 }, new int[] { vertices[0].Color.R, vertices[0].Color.G, vertices[0].Color.B });
                Assert.Equal(new[] { 0, 0, 255 }, new int[] { vertices[120].Color.R, vertices[120].Color.G, vertices[120].Color.B });
            });

            // A surface built with no elevation function yields no triangles; the engine then
            // keeps a vertex count of zero and no vertex buffer.
            host = new EngineHost(new TestSurface(10, null), null);
            host.Run(() =>
            {
                Assert.Equal(0, host.Field<int>("m_VertexCount"));
                Assert.Null(host.Field<VertexBuffer>("m_VertexBuffer"));
            });
        }

        [Fact]
        public void PlacesOneModelPerMapObjectOfAKnownTypeAsWideAsItsWidth()
        {
            List<View3D_MapObject> objects = new List<View3D_MapObject>();
            // Widths run 3, 4, 5, 6, 7 because each object takes the list's current count. The
            // cast value 99 is not a defined type and comes last.
            foreach (View3D_MapObjectTypes type in new[] { View3D_MapObjectTypes.Design, View3D_MapObjectTypes.Observed, View3D_MapObjectTypes.Observer, View3D_MapObjectTypes.Standard, (View3D_MapObjectTypes)99 })
                objects.Add(new View3D_MapObject { X = 520, Y = 730, Z = 105, Width3D = 3 + objects.Count, ObjectType = type });

            EngineHost host = new EngineHost(Slope(), null, objects);
            host.Run(() =>
            {
                List<MapObjectModel> models = host.Field<List<MapObjectModel>>("m_MapObjectModels");
                // Only the four known types produce models, so the object of type 99 is skipped.
                Assert.Equal(4, models.Count);
                for (int i = 0; i < models.Count; i++)
                    Assert.Equal(3f + i, (Vector3.Transform(new Vector3(1, 0, 0), models[i].World) - Vector3.Transform(new Vector3(-1, 0, 0), models[i].World)).Length(), 3);
                Vector3 design = Vector3.Transform(Vector3.Zero, models[0].World);
                // The Design model's origin must land at the object's own X, Y and Z.
                Assert.Equal(new[] { 520f, 730f, 105f }, new[] { design.X, design.Y, design.Z });
            });
        }

        [Fact]
        public void ViewButtonsSwitchPanOrbitZoomRestoreAndToggles()
        {
            EngineHost host = new EngineHost(Slope(), null);
            host.Run(() =>
            {
                // Kept so the restore button can later be checked against the exact starting
                // position.
                Vector3 start = CameraPosition(host);

                // Front (selected at start): dragging right pans, the scene follows the pointer
                host.Press(300, 240, 50, 0);
                // A 50-pixel drag to the right moves the camera left by more than one unit, while
                // the direction stays straight down, so the drag panned rather than orbited.
                Assert.True(CameraPosition(host).X < start.X - 1);
                Assert.Equal(-1f, Direction(host).Z, 3);

                // Plan: dragging orbits; Plan again looks straight down
                host.Press(768, 96);
                host.Press(300, 240, 0, 50);
                // Button 1, at y = 32 + 64 × 1 = 96, switches dragging to orbit, and a vertical
                // drag tilts the view away from straight down.
                Assert.True(Direction(host).Z > -0.99f);
                host.Press(768, 96);
                Assert.Equal(-1f, Direction(host).Z, 3);
                // A second press resets the view to straight down with north (+Y) as the up
                // vector.
                Assert.Equal(1f, host.Read(() => host.Field<Camera>("m_Camera").Up.Y), 3);

                // Front4: dragging up zooms in
                float distance = host.Read(() => host.Field<Camera>("m_Camera").Direction.Length());
                host.Press(768, 160);
                host.Press(300, 240, 0, -50);
                // Button 2 (y = 160) turns dragging into zoom, and dragging up by 50 pixels
                // shortens that distance.
                Assert.True(host.Read(() => host.Field<Camera>("m_Camera").Direction.Length()) < distance - 1);

                // Right: back to the view as the surface was selected
                host.Press(768, 224);
                Vector3 restored = CameraPosition(host);
                // Button 3 (y = 224) must restore the start position exactly, not just
                // approximately.
                Assert.Equal(new[] { start.X, start.Y, start.Z }, new[] { restored.X, restored.Y, restored.Z });

                // Front3 and Front2: wireframe and map objects off
                host.Press(768, 288);
                host.Press(768, 352);
                // Buttons 4 and 5 (y = 288 and 352) each flip their flag, which ends false.
                Assert.False(host.Field<bool>("m_ShowWireframe"));
                Assert.False(host.Field<bool>("m_ShowMapObjects"));
            });
        }

        [Fact]
        public void CameraZoomStopsShortOfTheTopKeepsTheBottomInViewAndPansTheSceneWithThePointer()
        {
            EngineHost host = new EngineHost(Slope(), null);
            host.Run(() =>
            {
                Camera camera = host.Field<Camera>("m_Camera");
                Vector3 start = CameraPosition(host);

                // the slope's top is at 120, its bottom at 100
                host.Read(() => { camera.Zoom(1e6f); return 0; });
                Vector3 near = CameraPosition(host);
                Assert.InRange(near.Z, 120.5f, start.Z - 1);

                host.Read(() => { camera.Zoom(-1000f); return 0; });
                // After zooming far out, the far plane must still reach the surface's bottom at
                // 100, that is, at least the camera's height above it.
                Assert.True(host.Read(() => EngineHost.Field<float>(camera, "m_FarPlane")) >= CameraPosition(host).Z - 100);

                // seen from above with north up: the scene moves right and down, so the camera left and north
                Vector3 before = CameraPosition(host);
                host.Read(() => { camera.PanHorizontally(10); camera.PanVertically(10); return 0; });
                Vector3 after = CameraPosition(host);
                // Panning by 10 in each direction moves the camera 10 units toward −X and +Y, so
                // the scene moves right and down.
                Assert.Equal(before.X - 10, after.X, 3);
                Assert.Equal(before.Y + 10, after.Y, 3);
            });
        }

        [Fact]
        public void SurfaceSelectionPicksAPresentSurfaceIgnoresAGreyedOneAndClosesOutside()
        {
            IDesignSurface design = Slope();

            EngineHost host = new EngineHost(Slope(), design);
            host.Run(() =>
            {
                // Button 6 (y = 416) opens the surface selection, which here holds three items.
                host.Press(768, 416);
                Assert.Equal(3, host.Field<UIDesignerComponent>("m_SurfaceSelection").Textures.Count);

                // no second surface: its item is greyed and takes no click
                host.Press(616, 424);
                Assert.NotNull(host.Field<UIDesignerComponent>("m_SurfaceSelection"));
                Assert.Equal(0, host.Field<int>("m_SelectedSurfaceIndex"));

                // y = 376 is item 1; picking it closes the selection, makes the design surface
                // current and resets the view from above.
                host.Press(616, 376);
                Assert.Null(host.Field<UIDesignerComponent>("m_SurfaceSelection"));
                Assert.Same(design, host.Field<IDesignSurface>("m_CurrentSurface"));
                AssertStraightDownAtCentre(host);

                host.Press(768, 416);
                // A press outside the selection closes it without changing the current surface.
                host.Press(200, 200);
                Assert.Null(host.Field<UIDesignerComponent>("m_SurfaceSelection"));
                Assert.Same(design, host.Field<IDesignSurface>("m_CurrentSurface"));
            });
        }

        [Fact]
        public void CursorFollowsThePointer()
        {
            EngineHost host = new EngineHost(Slope(), null);
            host.Run(() =>
            {
                host.MoveTo(123, 234);
                Vector2 cursor = host.Field<Vector2>("m_CursorPosition");
                // The cursor is stored in the same pixel coordinates as the pointer, unscaled.
                Assert.Equal(new[] { 123f, 234f }, new[] { cursor.X, cursor.Y });
            });
        }

        [Fact]
        public void PortraitPutsTheButtonsInARowAlongTheTopAndTheSelectionUnderThem()
        {
            EngineHost host = new EngineHost(Slope(), Slope(), width: 480, height: 800);
            host.Run(() =>
            {
                List<UIDesignerComponent.MyTuple<Texture2D, Rectangle, string, bool, Texture2D>> buttons = host.Field<UIDesignerComponent>("m_ViewButtons").Textures;
                for (int i = 0; i < buttons.Count; i++)
                    Assert.Equal(new[] { 69 * i, 0, 69 }, new[] { buttons[i].Item2.X, buttons[i].Item2.Y, buttons[i].Item2.Width });

                // x = 6 × 69 + 30 = 444 falls inside button 6, which opens the surface selection.
                host.Press(6 * 69 + 30, 30);
                Rectangle first = host.Field<UIDesignerComponent>("m_SurfaceSelection").Textures[0].Item2;
                // The selection is right-aligned one pixel from the edge (x = 479 − width) and
                // starts at y = 69, just below the button row.
                Assert.Equal(new[] { 480 - 1 - first.Width, 69 }, new[] { first.X, first.Y });
            });
        }

        [Fact]
        public void HostCallsKeepTheLocationAndDestroyTheWindow()
        {
            NLLocation location = new NLLocation(510, 720, 100);

            EngineHost host = new EngineHost(Slope(), null);
            host.Run(() =>
            {
                host.Read(() => { host.Engine.EnsureWindowOnTop(); host.Engine.SetCurrentMapLocation(location); return 0; });
                // The engine keeps the same location instance it was given, not a copy.
                Assert.Same(location, host.Field<NLLocation>("m_CurrentMapLocation"));

                // Destroying the window removes its control from the panel, leaving the panel
                // empty.
                Assert.Equal(0, host.Read(() => { host.Engine.DestroyWindow(); return host.Panel.Controls.Count; }));
            });
        }
    }
}
