/*
 * Shows up to three triangulated elevation surfaces in a MonoGame 3D view embedded in a Windows
 * Forms control, each drawn as elevation-coloured triangles with an optional black wireframe,
 * together with model markers for map objects and an overlay of view buttons. The constructor
 * stores the surfaces and sizes, reparents the game window and hooks the Windows gesture messages;
 * Initialize then triggers LoadContent through base.Initialize, which builds the textures, the
 * button bars, the map-object models and one SurfaceData per non-null surface before selecting the
 * first available surface. SelectSurface points the shared buffer fields and a new camera at the
 * chosen surface's precomputed data through UpdateSurfaceView. Each frame, Update turns zoom
 * gestures recorded by the window hook, and mouse drags, into camera pans, zooms and orbits. Draw
 * then renders the surface, the wireframe, the map objects, the buttons, an offscreen-rendered
 * pole model and the cursor.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Imaging;

using Brimeto.Notelib;
using Brimeto.Notelib.Units;

using Brimeto.SCS900.Monogame3D.Classes;
using Brimeto.SCS900.Monogame3D.InputUtilities;
using Brimeto.SCS900.Framework.Classes;
using Brimeto.SCS900.Framework.Converters;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Application;

using System.Runtime.InteropServices;
using System.Windows.Forms;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Resources.Strings;

using Color = System.Drawing.Color;
using Point = Microsoft.Xna.Framework.Point;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;
#endregion

namespace Brimeto.SCS900.Monogame3D
{
	/// <summary>
	/// This is the main type for the 3D view
	/// </summary>
    public class GameEngine : Game
    {

        #region Declarations

        #region Constants
        protected int m_MinTouchError = 10;

        /// <summary>
        /// Minimum change in the zoom gesture's distance argument, between the last applied value
        /// and the current one, before Update applies another zoom step; with 20, a change from 200
        /// to 215 is ignored while 200 to 225 is applied.
        /// </summary>
        protected int m_MinZoomError = 20;

        private const int DefaultBackBufferWidth = 1280;
        private const int DefaultBackBufferHeight = 720;

        //Windows touch API: zoom gesture id and gesture begin/end flags
        private const int GestureIdZoom = 3;
        private const int GestureFlagBegin = 1;
        private const int GestureFlagEnd = 4;

        //elevation value used for undefined min/max elevations
        private const double InvalidElevation = -9.99e+27;

        /// <summary>
        /// Fill colour passed to the resize and pressed-image helpers in LoadButtonTextures, so the
        /// normal and pressed button textures share the same background.
        /// </summary>
        private static System.Drawing.Color s_ButtonBackgroundColor = System.Drawing.Color.FromArgb(229, 229, 229);
        #endregion

        #region Fields

        #region XNA Objects

        /// <summary>
        /// Created anew in UpdateSurfaceView on each surface selection and null before that; Draw
        /// and ScreenToSurface use it without a check, so they rely on LoadContent having already
        /// run SelectSurface.
        /// </summary>
        private Camera m_Camera;

        //graphics
        private GraphicsDeviceManager m_Graphics;
        /// <summary>
        /// Used only at the end of Draw, to composite the offscreen render target and the cursor
        /// over the 3D scene.
        /// </summary>
        private SpriteBatch m_SpriteBatch;
        /// <summary>
        /// Built in Initialize with the back buffer size given for both of its size pairs, and
        /// handed to every UIDesignerComponent created here.
        /// </summary>
        private ResolutionRenderer m_ResolutionRenderer;

        //number of vertices of the current surface
        private int m_VertexCount;

        //number of indices of the current surface
        private int m_IndexCount;

        /// <summary>
        /// These fields reference the buffers of the currently selected SurfaceData.
        /// CreateVertexBuffers and CreateIndexBuffers also write them while a SurfaceData is being
        /// built, and UpdateSurfaceView then replaces them. The SurfaceData objects own and dispose
        /// the buffers, so these fields are never disposed directly.
        /// </summary>
        private VertexBuffer m_VertexBuffer;
        private IndexBuffer m_IndexBuffer;

        /// <summary>
        /// Wireframe counterparts of the surface buffers, with the same lifetime: the same
        /// positions and indices but every vertex coloured black, drawn in a second pass while
        /// m_ShowWireframe is set.
        /// </summary>
        private VertexBuffer m_WireframeVertexBuffer;
        private IndexBuffer m_WireframeIndexBuffer;

        /// <summary>
        /// Offsets in the observed model's own units. CreateMapObjectModels multiplies them by the
        /// model's scale and subtracts them from the object position in X and Y, so the shift grows
        /// and shrinks with the placed model.
        /// </summary>
        private float m_ObservedOffsetX = 9.1f;
        private float m_ObservedOffsetY = 5.3f;

        //variables holds minimum and maximum elevations of elevation map
        private double m_MinElevation;
        /// <summary>
        /// Together with m_MinElevation this is shared state rather than per-surface data:
        /// CreateSurfaceData sets both before CreateVertexBuffers reads them for the colour ramp,
        /// and UpdateSurfaceView reloads them from the selected SurfaceData to place the camera and
        /// the top and bottom points.
        /// </summary>
        private double m_MaxElevation;

        private KeyboardState m_KeyboardState;

        //effect for shaded design surfaces
        private BasicEffect m_SurfaceEffect;
        //effect for doing wireframe on design surfaces
        private BasicEffect m_WireframeEffect;
        
        //handle on form created by MonoGame
        private IntPtr m_WindowHandle;

        //handle on form container created by MonoGame
        private IntPtr m_ContainerHandle;

        /// <summary>
        /// Latest mouse position seen by Update; Draw centres the cursor texture on it.
        /// </summary>
        private Vector2 m_CursorPosition;

        /// <summary>
        /// Created in Initialize before base.Initialize so that LoadContent, which base.Initialize
        /// triggers, can call its LoadContent; Update polls it first in every frame.
        /// </summary>
        private InputHelper m_InputHelper;

        private IApplicationLogger m_Logger;

        private GridCoordinate m_GridCoordinate;

        private Control m_ParentControl;

        /// <summary>
        /// Only tested for null in the constructor, where it decides whether the game window's
        /// container is reparented into the parent control.
        /// </summary>
        private IApplication m_Application;
        /// <summary>
        /// The surface being displayed, set by SelectSurface to one of the three below; while it is
        /// null, ScreenToSurface returns false.
        /// </summary>
        private IDesignSurface m_CurrentSurface;
        /// <summary>
        /// Selection indices 0, 1 and 2 correspond to the measured, primary and secondary surface;
        /// any of them may be null, which grays out its entry in the surface list.
        /// </summary>
        private IDesignSurface m_MeasuredSurface;
        private IDesignSurface m_PrimarySurface;
        private IDesignSurface m_SecondarySurface;

        /// <summary>
        /// Camera target: the centre of the surface extents in X and Y with the mean vertex
        /// elevation as Z, or zero Z when no buffers exist; ScreenToSurface also passes its
        /// projection plane through this point.
        /// </summary>
        private Vector3 m_SurfaceCenter;
        /// <summary>
        /// Points above and below the surface centre at the maximum and minimum elevation, passed
        /// to the Camera constructor.
        /// </summary>
        private Vector3 m_SurfaceTop;
        private Vector3 m_SurfaceBottom;

        //cursor drawn on 3D view
        private Texture2D m_CursorTexture;

        //texture for front view button
        private Texture2D m_FrontTexture;
        //selected texture for front view button
        private Texture2D m_FrontSelectedTexture;
        //texture for right view button
        private Texture2D m_RightTexture;
        //selected texture for right view button
        private Texture2D m_RightSelectedTexture;
        //texture for plan view button
        private Texture2D m_PlanTexture;
        //selected texture for plan view button
        private Texture2D m_PlanSelectedTexture;
        //texture for front1 view button
        private Texture2D m_Front1Texture;
        //selected texture for front1 view button
        private Texture2D m_Front1SelectedTexture;
        //texture for front2 view button
        private Texture2D m_Front2Texture;
        //selected texture for front2 view button
        private Texture2D m_Front2SelectedTexture;
        //texture for front3 view button
        private Texture2D m_Front3Texture;
        //selected texture for front3 view button
        private Texture2D m_Front3SelectedTexture;
        //texture for front4 view button
        private Texture2D m_Front4Texture;
        //selected texture for front4 view button
        private Texture2D m_Front4SelectedTexture;
        //texture for surface selection button
        private Texture2D m_SurfaceSelectionTexture;
        //textures for measured surface item
        private Texture2D m_MeasuredCheckedTexture;
        private Texture2D m_MeasuredUncheckedTexture;
        private Texture2D m_MeasuredCheckedSelectedTexture;
        private Texture2D m_MeasuredUncheckedSelectedTexture;
        private Texture2D m_MeasuredGrayoutTexture;
        //textures for design surface item
        private Texture2D m_PrimaryCheckedTexture;
        private Texture2D m_PrimaryUncheckedTexture;
        private Texture2D m_PrimaryCheckedSelectedTexture;
        private Texture2D m_PrimaryUncheckedSelectedTexture;
        private Texture2D m_PrimaryGrayoutTexture;
        //textures for second surface item
        private Texture2D m_SecondaryCheckedTexture;
        private Texture2D m_SecondaryUncheckedTexture;
        private Texture2D m_SecondaryCheckedSelectedTexture;
        private Texture2D m_SecondaryUncheckedSelectedTexture;
        private Texture2D m_SecondaryGrayoutTexture;

        /// <summary>
        /// Bar of seven view buttons, created in LoadContent and registered in Components.
        /// </summary>
        private UIDesignerComponent m_ViewButtons;
        /// <summary>
        /// Drop-down list of the three surfaces; it is non-null only while open, is created by the
        /// seventh view button and is torn down in CloseSurfaceSelection.
        /// </summary>
        private UIDesignerComponent m_SurfaceSelection;

        /// <summary>
        /// Gates all mouse handling in Update; the constructor sets it to true.
        /// </summary>
        private bool m_IsInputEnabled;

        /// <summary>
        /// Set in the constructor from the digitizer metric; while it is false, Update ignores the
        /// zoom state entirely.
        /// </summary>
        private bool m_IsTouchSupported;

        /// <summary>
        /// Toggled by view button 4; Draw runs the black wireframe pass only while it is set.
        /// </summary>
        private bool m_ShowWireframe;
        
        /// <summary>
        /// Toggled by view button 5; Draw skips every map-object model while it is false.
        /// </summary>
        private bool m_ShowMapObjects;

        /// <summary>
        /// 0 for the measured, 1 for the primary and 2 for the secondary surface; it chooses the
        /// current surface in SelectSurface and decides which list entry is shown checked.
        /// </summary>
        private int m_SelectedSurfaceIndex;

        /// <summary>
        /// Map objects as passed in; LoadContent turns them into m_MapObjectModels once the models
        /// are loaded. The list may be null, and then no models are drawn.
        /// </summary>
        private List<View3D_MapObject> m_MapObjects;
        /// <summary>
        /// One entry per map object of a known type, pairing a shared model with a precomputed
        /// world matrix.
        /// </summary>
        private List<MapObjectModel> m_MapObjectModels;

        /// <summary>
        /// m_ObservedModel, m_ObjectMarkerModel, m_PoleModel and m_DartModel are placed per map
        /// object by CreateMapObjectModels; m_StandardPoleModel is only drawn into the offscreen
        /// target by Draw.
        /// </summary>
        private Model m_ObservedModel;

        private Model m_ObjectMarkerModel;

        private Model m_PoleModel;

        private Model m_StandardPoleModel;

        private Model m_DartModel;

        /// <summary>
        /// Small render target sized in Initialize. Draw renders the standard pole model into it
        /// each frame before copying part of it to the bottom of the back buffer.
        /// </summary>
        private RenderTarget2D m_OffscreenTarget;

        /// <summary>
        /// Side length in pixels of each square view button; it starts as the toolbar button width
        /// and is recomputed in portrait so that seven buttons reach across the whole width.
        /// </summary>
        private int m_ButtonSize;

        #endregion

        /// <summary>
        /// True when the requested height exceeds the width. It selects the portrait button row, a
        /// smaller button image scale, another surface-selection image and the portrait placement
        /// of the offscreen image.
        /// </summary>
        private bool m_IsPortrait;

        /// <summary>
        /// Written by ProcessGesture from the window hook and read by Update, so a zoom gesture
        /// reaches the camera only in the next frame.
        /// </summary>
        private bool m_IsZooming;
        /// <summary>
        /// m_ZoomDistance is the latest gesture argument and m_PreviousZoomDistance the value at
        /// which the last zoom step was applied; Update compares the two to decide whether another
        /// step is due, and both return to 0 when the gesture ends.
        /// </summary>
        private int m_PreviousZoomDistance;
        private int m_ZoomDistance;

        private bool m_MouseFlag;

        // Game Data
        private NLLocation m_CurrentMapLocation;

        /// <summary>
        /// Per-surface data precomputed once in LoadContent; the buffers inside are owned here and
        /// disposed in UnloadContent.
        /// </summary>
        private SurfaceData m_MeasuredSurfaceData;

        private SurfaceData m_PrimarySurfaceData;

        private SurfaceData m_SecondarySurfaceData;

        /// <summary>
        /// References whichever of the three is selected and is never disposed through this field.
        /// </summary>
        private SurfaceData m_CurrentSurfaceData;

        /// <summary>
        /// Set when an entry of the open surface list is clicked, and cleared when the list is
        /// built or closed.
        /// </summary>
        private bool m_IsSurfaceSelectionActive;

        #endregion

        #region MouseState

        //last mouse position while left button is held
        private Vector2? m_MouseDownPos;

        //state for mouse for calculating dragging orbit
        private Vector2? m_OrbitMousePos;

        /// <summary>
        /// Gesture positions in client coordinates: the latest point, where the zoom began, the
        /// point of the previous message, the current point and the midpoint of the last two.
        /// Update projects m_GestureStartPoint onto the surface while zooming.
        /// </summary>
        Point m_GesturePoint = new Point(0, 0);
        Point m_GestureStartPoint = new Point(0, 0);
        Point m_GesturePreviousPoint = new Point(0, 0);
        Point m_GestureCurrentPoint = new Point(0, 0);
        Point m_GestureCenterPoint = new Point(0, 0);
        #endregion
        #endregion


        #region Construction / Initialization / Unload

        //runs once when the game first starts
        public GameEngine(IApplication application, IApplicationLogger logger, IDesignSurface mesuredSurface, IDesignSurface primarySurface, IDesignSurface secondarySurface, GridCoordinate gridCoordinate, List<View3D_MapObject> mapObjects, Control parentControl, int x, int y, int width, int height, int mapToolbarButtonWidth, Boolean bAddTitleHeight)
		{
            // Only inputs and window setup are handled here. No graphics resources can exist yet,
            // so textures, models and surface buffers are created later in LoadContent.
            m_GridCoordinate = gridCoordinate;

            m_Application = application;

            m_MapObjects = mapObjects;
            m_MeasuredSurface = mesuredSurface;

            m_PrimarySurface = primarySurface;
            m_SecondarySurface = secondarySurface;

            // Starts on the first non-null surface in the order measured, primary, secondary. With
            // all three null it falls back to 0, and LoadContent then selects a null surface,
            // which leaves a default camera 100 units above the origin.
            if (m_MeasuredSurface != null)
                m_SelectedSurfaceIndex = 0;
            else if (m_PrimarySurface != null)
                m_SelectedSurfaceIndex = 1;
            else if (m_SecondarySurface != null)
                m_SelectedSurfaceIndex = 2;
            else
                m_SelectedSurfaceIndex = 0;

            m_ParentControl = parentControl;

            m_ButtonSize = mapToolbarButtonWidth;

            m_Logger = logger;

            m_VertexCount = 0;

            m_IndexCount = 0;

            m_ShowWireframe = true;

            m_ShowMapObjects = true;

            m_IsInputEnabled = true;

            // The GraphicsDeviceManager is created in the constructor so the preferred back buffer
            // size set below is in place when the device is created.
            m_Graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Resources";
            Content.ContentAssembly = GetType().Assembly;
            m_Graphics.PreferredBackBufferWidth = width;
            // The back buffer is 27 pixels taller than the requested height when bAddTitleHeight
            // is set; m_IsPortrait below still compares the unadjusted height.
            m_Graphics.PreferredBackBufferHeight = height + ((bAddTitleHeight) ? 27 : 0);

            m_IsPortrait = (height > width);
            // Example: a 480 by 800 view gives 480 / 7.0 = 68.57, truncated to 68 plus 1, so
            // 69-pixel buttons, and seven of them cover 483 pixels.
            if (m_IsPortrait)
                m_ButtonSize = (int)(m_Graphics.PreferredBackBufferWidth / 7.0) + 1;

            Window.IsBorderless = true;

            // The window handle identifies the game form for the message hooks below; its parent
            // is the container window that EnsureWindowOnTop and DestroyWindow act on.
            m_WindowHandle = Window.Handle;

            m_ContainerHandle = Brimeto.Notelib.NLWinAPI.GetParent(m_WindowHandle);

            Window.Position = new Point(x, y);

            //WM_GESTURENOTIFY
            NLWndProcHooker.HookWndProc(m_WindowHandle, new NLWndProcHooker.WndProcCallback(OnGestureNotify), 0x011A);
            //WM_GESTURE
            NLWndProcHooker.HookWndProc(m_WindowHandle, new NLWndProcHooker.WndProcCallback(OnGesture), 0x0119);

            // When an application is given, the container window becomes a child of the parent
            // control, so the 3D view is embedded in that control rather than standing as its own
            // top-level window.
            if (m_Application != null)
                NLWinAPI.SetParent(m_ContainerHandle, parentControl.Handle);

            // Set before the digitizer check, so mouse input is reported as touch points whether
            // or not a digitizer is present.
            TouchPanel.EnableMouseTouchPoint = true;

            m_IsTouchSupported = false;

            int metrics = NLWinAPI.GetSystemMetrics(NLWinAPI.SystemMetricFlags.SM_DIGITIZER);
            // When bit 0 of the digitizer metric is clear, the constructor returns here.
            // m_IsTouchSupported stays false and no touch gestures are enabled, while the gesture
            // hooks above stay installed either way.
            if ((metrics & 0x0001) != 1)
            {
                return;
            }

            m_IsTouchSupported = true;

            // Reached only on digitizer systems. These touch-panel gestures are separate from the
            // zoom gesture that ProcessGesture reads from the hooked window message.
            TouchPanel.EnabledGestures =
                GestureType.Tap |
                GestureType.DoubleTap |
                GestureType.HorizontalDrag |
                GestureType.Pinch |
                GestureType.Flick;

            TouchPanel.EnableMouseGestures = true;
		}

        /// <summary>
        /// Handles the gesture-notify message by passing it straight to the default window
        /// procedure, then marks it handled and returns 0.
        /// </summary>
        private int OnGestureNotify(IntPtr hWnd, uint msg, uint wParam, int lParam, ref bool handled)
        {
            handled = false;

            NLGestures.GESTURE_NOTIFY notify = (NLGestures.GESTURE_NOTIFY)Marshal.PtrToStructure((System.IntPtr)lParam, typeof(NLGestures.GESTURE_NOTIFY));

            NLGestures.DefWindowProc(hWnd, msg, wParam, lParam);

            handled = true;

            return 0;
        }

        /// <summary>
        /// Window hook for gesture messages. ProcessGesture takes the zoom gestures, and anything
        /// it rejects is passed to the default window procedure; on both paths handled ends up true
        /// and 0 is returned.
        /// </summary>
        private int OnGesture(IntPtr hWnd, uint msg, uint wParam, int lParam, ref bool handled)
        {
            handled = false;

            // wParam is widened through long before becoming an IntPtr; lParam is the handle from
            // which GetGestureInfo reads the gesture.
            handled = ProcessGesture(hWnd, (IntPtr)(long)wParam, (IntPtr)lParam);

            if (!handled)
            {
                NLGestures.DefWindowProc(hWnd, msg, wParam, lParam);
                handled = true;
            }

            return 0;
        }

        public void SetCurrentMapLocation(NLLocation loc)
        {
            m_CurrentMapLocation = loc;
        }

        /// <summary>
        /// Reads the gesture information for one message, converts its location to client
        /// coordinates and records the zoom state for Update. It returns false for unreadable or
        /// non-zoom gestures so the caller forwards them. For a zoom it also posts a Pressed, Moved
        /// or Released event to the touch panel under the gesture id.
        /// </summary>
        private bool ProcessGesture(IntPtr hWnd, IntPtr wParam, IntPtr lParam)
        {
            NLWinAPI.POINT pt = default(NLWinAPI.POINT);
            int flags = 0;

            NLGestures.GESTURE_INFO gestureInfo = default(NLGestures.GESTURE_INFO);
            // The size member has to be filled in before the call, as the Windows gesture API
            // requires.
            gestureInfo.size = Marshal.SizeOf(typeof(NLGestures.GESTURE_INFO));

            if (!NLGestures.GetGestureInfo(lParam, ref gestureInfo))
                return false;

            // only the zoom gesture is handled here
            if (gestureInfo.ID != GestureIdZoom)
                return false;

            // Set for every zoom message, including the end message, whose branch clears it again
            // below.
            m_IsZooming = true;

            // converting windows coordinate system to xna
            pt = new NLWinAPI.POINT((int)gestureInfo.location.x, (int)gestureInfo.location.y);
            // Gesture locations arrive in screen coordinates; converting them to the window's
            // client area makes them match the viewport pixels that ScreenToSurface expects.
            NLWinAPI.ScreenToClient(hWnd, ref pt);

            m_GesturePoint = new Point(pt.X, pt.Y);

            // For a zoom gesture the argument holds the distance between the touch points; Update
            // compares successive values of it.
            m_ZoomDistance = (int)gestureInfo.allArgs;

            flags = gestureInfo.flags;

            // The flags are compared for equality, so only a message carrying exactly the begin
            // flag starts a zoom and only exactly the end flag ends it; any other combination,
            // including no flags, is treated as movement.
            if (flags == GestureFlagBegin)
            {
                m_GestureStartPoint = m_GesturePoint;
                m_GesturePreviousPoint = m_GesturePoint;
                // Seeding the previous distance with the start distance means Update sees no
                // change until the fingers move by more than m_MinZoomError.
                m_PreviousZoomDistance = m_ZoomDistance;
                TouchPanel.AddEvent(gestureInfo.ID, TouchLocationState.Pressed, new Vector2(m_GesturePoint.X, m_GesturePoint.Y));
                return true;
            }

            if (flags == GestureFlagEnd)
            {
                m_GestureCurrentPoint = m_GesturePoint;
                // Midpoint of the previous and current points using integer division; for example,
                // (100, 200) and (141, 220) give (120, 210).
                m_GestureCenterPoint = new Point((m_GesturePreviousPoint.X + m_GestureCurrentPoint.X) / 2, (m_GesturePreviousPoint.Y + m_GestureCurrentPoint.Y) / 2);
                TouchPanel.AddEvent(gestureInfo.ID, TouchLocationState.Released, new Vector2(m_GesturePoint.X, m_GesturePoint.Y));
                m_IsZooming = false;
                // Zeroing both distances leaves Update no pending change after the gesture ends.
                m_PreviousZoomDistance = 0;
                m_ZoomDistance = 0;
                return true;
            }

            // avg. pos.
            m_GestureCurrentPoint = m_GesturePoint;
            m_GestureCenterPoint = new Point((m_GesturePreviousPoint.X + m_GestureCurrentPoint.X) / 2, (m_GesturePreviousPoint.Y + m_GestureCurrentPoint.Y) / 2);
            TouchPanel.AddEvent(gestureInfo.ID, TouchLocationState.Moved, new Vector2(m_GesturePoint.X, m_GesturePoint.Y));
            // The current point becomes the previous point for the next move message, so each
            // midpoint spans just the last two messages.
            m_GesturePreviousPoint = m_GestureCurrentPoint;

            return true;
        }

        /// <summary>
        /// Builds a world matrix for each map object from its type, position and Width3D, and pairs
        /// it with the shared model for that type. A null list returns null, which Draw treats as
        /// nothing to draw; objects of any other type are skipped.
        /// </summary>
        private List<MapObjectModel> CreateMapObjectModels(List<View3D_MapObject> mapObjects)
        {
            if (mapObjects == null)
                return null;

            List<MapObjectModel> models = new List<MapObjectModel>();

            foreach (View3D_MapObject mapObject in mapObjects)
            {
                Vector3 position = new Vector3(mapObject.X, mapObject.Y, mapObject.Z);

                Model model;
                Matrix world;
                float scale;

                // Each case scales the model so its X extent equals Width3D, then rotates and
                // finally translates it. The matrices multiply left to right, so scaling is
                // applied first and translation last.
                switch (mapObject.ObjectType)
                {
                    case View3D_MapObjectTypes.Observed:
                        model = m_ObservedModel;
                        GetModelBounds(m_ObservedModel, mapObject.Width3D, out scale);
                        // Example: with a scale of 0.5 the rotated observed model is placed 4.55
                        // less in X and 2.65 less in Y than the object position.
                        world = Matrix.CreateScale(scale) * Matrix.CreateRotationX(ToRadians(90)) * Matrix.CreateTranslation(position - new Vector3(m_ObservedOffsetX * scale, m_ObservedOffsetY * scale, 0));

                        break;
                    case View3D_MapObjectTypes.Design:
                        model = m_DartModel;
                        GetModelBounds(m_DartModel, mapObject.Width3D, out scale);
                        // The dart keeps its model orientation only for Easting_SW; for any other
                        // grid orientation it is turned 180 degrees about Z.
                        if (m_GridCoordinate == GridCoordinate.Easting_SW)
                            world = Matrix.CreateScale(scale) * Matrix.CreateTranslation(position);
                        else
                            world = Matrix.CreateScale(scale) * Matrix.CreateRotationZ(ToRadians(180)) * Matrix.CreateTranslation(position);
                        break;
                    case View3D_MapObjectTypes.Observer:
                        model = m_PoleModel;
                        GetModelBounds(m_PoleModel, mapObject.Width3D, out scale);
                        // The pole and the marker get the same turn: minus 90 degrees about Y,
                        // then 90 degrees about X.
                        world = Matrix.CreateScale(scale) * Matrix.CreateRotationY(ToRadians(-90)) * Matrix.CreateRotationX(ToRadians(90)) * Matrix.CreateTranslation(position);
                        break;
                    case View3D_MapObjectTypes.Standard:
                        model = m_ObjectMarkerModel;
                        GetModelBounds(m_ObjectMarkerModel, mapObject.Width3D, out scale);
                        world = Matrix.CreateScale(scale) * Matrix.CreateRotationY(ToRadians(-90)) * Matrix.CreateRotationX(ToRadians(90)) * Matrix.CreateTranslation(position);
                        break;
                    // world is assigned here only to satisfy definite assignment; with a null
                    // model the entry is not added.
                    default:
                        model = null;
                        world = new Matrix();
                        break;
                }

                if (model != null)
                    models.Add(new MapObjectModel(model, world));
            }

            return models;
        }

        /// <summary>
        /// Returns the box enclosing every mesh's bounding sphere and, through scale, the factor
        /// that makes the box's X extent equal to width. Example: one mesh with a sphere of radius
        /// 5 at the origin gives a box from -5 to 5 and an X extent of 10, so a width of 2 yields a
        /// scale of 0.2. The callers use only the scale.
        /// </summary>
        private BoundingBox GetModelBounds(Model model, float width, out float scale)
        {
            BoundingBox? bounds = null;

            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in model.Meshes)
            {
                // The box around a sphere is a cube with sides twice the radius, so it can be
                // wider than the mesh it encloses.
                BoundingBox box = BoundingBox.CreateFromSphere(mesh.BoundingSphere);

                if (bounds == null)
                {
                    bounds = box;
                }
                else
                {
                    // A component-wise min and max grows the union box to cover each further mesh.
                    bounds = new BoundingBox(Vector3.Min(bounds.Value.Min, box.Min), Vector3.Max(bounds.Value.Max, box.Max));
                }
            }

            float modelWidth = System.Math.Abs(bounds.Value.Max.X - bounds.Value.Min.X);

            scale = width / modelWidth;

            return bounds.Value;
        }

        /// <summary>
        /// Raises and focuses the container window rather than the game form, because the container
        /// is the window placed into the parent control.
        /// </summary>
        public void EnsureWindowOnTop()
        {
            NLWinAPI.BringWindowToTop(m_ContainerHandle);
            NLWinAPI.SetFocus(m_ContainerHandle);
        }

        public void Close()
        {
            // The message hook is removed before exiting, so gesture messages stop reaching this
            // instance's handlers.
            NLWndProcHooker.UnhookWndProc(m_WindowHandle, true);
            this.Exit();
        }

        public void DestroyWindow()
        {
            // Destroys the container window around the game form; this is separate from Close,
            // which only unhooks and exits.
            NLWinAPI.DestroyWindow(m_ContainerHandle);
        }

        private void OnHideWindow(object sender, EventArgs e)
        {
            if (Control.FromHandle(Window.Handle).Visible)
                Control.FromHandle(Window.Handle).Visible = false;
        }

        #region Post Constructor Method

            /// <summary>
            /// Allows the game to perform any initialization it needs to 
            /// before starting to run.
            /// Calling base.Initialize will enumerate through any components and 
            /// initialize them as well.
            /// </summary>
            protected override void Initialize()
            {
                // ResolutionRenderer receives the back buffer size for both of its size pairs.
                m_ResolutionRenderer = new ResolutionRenderer(this, m_Graphics.PreferredBackBufferWidth, m_Graphics.PreferredBackBufferHeight, m_Graphics.PreferredBackBufferWidth, m_Graphics.PreferredBackBufferHeight);

                // Integer division truncates the width to a multiple of 100 before the scaling:
                // 1280 / 300 = 4, times 100 gives 400, and a width of 1000 gives 300.
                int renderTargetWidth = m_Graphics.PreferredBackBufferWidth / 300 * 100;
                // The height follows the viewport's aspect ratio; for example, 400 / (1280 / 720)
                // gives 225.
                int renderTargetHeight = (int) (renderTargetWidth / GraphicsDevice.Viewport.AspectRatio);
            // A depth buffer is requested because the pole drawn into this target is a 3D mesh.
            m_OffscreenTarget = new RenderTarget2D(
                    base.GraphicsDevice,
                    renderTargetWidth, renderTargetHeight,
                    false, SurfaceFormat.Color, DepthFormat.Depth24);

                // This has to exist before base.Initialize, which calls LoadContent, where
                // m_InputHelper.LoadContent is used.
                m_InputHelper = new InputHelper(this);

            base.Initialize();
            }
            #endregion

        #region Loading and Unloading Methods

        /// <summary>
        /// Returns null for a null bitmap; otherwise it resizes with a white background without
        /// keeping the aspect ratio.
        /// </summary>
        private static Brimeto.Notelib.NLSmartBitmap ScaleBitmap(Brimeto.Notelib.NLSmartBitmap bitmap, double scale)
        {
            if (bitmap == null)
                return null;

            return ResizeBitmap(bitmap, scale, Color.White, false);
        }

        private static Brimeto.Notelib.NLSmartBitmap ResizeBitmap(Brimeto.Notelib.NLSmartBitmap bitmap, double scale, Color background, bool keepAspect)
        {
            // A scale of exactly 1.0 returns the same instance untouched, strings included.
            if (scale == 1.0)
                return bitmap;

            int width = (int)(bitmap.Width * scale);
            int height = (int)(bitmap.Height * scale);
            Brimeto.Notelib.NLSmartBitmapStringInfo[] strings = bitmap.Strings;
            // Each string rectangle is scaled by the same factor as the image and written back
            // into the array from Strings, so the text keeps its place on the resized image; at
            // 0.8, a 100-pixel-wide bitmap becomes 80 pixels wide.
            for(int i = 0; i < strings.Length; i++)
            {
                strings[i] = strings[i].ScaleRect(scale);
            }

            return Brimeto.Notelib.SmartBitmapUtils.ResizeBitmap(
                bitmap, width, height, true, false, background, strings, keepAspect);
        }

        /// <summary>
        /// Turns one embedded PNG into a normal and a pressed button texture. In portrait the image
        /// is first shrunk to 0.8 of its size, then fitted into an m_ButtonSize square on the
        /// button background. The pressed version is derived from that square with gold, the
        /// intermediate bitmaps are disposed, and the textures return through the ref arguments for
        /// this class to dispose in UnloadContent.
        /// </summary>
        private void LoadButtonTextures(System.IO.Stream stream, ref Texture2D texture, ref Texture2D selectedTexture)
        {
            using (Bitmap bitmap = new Bitmap(stream))
            {
                Brimeto.Notelib.NLSmartBitmap originalBitmap = new Brimeto.Notelib.NLSmartBitmap(bitmap, "");

                using (Brimeto.Notelib.NLSmartBitmap resizedBitmap = Brimeto.Notelib.SmartBitmapUtils.ResizeBitmap(ScaleBitmap(originalBitmap, m_IsPortrait ? 0.8 : 1.0), m_ButtonSize, m_ButtonSize, true, true, s_ButtonBackgroundColor))
                {
                    using (Brimeto.Notelib.NLSmartBitmap highlightedBitmap = Brimeto.Notelib.SmartBitmapUtils.CreatePressedButtonImage(resizedBitmap, Color.Gold, s_ButtonBackgroundColor))
                    {
                        selectedTexture = Texture2D.FromBitmap(m_Graphics.GraphicsDevice, highlightedBitmap.InternalImage as Bitmap);
                    }
                    texture = Texture2D.FromBitmap(m_Graphics.GraphicsDevice, resizedBitmap.InternalImage as Bitmap);
                }
            }
        }

        /// <summary>
        /// Renders the bitmap's strings with the given font and colour into a new bitmap and
        /// uploads it as a texture. It is called with white and with gold to make the normal and
        /// highlighted list entries from one layout.
        /// </summary>
        private void CreateTextTexture(NLSmartBitmap bitmap, System.Drawing.Font font, Color textColor, ref Texture2D texture)
        {
            using (Brimeto.Notelib.NLSmartBitmap highlightedBitmap = Brimeto.Notelib.SmartBitmapUtils.GenerateBitmapWithTexts(bitmap, font, textColor))
            {
                texture = Texture2D.FromBitmap(m_Graphics.GraphicsDevice, highlightedBitmap.InternalImage as Bitmap);
            }
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            m_SpriteBatch = new SpriteBatch(GraphicsDevice);

            // The order in this method matters. Button textures come first because the button
            // positions use their sizes, the models are loaded before CreateMapObjectModels reads
            // them, and the surface data exists before SelectSurface needs it to set up the
            // camera.
            m_InputHelper.LoadContent();

            // Prefix of the embedded resource names; the same prefix also forms the content names
            // of the models below.
            string name = "Brimeto.SCS900.Resources.ImagePNG.View3D.Buttons.";

            using (Stream stream = GetType().Assembly.GetManifestResourceStream(name + "DownArrow.png"))
            {
                // The down arrow is loaded unscaled and drawn by Draw as the cursor.
                m_CursorTexture = Texture2D.FromStream(m_Graphics.GraphicsDevice, stream);
            }

            using (Stream stream = GetType().Assembly.GetManifestResourceStream(name + "FrontDockable.png"))
            {
                LoadButtonTextures(stream, ref m_FrontTexture, ref m_FrontSelectedTexture);
            }

            using (Stream stream = GetType().Assembly.GetManifestResourceStream(name + "RightDockable.png"))
            {
                LoadButtonTextures(stream, ref m_RightTexture, ref m_RightSelectedTexture);
            }

            using (Stream stream = GetType().Assembly.GetManifestResourceStream(name + "PlanDockable.png"))
            {
                LoadButtonTextures(stream, ref m_PlanTexture, ref m_PlanSelectedTexture);
            }

            using (Stream stream = GetType().Assembly.GetManifestResourceStream(name + "Front1DockableBlue.png"))
            {
                LoadButtonTextures(stream, ref m_Front1Texture, ref m_Front1SelectedTexture);
            }

            using (Stream stream = GetType().Assembly.GetManifestResourceStream(name + "Front2DockableBlue.png"))
            {
                LoadButtonTextures(stream, ref m_Front2Texture, ref m_Front2SelectedTexture);
            }

            using (Stream stream = GetType().Assembly.GetManifestResourceStream(name + "Front3DockableBlue.png"))
            {
                LoadButtonTextures(stream, ref m_Front3Texture, ref m_Front3SelectedTexture);
            }

            using (Stream stream = GetType().Assembly.GetManifestResourceStream(name + "Front4DockableBlue.png"))
            {
                LoadButtonTextures(stream, ref m_Front4Texture, ref m_Front4SelectedTexture);
            }

            // Portrait and landscape use different surface-selection images, loaded as they are
            // without the button resizing.
            if (m_IsPortrait)
            {
                using (Stream stream = GetType().Assembly.GetManifestResourceStream(name + "SurfaceSelectionPortrait.png"))
                {
                    m_SurfaceSelectionTexture = Texture2D.FromStream(m_Graphics.GraphicsDevice, stream);
                }
            }
            else
            {
                using (Stream stream = GetType().Assembly.GetManifestResourceStream(name + "SurfaceSelection.png"))
                {
                    m_SurfaceSelectionTexture = Texture2D.FromStream(m_Graphics.GraphicsDevice, stream);
                }
            }

            // Models come through the content manager and are not disposed in UnloadContent.
            m_ObservedModel = Content.Load<Model>(name + "Observed_CalcPos");

            m_ObjectMarkerModel = Content.Load<Model>(name + "3-ObjectMarker");

            m_PoleModel = Content.Load<Model>(name + "Pole");

            m_StandardPoleModel = Content.Load<Model>(name + "Pole_Standard");

            m_DartModel = Content.Load<Model>(name + "unit_dart");

            m_MapObjectModels = CreateMapObjectModels(m_MapObjects);

            // Left edge of the landscape button column: the back buffer width minus one button
            // texture width, for example 1280 - 64 = 1216.
            int buttonColumnLeft = m_Graphics.PreferredBackBufferWidth - m_FrontTexture.Width;

            // The seven view buttons are listed as front, plan, front4, right, front3, front2 and
            // front1, and this list position reaches OnViewButtonClicked as SelectedIndex.
            // Portrait lays them out in one row along the top at multiples of the texture width;
            // landscape stacks them down the right edge at multiples of the texture height.
            if (m_IsPortrait)
            {
                m_ViewButtons = new UIDesignerComponent(m_Logger, this, "", null,
                    new List<UIDesignerComponent.MyTuple<Texture2D, Rectangle, string, bool, Texture2D>>()
                    {
                        new UIDesignerComponent.MyTuple<Texture2D, Rectangle, string, bool, Texture2D>(m_FrontTexture, new Rectangle(0, 0, m_ButtonSize, m_ButtonSize), "", true, m_FrontSelectedTexture),
                        new UIDesignerComponent.MyTuple<Texture2D, Rectangle, string, bool, Texture2D>(m_PlanTexture, new Rectangle(m_FrontTexture.Width, 0, m_ButtonSize, m_ButtonSize), "", true, m_PlanSelectedTexture),
                        new UIDesignerComponent.MyTuple<Texture2D, Rectangle, string, bool, Texture2D>(m_Front4Texture, new Rectangle(m_FrontTexture.Width*2, 0, m_ButtonSize, m_ButtonSize), "", true, m_Front4SelectedTexture),
                        new UIDesignerComponent.MyTuple<Texture2D, Rectangle, string, bool, Texture2D>(m_RightTexture, new Rectangle(m_FrontTexture.Width*3, 0, m_ButtonSize, m_ButtonSize), "", false, m_RightSelectedTexture),
                        new UIDesignerComponent.MyTuple<Texture2D, Rectangle, string, bool, Texture2D>(m_Front3Texture, new Rectangle(m_FrontTexture.Width*4, 0, m_ButtonSize, m_ButtonSize), "", false, m_Front3SelectedTexture),
                        new UIDesignerComponent.MyTuple<Texture2D, Rectangle, string, bool, Texture2D>(m_Front2Texture, new Rectangle(m_FrontTexture.Width*5, 0, m_ButtonSize, m_ButtonSize), "", false, m_Front2SelectedTexture),
                        new UIDesignerComponent.MyTuple<Texture2D, Rectangle, string, bool, Texture2D>(m_Front1Texture, new Rectangle(m_FrontTexture.Width*6, 0, m_ButtonSize, m_ButtonSize), "", false, m_Front1SelectedTexture),
                    }, new UIDesignerComponent.MyTuple<Texture2D, Rectangle, string, bool, Texture2D> (m_SurfaceSelectionTexture, new Rectangle(0, 0, m_SurfaceSelectionTexture.Width, m_SurfaceSelectionTexture.Height), "", false, null), m_ResolutionRenderer,
                        false, true);
                m_ViewButtons.FontScale = 0.5f;
                m_ViewButtons.UseRedTintOnSelectedTexture = true;
            }
            else
            {
                m_ViewButtons = new UIDesignerComponent(m_Logger, this, "", null,
                    new List<UIDesignerComponent.MyTuple<Texture2D, Rectangle, string, bool, Texture2D>>()
                    {
                        new UIDesignerComponent.MyTuple<Texture2D, Rectangle, string, bool, Texture2D>(m_FrontTexture, new Rectangle(buttonColumnLeft, 0, m_ButtonSize, m_ButtonSize), "", true, m_FrontSelectedTexture),
                        new UIDesignerComponent.MyTuple<Texture2D, Rectangle, string, bool, Texture2D>(m_PlanTexture, new Rectangle(buttonColumnLeft, m_FrontTexture.Height, m_ButtonSize, m_ButtonSize), "", true, m_PlanSelectedTexture),
                        new UIDesignerComponent.MyTuple<Texture2D, Rectangle, string, bool, Texture2D>(m_Front4Texture, new Rectangle(buttonColumnLeft, m_FrontTexture.Height*2, m_ButtonSize, m_ButtonSize), "", true, m_Front4SelectedTexture),
                        new UIDesignerComponent.MyTuple<Texture2D, Rectangle, string, bool, Texture2D>(m_RightTexture, new Rectangle(buttonColumnLeft, m_FrontTexture.Height*3, m_ButtonSize, m_ButtonSize), "", false, m_RightSelectedTexture),
                        new UIDesignerComponent.MyTuple<Texture2D, Rectangle, string, bool, Texture2D>(m_Front3Texture, new Rectangle(buttonColumnLeft, m_FrontTexture.Height*4, m_ButtonSize, m_ButtonSize), "", false, m_Front3SelectedTexture),
                        new UIDesignerComponent.MyTuple<Texture2D, Rectangle, string, bool, Texture2D>(m_Front2Texture, new Rectangle(buttonColumnLeft, m_FrontTexture.Height*5, m_ButtonSize, m_ButtonSize), "", false, m_Front2SelectedTexture),
                        new UIDesignerComponent.MyTuple<Texture2D, Rectangle, string, bool, Texture2D>(m_Front1Texture, new Rectangle(buttonColumnLeft, m_FrontTexture.Height*6, m_ButtonSize, m_ButtonSize), "", false, m_Front1SelectedTexture),
                    }, new UIDesignerComponent.MyTuple<Texture2D, Rectangle, string, bool, Texture2D>(m_SurfaceSelectionTexture, new Rectangle(buttonColumnLeft, 0, m_SurfaceSelectionTexture.Width, m_SurfaceSelectionTexture.Height), "", false, null), m_ResolutionRenderer, 
                        false, true);
                m_ViewButtons.FontScale = 0.5f;
                m_ViewButtons.UseRedTintOnSelectedTexture = true;
            }

            // Clicks on the view buttons are routed to OnViewButtonClicked, and the bar joins the
            // game's component collection.
            m_ViewButtons.OnComponentClicked += new EventHandler(OnViewButtonClicked);

            this.Components.Add(m_ViewButtons);

            string FontName = Brimeto.SCS900.Constants.Constants.ViewFontName;
            float FontSize = 11;
            // One bold font at size 11 serves every list-entry texture and is disposed once they
            // are made.
            System.Drawing.Font smallFont = new System.Drawing.Font(FontName, FontSize, FontStyle.Bold);

            //measured surface items
            CreateTextTexture(SCS900Bitmaps.View3DSurfaceSelectionChecked, smallFont, Color.White, ref m_MeasuredCheckedTexture);
            CreateTextTexture(SCS900Bitmaps.View3DSurfaceSelectionChecked, smallFont, Color.Gold, ref m_MeasuredCheckedSelectedTexture);
            CreateTextTexture(SCS900Bitmaps.View3DSurfaceSelectionUnchecked, smallFont, Color.White, ref m_MeasuredUncheckedTexture);
            CreateTextTexture(SCS900Bitmaps.View3DSurfaceSelectionUnchecked, smallFont, Color.Gold, ref m_MeasuredUncheckedSelectedTexture);
            CreateTextTexture(SCS900Bitmaps.View3DSurfaceSelectionGrayout, smallFont, Color.White, ref m_MeasuredGrayoutTexture);

            //design surface items
            NLSmartBitmap surfaceBitmap = SCS900Bitmaps.View3DSurfaceSelectionChecked;
            // For the design and second surface entries, the layout of the first string on the
            // stock checked image is reused with different text, and the same layout is then
            // applied to the unchecked image.
            Brimeto.Notelib.NLSmartBitmapStringInfo bitmapString = surfaceBitmap.Strings[0];

            Brimeto.Notelib.NLSmartBitmapStringInfo stringInfo = new Brimeto.Notelib.NLSmartBitmapStringInfo(SCS900Strings.Item_DesignSurface, bitmapString.Rectangle, bitmapString.AlignmentType, bitmapString.LineAlignmentType, bitmapString.FontSize);

            using (Brimeto.Notelib.NLSmartBitmap stgContents = new Brimeto.Notelib.NLSmartBitmap(surfaceBitmap.InternalImage, "", new Brimeto.Notelib.NLSmartBitmapStringInfo[] { stringInfo }))
            {
                CreateTextTexture(stgContents, smallFont, Color.White, ref m_PrimaryCheckedTexture);
                CreateTextTexture(stgContents, smallFont, Color.Gold, ref m_PrimaryCheckedSelectedTexture);
            }

            using (Brimeto.Notelib.NLSmartBitmap stgContents = new Brimeto.Notelib.NLSmartBitmap(SCS900Bitmaps.View3DSurfaceSelectionUnchecked.InternalImage, "", new Brimeto.Notelib.NLSmartBitmapStringInfo[] { stringInfo }))
            {
                CreateTextTexture(stgContents, smallFont, Color.White, ref m_PrimaryUncheckedTexture);
                CreateTextTexture(stgContents, smallFont, Color.Gold, ref m_PrimaryUncheckedSelectedTexture);
            }

            surfaceBitmap = SCS900Bitmaps.View3DSurfaceSelectionGrayout;
            bitmapString = surfaceBitmap.Strings[0];

            // The grayed variant also copies the stock string's text colour, which the checked and
            // unchecked variants do not.
            stringInfo = new Brimeto.Notelib.NLSmartBitmapStringInfo(SCS900Strings.Item_DesignSurface, bitmapString.Rectangle, bitmapString.AlignmentType, bitmapString.LineAlignmentType, bitmapString.FontSize, bitmapString.TextColor);

            using (Brimeto.Notelib.NLSmartBitmap stgContents = new Brimeto.Notelib.NLSmartBitmap(SCS900Bitmaps.View3DSurfaceSelectionGrayout.InternalImage, "", new Brimeto.Notelib.NLSmartBitmapStringInfo[] { stringInfo }))
            {
                CreateTextTexture(stgContents, smallFont, Color.White, ref m_PrimaryGrayoutTexture);
            }

            //second surface items
            surfaceBitmap = SCS900Bitmaps.View3DSurfaceSelectionChecked;
            bitmapString = surfaceBitmap.Strings[0];

            stringInfo = new Brimeto.Notelib.NLSmartBitmapStringInfo(SCS900Strings.Menu_SecondSurface, bitmapString.Rectangle, bitmapString.AlignmentType, bitmapString.LineAlignmentType, bitmapString.FontSize);

            using (Brimeto.Notelib.NLSmartBitmap stgContents = new Brimeto.Notelib.NLSmartBitmap(surfaceBitmap.InternalImage, "", new Brimeto.Notelib.NLSmartBitmapStringInfo[] { stringInfo }))
            {
                CreateTextTexture(stgContents, smallFont, Color.White, ref m_SecondaryCheckedTexture);
                CreateTextTexture(stgContents, smallFont, Color.Gold, ref m_SecondaryCheckedSelectedTexture);
            }

            using (Brimeto.Notelib.NLSmartBitmap stgContents = new Brimeto.Notelib.NLSmartBitmap(SCS900Bitmaps.View3DSurfaceSelectionUnchecked.InternalImage, "", new Brimeto.Notelib.NLSmartBitmapStringInfo[] { stringInfo }))
            {
                CreateTextTexture(stgContents, smallFont, Color.White, ref m_SecondaryUncheckedTexture);
                CreateTextTexture(stgContents, smallFont, Color.Gold, ref m_SecondaryUncheckedSelectedTexture);
            }

            surfaceBitmap = SCS900Bitmaps.View3DSurfaceSelectionGrayout;
            bitmapString = surfaceBitmap.Strings[0];

            stringInfo = new Brimeto.Notelib.NLSmartBitmapStringInfo(SCS900Strings.Menu_SecondSurface, bitmapString.Rectangle, bitmapString.AlignmentType, bitmapString.LineAlignmentType, bitmapString.FontSize, bitmapString.TextColor);

            using (Brimeto.Notelib.NLSmartBitmap stgContents = new Brimeto.Notelib.NLSmartBitmap(SCS900Bitmaps.View3DSurfaceSelectionGrayout.InternalImage, "", new Brimeto.Notelib.NLSmartBitmapStringInfo[] { stringInfo }))
            {
                CreateTextTexture(stgContents, smallFont, Color.White, ref m_SecondaryGrayoutTexture);
            }

            smallFont.Dispose();

            // Each non-null surface is triangulated and buffered once here, so switching surfaces
            // later only swaps references instead of rebuilding GPU buffers.
            if (m_MeasuredSurface != null)
            {
                m_MeasuredSurfaceData = CreateSurfaceData(m_MeasuredSurface);//precalc surface data for the 3 different views
            }
            if (m_PrimarySurface != null)
                m_PrimarySurfaceData = CreateSurfaceData(m_PrimarySurface);
            if (m_SecondarySurface != null)
                m_SecondarySurfaceData = CreateSurfaceData(m_SecondarySurface);


            // Selecting the initial surface creates the camera and effects that Update and Draw
            // use from the first frame on.
            SelectSurface(m_SelectedSurfaceIndex);
        }

        /// <summary>
        /// Precalulate vertex and index buffers, min max elevations, color, etc. for design surface
        /// </summary>
        /// <param name="surface"></param>
        /// <returns></returns>
        private SurfaceData CreateSurfaceData(IDesignSurface surface)
        {
            Dictionary<uint, NLLocation> vertices = null;
            List<ushort> indices = null;
            NLExtents extents = null;

            // Vertices come keyed by number and the indices refer to those numbers;
            // CreateVertexBuffers and CreateIndexBuffers shift both to zero-based positions.
            surface.GetTriangles(out vertices, out indices, out extents);
            surface.GetMinMaxElev(out double minElev, out double maxElev);

            SurfaceData d = new SurfaceData();

            d.Extents = extents;
            d.VertexDict = vertices;
            d.Indices = indices;
            d.MinElev = minElev;
            d.MaxElev = maxElev;

            // When the vertex map or the index list is missing, the data keeps its extents and
            // elevations but gets no buffers, and nothing is drawn for that surface.
            if (vertices != null && indices != null)
            {
                // These fields have to be set before CreateVertexBuffers, which reads them for the
                // colour ramp.
                m_MinElevation = minElev;
                m_MaxElevation = maxElev;
                CreateVertexBuffers(vertices, out double avgElev);
                CreateIndexBuffers(indices);
                // The buffers just written to the shared fields are captured here. The fields are
                // overwritten by the next surface and finally by UpdateSurfaceView, while this
                // object keeps the buffers and later disposes them.
                d.VerticesBuffer = m_VertexBuffer;
                d.IndicesBuffer = m_IndexBuffer;
                d.WireframeVerticesBuffer = m_WireframeVertexBuffer;
                d.WireframeIndicesBuffer = m_WireframeIndexBuffer;
                d.AvgElv = avgElev;
            }
            else
            {
                d.VerticesBuffer = null;
                d.IndicesBuffer = null;
                d.WireframeVerticesBuffer = null;
                d.WireframeIndicesBuffer = null;
                d.AvgElv = 0;
            }

            return d;
        }

        /// <summary>
        /// Takes the buffers of the current surface and sets up camera and effects
        /// </summary>
        private void UpdateSurfaceView()
        {
            m_VertexCount = 0;
            m_IndexCount = 0;

            // Defaults used when there is no surface data or no extents: a camera 100 units above
            // the origin, a near plane of 1 and a far plane of 100.
            float centerX = 0f;
            float centerY = 0f;
            float cameraHeight = 100f;
            float nearPlane = 1f;
            float farPlane = 100f;

            NLExtents extents = null;
            Dictionary<uint, NLLocation> vertices = null;
            List<ushort> indices = null;

            if (m_CurrentSurface != null && m_CurrentSurfaceData != null)
            {
                extents = m_CurrentSurfaceData.Extents;
                vertices = m_CurrentSurfaceData.VertexDict;
                indices = m_CurrentSurfaceData.Indices;
                m_MinElevation = m_CurrentSurfaceData.MinElev;
                m_MaxElevation = m_CurrentSurfaceData.MaxElev;

                if (extents != null)
                {
                    centerX = (float)(extents.Left + extents.Right) / 2f;
                    centerY = (float)(extents.Top + extents.Bottom) / 2f;

                    // InvalidElevation marks an unknown minimum or maximum; in that case the
                    // camera is placed from the extents alone.
                    if (m_MinElevation != InvalidElevation && m_MaxElevation != InvalidElevation)
                    {
                        // distance at which the extents fit into the 45 degree field of view
                        double distance = (extents.Height > extents.Width ? extents.Height / 2d : extents.Width / 2d) / System.Math.Tan(System.Math.PI / 8.0);
                        // Example: extents of 200 by 100 give half of 200 = 100, divided by
                        // tan(22.5°) ≈ 0.4142 that is about 241.4, and the extra 20 percent makes
                        // it about 289.7.
                        distance *= 1.2;
                        // The camera sits that far above the highest point; with a maximum of 50
                        // that is about 339.7.
                        cameraHeight = (float)(m_MaxElevation + distance);
                        // The far plane covers the elevation range plus that distance; with a
                        // minimum of 10 it is 40 + 289.7 ≈ 329.7.
                        farPlane = (float)(m_MaxElevation - m_MinElevation + distance);
                    }
                    else
                    {
                        // Without valid elevations the height is 100 plus the extent width, and
                        // the far plane takes the same value.
                        cameraHeight = (float)(100d + extents.Width);
                        farPlane = cameraHeight;
                    }
                }
            }

            // Buffers come from the precomputed data, and the vertex and index counts from the
            // CPU-side collections, which have the same sizes as the buffers built from them.
            if (vertices != null && indices != null)
            {
                double avgElev = m_CurrentSurfaceData.AvgElv;
                m_VertexBuffer = m_CurrentSurfaceData.VerticesBuffer;
                m_IndexBuffer = m_CurrentSurfaceData.IndicesBuffer;
                m_WireframeVertexBuffer = m_CurrentSurfaceData.WireframeVerticesBuffer;
                m_WireframeIndexBuffer = m_CurrentSurfaceData.WireframeIndicesBuffer;
                m_VertexCount = vertices.Count;
                m_IndexCount = indices.Count;
                m_SurfaceCenter = new Vector3(centerX, centerY, (float)avgElev);
            }
            else
            {
                m_VertexBuffer = null;
                m_IndexBuffer = null;
                m_WireframeVertexBuffer = null;
                m_WireframeIndexBuffer = null;
                m_VertexCount = 0;
                m_IndexCount = 0;
                m_SurfaceCenter = new Vector3(centerX, centerY, 0f);
            }

            // The elevations used here are those just loaded from the data, or whatever the fields
            // held before when there is no current data.
            m_SurfaceTop = new Vector3(centerX, centerY, (float)m_MaxElevation);
            m_SurfaceBottom = new Vector3(centerX, centerY, (float)m_MinElevation);

            Vector3 up;
            // The up vector is reversed for Easting_NW and positive Y for every other grid
            // orientation.
            if (m_GridCoordinate == GridCoordinate.Easting_NW)
                up = -Vector3.UnitY;
            else
                up = Vector3.UnitY;

            // Every selection replaces the camera, so any pan, zoom or orbit is discarded when the
            // surface changes.
            m_Camera = new Camera(base.GraphicsDevice, new Vector3(centerX, centerY, cameraHeight), m_SurfaceCenter, up, base.GraphicsDevice.Viewport.AspectRatio, nearPlane, farPlane, m_SurfaceTop, m_SurfaceBottom);

            // The two effects are created once and reused across selections; only their matrices
            // are updated, here and in Draw.
            if (m_SurfaceEffect == null)
                m_SurfaceEffect = new BasicEffect(base.GraphicsDevice);

            m_SurfaceEffect.World = m_Camera.World;
            m_SurfaceEffect.View = m_Camera.View;
            m_SurfaceEffect.Projection = m_Camera.Projection;
            m_SurfaceEffect.VertexColorEnabled = true;

            if (m_WireframeEffect == null)
                m_WireframeEffect = new BasicEffect(base.GraphicsDevice);

            m_WireframeEffect.World = m_Camera.World;
            m_WireframeEffect.View = m_Camera.View;
            m_WireframeEffect.Projection = m_Camera.Projection;
            m_WireframeEffect.VertexColorEnabled = true;
        }
        
        /// <summary>
        /// Clears the drag anchor so the next mouse movement is not read as a drag from a stale
        /// position, for example after a button click or after the surface list closes.
        /// </summary>
        private void ResetMouseState()
        {
            //re-initialize mouse state
            m_MouseDownPos = null;
            m_OrbitMousePos = null;
        }
        
        /// <summary>
        /// Dispatches on the index of the clicked view button, in the order built in LoadContent.
        /// Indices 0 and 2 only reset the drag state, 1 also switches the camera to plan view, 3
        /// resets the camera, 4 and 5 toggle the wireframe and the map objects, and 6 opens the
        /// surface list. Other indices and other event types are ignored.
        /// </summary>
        private void OnViewButtonClicked(object sender, EventArgs e)
        {
            DesignCompEventArgs args = e as DesignCompEventArgs;

            if (args == null)
                return;

            switch (args.SelectedIndex)
            {
                case 0:
                    ResetMouseState();
                    return;
                case 1:
                    if (m_Camera != null)
                        m_Camera.SetPlanView();
                    ResetMouseState();
                    return;
                case 2:
                    ResetMouseState();
                    return;
                case 3:
                    if (m_Camera != null)
                        m_Camera.Reset();
                    return;
                case 4:
                    m_ShowWireframe = !m_ShowWireframe;
                    return;
                case 5:
                    m_ShowMapObjects = !m_ShowMapObjects;
                    return;
                case 6:
                    break;
                default:
                    return;
            }

            // Only one surface list exists at a time; clicking button 6 again while it is open
            // does nothing.
            if (m_SurfaceSelection != null)
                return;

            // Each entry shows its checked image when its surface is selected and the unchecked
            // one otherwise; when its surface is null it shows the grayed image with no pressed
            // texture.
            Texture2D firstButtonSurface, firstButtonSurfaceOver;

            if (m_MeasuredSurface != null)
            {
                if (m_SelectedSurfaceIndex == 0)
                {
                    firstButtonSurface = m_MeasuredCheckedTexture;
                    firstButtonSurfaceOver = m_MeasuredCheckedSelectedTexture;
                }
                else
                {
                    firstButtonSurface = m_MeasuredUncheckedTexture;
                    firstButtonSurfaceOver = m_MeasuredUncheckedSelectedTexture;
                }
            }
            else
            {
                firstButtonSurface = m_MeasuredGrayoutTexture;
                firstButtonSurfaceOver = null;
            }

            Texture2D secondButtonSurface, secondButtonSurfaceOver;
            if (m_PrimarySurface != null)
            {
                if (m_SelectedSurfaceIndex == 1)
                {
                    secondButtonSurface = m_PrimaryCheckedTexture;
                    secondButtonSurfaceOver = m_PrimaryCheckedSelectedTexture;
                }
                else
                {
                    secondButtonSurface = m_PrimaryUncheckedTexture;
                    secondButtonSurfaceOver = m_PrimaryUncheckedSelectedTexture;
                }
            }
            else
            {
                secondButtonSurface = m_PrimaryGrayoutTexture;
                secondButtonSurfaceOver = null;
            }

            Texture2D thirdButtonSurface, thirdButtonSurfaceOver;
            if (m_SecondarySurface != null)
            {
                if (m_SelectedSurfaceIndex == 2)
                {
                    thirdButtonSurface = m_SecondaryCheckedTexture;
                    thirdButtonSurfaceOver = m_SecondaryCheckedSelectedTexture;
                }
                else
                {
                    thirdButtonSurface = m_SecondaryUncheckedTexture;
                    thirdButtonSurfaceOver = m_SecondaryUncheckedSelectedTexture;
                }
            }
            else
            {
                thirdButtonSurface = m_SecondaryGrayoutTexture;
                thirdButtonSurfaceOver = null;
            }

            m_IsSurfaceSelectionActive = false;

            if (m_IsPortrait)
            {
                int nLeftOffset = m_Graphics.PreferredBackBufferWidth - 1; // slightly shift left from the right most edge pixel
                nLeftOffset -= firstButtonSurface.Width;
                // In portrait the list hangs below the button row: its top lies at the height of
                // the first view button and its right edge one pixel in from the right border.
                int nTopOffset = m_ViewButtons.Textures[0].Item2.Height;

                m_SurfaceSelection = new UIDesignerComponent(m_Logger, this, "", null,
                    new List<UIDesignerComponent.MyTuple<Texture2D, Rectangle, string, bool, Texture2D>>()
                    {
                        new UIDesignerComponent.MyTuple<Texture2D, Rectangle, string, bool, Texture2D>(firstButtonSurface, new Rectangle(nLeftOffset, nTopOffset, firstButtonSurface.Width, firstButtonSurface.Height), "", false, firstButtonSurfaceOver),
                        new UIDesignerComponent.MyTuple<Texture2D, Rectangle, string, bool, Texture2D>(secondButtonSurface, new Rectangle(nLeftOffset, nTopOffset + firstButtonSurface.Height, secondButtonSurface.Width, secondButtonSurface.Height), "", false, secondButtonSurfaceOver),
                        new UIDesignerComponent.MyTuple<Texture2D, Rectangle, string, bool, Texture2D>(thirdButtonSurface, new Rectangle(nLeftOffset, nTopOffset + firstButtonSurface.Height * 2, thirdButtonSurface.Width, thirdButtonSurface.Height), "", false, thirdButtonSurfaceOver),
                    }, null, m_ResolutionRenderer, true, false);
                m_SurfaceSelection.FontScale = 0.5f;
                m_SurfaceSelection.UseRedTintOnSelectedTexture = true;
            }
            else
            {
                // In landscape the list sits directly to the left of the button column.
                int nLeftOffset = m_ViewButtons.Textures[0].Item2.Left - firstButtonSurface.Width;
                int nTopOffset = m_FrontTexture.Height * 6; // shift down by the view buttons' height
                // When three entries starting six buttons down would pass the bottom, the list
                // moves up to end at the bottom of the seventh button. Example: with 100-pixel
                // buttons, 60-pixel entries and a 720-pixel back buffer, 600 + 180 = 780 exceeds
                // 720, so the top becomes 700 - 180 = 520.
                if (nTopOffset + firstButtonSurface.Height * 3 > m_Graphics.PreferredBackBufferHeight)
                    nTopOffset = m_FrontTexture.Height * 7 - firstButtonSurface.Height * 3;

                m_SurfaceSelection = new UIDesignerComponent(m_Logger, this, "", null,
                    new List<UIDesignerComponent.MyTuple<Texture2D, Rectangle, string, bool, Texture2D>>()
                    {
                        new UIDesignerComponent.MyTuple<Texture2D, Rectangle, string, bool, Texture2D>(firstButtonSurface, new Rectangle(nLeftOffset, nTopOffset, firstButtonSurface.Width, firstButtonSurface.Height), "", false, firstButtonSurfaceOver),
                        new UIDesignerComponent.MyTuple<Texture2D, Rectangle, string, bool, Texture2D>(secondButtonSurface, new Rectangle(nLeftOffset, nTopOffset + firstButtonSurface.Height, secondButtonSurface.Width, secondButtonSurface.Height), "", false, secondButtonSurfaceOver),
                        new UIDesignerComponent.MyTuple<Texture2D, Rectangle, string, bool, Texture2D>(thirdButtonSurface, new Rectangle(nLeftOffset, nTopOffset + firstButtonSurface.Height * 2, thirdButtonSurface.Width, thirdButtonSurface.Height), "", false, thirdButtonSurfaceOver),
                    }, null, m_ResolutionRenderer, true, false);
                m_SurfaceSelection.FontScale = 0.5f;
                m_SurfaceSelection.UseRedTintOnSelectedTexture = true;
            }

            // Clicking an entry marks the list active, the selection itself happens once the
            // pressed rendering finishes, and a click outside closes the list without changing the
            // surface.
            m_SurfaceSelection.OnComponentClicked += new EventHandler(OnSurfaceButtonClicked);
            m_SurfaceSelection.OnComponentPressFinishRendereing += new EventHandler(OnSurfaceSelected);
            m_SurfaceSelection.OnOutsideOfComponentClicked += new EventHandler(OnOutsideSurfaceSelectionClicked);
            this.Components.Add(m_SurfaceSelection);
        }

        private void OnSurfaceButtonClicked(object sender, EventArgs e)
        {
            m_IsSurfaceSelectionActive = true;
        }

        private void OnSurfaceSelected(object sender, EventArgs e)
        {
            // The entry index serves directly as the surface index, so the entries have to stay in
            // measured, primary, secondary order.
            DesignCompEventArgs args = e as DesignCompEventArgs;
            if (args == null)
                return;
            
            SelectSurface(args.SelectedIndex);

            // Closing after the selection means the next opening rebuilds the list with the new
            // checked state.
            CloseSurfaceSelection();
        }

        private void OnOutsideSurfaceSelectionClicked(object sender, EventArgs e)
        {
            CloseSurfaceSelection();
        }

        private void CloseSurfaceSelection()
        {
            // Returns at once when no list is open.
            if (m_SurfaceSelection == null)
                return;

            // The list is removed from Components before disposal, then the field is cleared so
            // button 6 can open a new one.
            this.Components.Remove(m_SurfaceSelection);
            m_SurfaceSelection.Dispose();

            m_SurfaceSelection = null;

            // Resetting the drag anchor stops the click that closed the list from starting a
            // camera drag.
            ResetMouseState();

            m_IsSurfaceSelectionActive = false;
        }
        
        private void SelectSurface(int nIndex)
        {
            // Indices 0, 1 and 2 select the measured, primary and secondary surface. Any other
            // value is still stored, but the method returns before the current surface or the view
            // changes.
            m_SelectedSurfaceIndex = nIndex;

            switch (m_SelectedSurfaceIndex)
            {
                default:
                    return;
                case 0:
                    m_CurrentSurface = m_MeasuredSurface;
                    m_CurrentSurfaceData = m_MeasuredSurfaceData;
                    break;
                case 1:
                    m_CurrentSurface = m_PrimarySurface;
                    m_CurrentSurfaceData = m_PrimarySurfaceData;
                    break;
                case 2:
                    m_CurrentSurface = m_SecondarySurface;
                    m_CurrentSurfaceData = m_SecondarySurfaceData;
                    break;
            }

            // Rebuilds the camera and effects for the newly chosen data.
            UpdateSurfaceView();
        }
        
        /// <summary>
        /// Builds shaded and wireframe vertex arrays from the keyed vertices, uploads them into the
        /// shared buffer fields and returns the mean elevation. Keys serve as one-based array
        /// positions, so they must run from 1 to the vertex count. m_MinElevation and
        /// m_MaxElevation must already hold this surface's range.
        /// </summary>
        private void CreateVertexBuffers(Dictionary<UInt32, Brimeto.Notelib.NLLocation> vertices, out double avgElev)
        {
            avgElev = 0;

            double red = 1.0;
            double green = 0.0;
            double blue = 0.0;

            // The elevation range is split into four equal bands; for example, a minimum of 0 and
            // a maximum of 100 give a step of 25 and band edges at 25, 50 and 75.
            double step = (m_MaxElevation - m_MinElevation) / 4.0;
            double MinTopElevTo = m_MinElevation + step;

            double MinMiddleElevFrom = m_MinElevation + step * 2;
            double MinMiddleElevTo = m_MinElevation + step * 3;

            VertexPositionColor[] vpc = new VertexPositionColor[vertices.Count];
            VertexPositionColor[] vpcWireframe = new VertexPositionColor[vertices.Count];

            foreach (UInt32 key in vertices.Keys)
            {
                NLLocation loc = vertices[key];
                vpc[key - 1].Position = new Vector3((float)loc.x, (float)loc.y, (float)loc.z);
                vpcWireframe[key - 1].Position = new Vector3((float)loc.x, (float)loc.y, (float)loc.z);

                double currentElev = loc.z;

                // The four ranges together cover every elevation, so each vertex gets fresh colour
                // values running red, yellow, green, cyan, blue from low to high. With the example
                // bands, 10 gives (1, 0.4, 0), 30 gives (0.8, 1, 0), 60 gives (0, 1, 0.4) and 90
                // gives (0, 0.4, 1).
                if (currentElev < MinTopElevTo)
                {
                    red = 1;
                    green = 1 * (currentElev - m_MinElevation) / (MinTopElevTo - m_MinElevation);
                    blue = 0;
                }
                if (currentElev >= MinTopElevTo && currentElev < MinMiddleElevFrom)
                {
                    red = 1 - 1 * (currentElev - MinTopElevTo) / (MinMiddleElevFrom - MinTopElevTo);
                    green = 1;
                    blue = 0;
                }
                if (currentElev >= MinMiddleElevFrom && currentElev < MinMiddleElevTo)
                {
                    red = 0;
                    green = 1;
                    blue = 1 * (currentElev - MinMiddleElevFrom) / (MinMiddleElevTo - MinMiddleElevFrom);
                }
                if (currentElev >= MinMiddleElevTo)
                {
                    red = 0;
                    green = 1 - 1 * (currentElev - MinMiddleElevTo) / (m_MaxElevation - MinMiddleElevTo);
                    blue = 1;
                }

                vpc[key - 1].Color = new Microsoft.Xna.Framework.Color((float)red, (float)green, (float)blue, 1f);
                // Wireframe vertices share the shaded positions but are all black, so the lines
                // show on every band colour.
                vpcWireframe[key - 1].Color = Microsoft.Xna.Framework.Color.Black;

                avgElev = avgElev + currentElev;
            }

            // The mean of all vertex elevations becomes the camera's target height; elevations of
            // 10, 20 and 60 give 30.
            avgElev = avgElev / vertices.Count;

            // Write-only buffers are filled once here and afterwards only drawn, never read back.
            m_VertexBuffer = new VertexBuffer(base.GraphicsDevice, VertexPositionColor.VertexDeclaration, vertices.Count, BufferUsage.WriteOnly);
            m_VertexBuffer.SetData<VertexPositionColor>(vpc);

            m_WireframeVertexBuffer = new VertexBuffer(base.GraphicsDevice, VertexPositionColor.VertexDeclaration, vertices.Count, BufferUsage.WriteOnly);
            m_WireframeVertexBuffer.SetData<VertexPositionColor>(vpcWireframe);
        }

        /// <summary>
        /// Converts one-based indices to zero-based sixteen-bit values, so the triangle 1, 2, 3
        /// becomes 0, 1, 2. The same array goes into both the shaded and the wireframe index buffer
        /// because both passes draw the same triangles. Sixteen-bit indices can address at most
        /// 65536 vertices.
        /// </summary>
        private void CreateIndexBuffers(List<ushort> indices)
        {
            ushort[] zeroBasedIndices = new ushort[indices.Count];
            int i = 0;
            foreach (ushort index in indices)
            {
                zeroBasedIndices[i++] = (ushort)(index - 1);
            }

            m_IndexBuffer = new IndexBuffer(base.GraphicsDevice, IndexElementSize.SixteenBits, indices.Count, BufferUsage.WriteOnly);
            m_IndexBuffer.SetData<ushort>(zeroBasedIndices);

            m_WireframeIndexBuffer = new IndexBuffer(base.GraphicsDevice, IndexElementSize.SixteenBits, indices.Count, BufferUsage.WriteOnly);
            m_WireframeIndexBuffer.SetData<ushort>(zeroBasedIndices);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            // Releases the button components, the three surface data objects, the textures built
            // in LoadContent and the offscreen target.
            m_ViewButtons.Dispose();

            if (m_SurfaceSelection != null)
                m_SurfaceSelection.Dispose();

            // Disposing a SurfaceData also frees the buffers that m_VertexBuffer and the other
            // shared fields reference, so those fields are not disposed separately.
            if (m_MeasuredSurfaceData != null)
                m_MeasuredSurfaceData.Dispose();
            if (m_PrimarySurfaceData != null)
                m_PrimarySurfaceData.Dispose();
            if (m_SecondarySurfaceData != null)
                m_SecondarySurfaceData.Dispose();

            m_CursorTexture.Dispose();
            m_FrontTexture.Dispose();
            m_FrontSelectedTexture.Dispose();
            m_PlanTexture.Dispose();
            m_PlanSelectedTexture.Dispose();
            m_RightTexture.Dispose();
            m_RightSelectedTexture.Dispose();
            m_Front4Texture.Dispose();
            m_Front4SelectedTexture.Dispose();
            m_Front3Texture.Dispose();
            m_Front3SelectedTexture.Dispose();
            m_Front1Texture.Dispose();
            m_Front1SelectedTexture.Dispose();
            m_Front2Texture.Dispose();
            m_Front2SelectedTexture.Dispose();
            m_SurfaceSelectionTexture.Dispose();
            m_MeasuredCheckedTexture.Dispose();
            m_MeasuredUncheckedTexture.Dispose();
            m_PrimaryGrayoutTexture.Dispose();
            m_SecondaryCheckedTexture.Dispose();
            m_SecondaryUncheckedTexture.Dispose();
            m_SecondaryCheckedSelectedTexture.Dispose();
            m_SecondaryUncheckedSelectedTexture.Dispose();
            m_SecondaryGrayoutTexture.Dispose();
            m_MeasuredUncheckedSelectedTexture.Dispose();
            m_MeasuredGrayoutTexture.Dispose();
            m_PrimaryCheckedTexture.Dispose();
            m_PrimaryUncheckedTexture.Dispose();
            m_PrimaryCheckedSelectedTexture.Dispose();
            m_PrimaryUncheckedSelectedTexture.Dispose();
            m_MeasuredCheckedSelectedTexture.Dispose();

            m_OffscreenTarget.Dispose();

        }

        #endregion
        #endregion

        #region Public methods
        #region Update and Draw Methods

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // the last mouse state is updated by the InputHelper Update
            m_InputHelper.Update(gameTime, m_Logger);

            // Zoom handling runs only on digitizer systems; while a zoom gesture is active it
            // replaces mouse handling for that frame.
            if (m_IsTouchSupported)
            {
                // Any exception in the zoom handling is swallowed, for example when
                // ScreenToSurface yields no point because no surface is current; the early return
                // is then skipped and the frame goes on to mouse handling.
                try
                {
                    if (m_IsZooming)
                    {
                        int zoomChange = System.Math.Abs(this.m_PreviousZoomDistance - this.m_ZoomDistance);

                        if (zoomChange > m_MinZoomError)
                        {
                            double zoomFactor = 1;

                            // Example: distances of 200 and then 240 change by 40, above the
                            // threshold of 20, giving a factor of 1.2; a previous distance of zero
                            // keeps the factor at 1.
                            if (m_PreviousZoomDistance != 0)
                                zoomFactor = (double)m_ZoomDistance / m_PreviousZoomDistance;

                            Point avgLoc = new Point(m_Graphics.PreferredBackBufferWidth / 2, m_Graphics.PreferredBackBufferHeight / 2);

                            // The screen centre and the gesture's start point are both projected
                            // onto the surface plane, and the pan below is derived from the offset
                            // that Inverse reports between them.
                            ScreenToSurface(new Vector2(avgLoc.X, avgLoc.Y), out Vector3? centerPoint);
                            NLLocation pcL = new NLLocation(centerPoint.Value.X, centerPoint.Value.Y, centerPoint.Value.Z);

                            ScreenToSurface(new Vector2(m_GestureStartPoint.X, m_GestureStartPoint.Y), out Vector3? startPoint);
                            NLLocation ncL = new NLLocation(startPoint.Value.X, startPoint.Value.Y, startPoint.Value.Z);

                            pcL.Inverse(ncL, out double distance, out double dX, out double dY, out double dZ);

                            // Half of (factor - 1) of dX and dY is used, so a factor of 1.2 takes
                            // 0.1 of each.
                            double x = pcL.x + dX * (zoomFactor - 1) / 2;
                            double y = pcL.y + dY * (zoomFactor - 1) / 2;

                            NLLocation nLocation1 = new NLLocation(x, y);

                            // X is negated relative to Y, and both flip again for any grid other
                            // than Easting_SW. Example: dX of 10 and dY of -4 at a factor of 1.2
                            // give moveX -1 and moveY -0.4, or 1 and 0.4 on those other grids.
                            float moveX = (float)(-(nLocation1.x - pcL.x));
                            float moveY = (float)(nLocation1.y - pcL.y);

                            if (m_GridCoordinate != GridCoordinate.Easting_SW)
                            {
                                moveX = -moveX;
                                moveY = -moveY;
                            }

                            m_Camera.PanHorizontally(moveX);
                            m_Camera.PanVertically(moveY);

                            // The zoom step is a fixed 5 in either direction, and the factor only
                            // chooses the sign; a factor of exactly 1 takes the negative step.
                            if (zoomFactor <= 1)
                                m_Camera.Zoom(-5.0f);
                            else if (zoomFactor > 1)
                                m_Camera.Zoom(5.0f);

                            // The reference distance advances only when a step is applied, so
                            // small changes build up until they pass the threshold.
                            m_PreviousZoomDistance = m_ZoomDistance;
                        }

                        // In every frame of an active zoom the drag anchor is cleared and the
                        // camera returns to plan view, even when no zoom step was applied.
                        ResetMouseState();

                        if (m_Camera != null)
                        {
                            m_Camera.SetPlanView();
                        }

                        // Returning here skips mouse handling and base.Update for the frame, so
                        // registered components are not updated while a zoom is in progress.
                        return;
                    }
                }
                catch (Exception)
                {
                }
            }

            if (m_IsInputEnabled)
            {
                //ignore moving on top of the dropdown items
                if (m_SurfaceSelection != null && m_SurfaceSelection.IsTexurePressed())
                    return;

                // While a view button or a list entry is pressed, no drag is applied, so pressing
                // a button does not move the camera.
                if (m_ViewButtons.IsTexurePressed())
                    return;

                MouseState mouseState = m_InputHelper.MouseState;

                // remember where the left button went down
                if (mouseState.LeftButton == ButtonState.Pressed && (m_InputHelper.LastMouseState.LeftButton == ButtonState.Released))
                {
                    m_MouseDownPos = m_InputHelper.MousePos;
                }

                // Each drag frame applies the movement since the anchor, and the anchor then moves
                // to the current position. pos2 in the handlers is therefore the previous frame's
                // position, and the movement is incremental.
                if (m_InputHelper.IsMouseDragged())
                {
                    if (m_Camera != null && m_MouseDownPos != null)
                    {
                        if (m_MouseDownPos.Value.X != m_InputHelper.MousePos.X || m_MouseDownPos.Value.Y != m_InputHelper.MousePos.Y)
                        {
                            // The selected view button picks the drag behaviour: front pans,
                            // front4 zooms by vertical movement, and any other selection orbits.
                            var viewType = GetViewType();
                            switch (viewType)
                            {
                                case ViewTypes.Front:
                                    {
                                        PanFrontView(m_InputHelper.MousePos, m_MouseDownPos.Value);
                                        break;
                                    }
                                case ViewTypes.Right:
                                    {
                                        ZoomRightView(m_InputHelper.MousePos, m_MouseDownPos.Value);
                                        break;
                                    }
                                case ViewTypes.Plan:
                                    {
                                        // Pixel deltas are divided by 200 before orbiting, so a
                                        // 100-pixel horizontal drag passes 0.5.
                                        var xDis = (m_InputHelper.MousePos.X - m_MouseDownPos.Value.X) / 200.0f;
                                        var zDis = (m_InputHelper.MousePos.Y - m_MouseDownPos.Value.Y) / 200.0f;

                                        m_Camera.Orbit(xDis, zDis);
                                        break;
                                    }
                            }
                        }
                    }
                    //restore mouse state
                    m_MouseDownPos = m_InputHelper.MousePos;
                }

                // The cursor follows the mouse even when no button is held.
                if (m_InputHelper.IsMouseMoved())
                {
                    m_CursorPosition = m_InputHelper.MousePos;
                }
            }

            base.Update(gameTime);
        }
        
        /// <summary>
        /// Example: 90 degrees gives pi / 2 ≈ 1.5708.
        /// </summary>
        public static float ToRadians(float degrees)
        {
            return MathHelper.Pi * degrees / 180.0f;
        }
        
        private ViewTypes GetViewType()
        {
            // Compares the button bar's selected texture by reference with the front and front4
            // textures; anything else, including no selection, counts as plan.
            if (m_ViewButtons.SelectedTexture != m_FrontTexture)
            {
                if (m_ViewButtons.SelectedTexture == m_Front4Texture)
                    return ViewTypes.Right;
                else
                    return ViewTypes.Plan;
            }

            return ViewTypes.Front;
        }

        /// <summary>
        /// Pans by the world distance between the surface-plane projections of the current and the
        /// previous pointer position, separately for each screen axis. For X it projects the
        /// current point and a point with the previous X at the current Y, so only horizontal
        /// motion counts; Y works the same way with the current X. Nothing is applied for an axis
        /// whose projection fails.
        /// </summary>
        private void PanFrontView(Vector2 pos1, Vector2 pos2)
        {
            float x = 0;
            if (pos1.X - pos2.X != 0.0f)
            {
                if (ScreenToSurface(new Vector2(pos1.X, pos1.Y), out Vector3? p1) && ScreenToSurface(new Vector2(pos2.X, pos1.Y), out Vector3? p2))
                {
                    Vector3 temp = new Vector3(p1.Value.X - p2.Value.X, p1.Value.Y - p2.Value.Y, p1.Value.Z - p2.Value.Z);
                    x = temp.Length();
                    if (x > 0.0f)
                    {
                        // Moving left, where the current X is less than the previous X, makes the
                        // horizontal distance negative; moving up does the same for the vertical
                        // distance below.
                        if (pos1.X < pos2.X)
                        {
                            x = -x;
                        }
                        m_Camera.PanHorizontally(x);
                    }
                }
            }

            float y = 0;
            if (pos1.Y - pos2.Y != 0)
            {
                if (ScreenToSurface(new Vector2(pos1.X, pos1.Y), out Vector3? p1) && ScreenToSurface(new Vector2(pos1.X, pos2.Y), out Vector3? p2))
                {
                    Vector3 temp = new Vector3(p1.Value.X - p2.Value.X, p1.Value.Y - p2.Value.Y, p1.Value.Z - p2.Value.Z);
                    y = temp.Length();
                    if (y > 0.0f)
                    {
                        if (pos1.Y < pos2.Y)
                        {
                            y = -y;
                        }
                        m_Camera.PanVertically(y);
                    }
                }
            }
        }

        /// <summary>
        /// Zooms by the vertical pixel movement with its sign reversed: dragging up 10 pixels
        /// passes 10 and dragging down 10 pixels passes -10.
        /// </summary>
        private void ZoomRightView(Vector2 pos1, Vector2 pos2)
        {
            m_Camera.Zoom(-(pos1.Y - pos2.Y));
        }

        /// <summary>
        /// Projects a screen position onto the plane through the surface centre
        /// </summary>
        /// <param name="touchPos"></param>
        /// <param name="result"></param>
        /// <returns></returns>		
        private bool ScreenToSurface(Vector2 touchPos, out Vector3? result)
        {
            // Returns false with a null result when no surface is current; otherwise the method
            // returns true.
            IDesignSurface localTerrain = m_CurrentSurface;
            if (localTerrain == null)
            {
                // this code may be run when terrain is not ready.
                result = null;
                return false;
            }

            // The ray runs from the camera through the given screen point.
            Ray r = m_Camera.ScreenToRay(touchPos);
            // The plane faces the camera and passes through the surface centre: with normal n, d =
            // -n·c makes n·x + d zero at the centre. Example: a normal of (0, 0, -1) and a centre
            // Z of 50 give d = 50.
            float d = -Vector3.Dot(m_Camera.Direction, m_SurfaceCenter);
            Plane p = new Plane(m_Camera.Direction, d);

            float? intersection = r.Intersects(p);

            Vector3 pos;
            // When the ray misses the plane, the point is taken along the ray at a distance equal
            // to the camera's height above the centre.
            if (intersection.HasValue)
                pos = r.Position + r.Direction * intersection.Value;
            else
                pos = r.Position + r.Direction * (r.Position.Z - m_SurfaceCenter.Z);

            result = new Vector3(pos.X, pos.Y, pos.Z);

            return true;
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            //draw offscreen rendering for image
            GraphicsDevice.SetRenderTarget(m_OffscreenTarget);

            // Clearing to transparent leaves only the pole's pixels to cover the scene when the
            // target is drawn later with alpha blending.
            GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Transparent);

            // The standard pole is drawn in a camera-relative frame: the view looks from the
            // origin along the camera direction with the camera's up vector, and the model sits 2
            // units ahead. It therefore stays centred in the target while its apparent rotation
            // follows the camera's orientation.
            foreach (ModelMesh mesh in m_StandardPoleModel.Meshes)
            {
                foreach (BasicEffect basicEffect in mesh.Effects)
                {
                    basicEffect.EnableDefaultLighting();

                    float scale = m_IsPortrait ? 0.00008f : 0.0001f;
                    // As with the dart, grids other than Easting_SW get an extra 180-degree turn,
                    // here about Y.
                    if (m_GridCoordinate == GridCoordinate.Easting_SW)
                        basicEffect.World = Matrix.CreateScale(scale) * Matrix.CreateRotationX(ToRadians(90)) * Matrix.CreateTranslation(Vector3.Normalize(m_Camera.Direction) * 2.0f);
                    else
                        basicEffect.World = Matrix.CreateScale(scale) * Matrix.CreateRotationY(ToRadians(180)) * Matrix.CreateRotationX(ToRadians(90)) * Matrix.CreateTranslation(Vector3.Normalize(m_Camera.Direction) * 2.0f);
                    basicEffect.View = Matrix.CreateLookAt(Vector3.Zero, Vector3.Normalize(m_Camera.Direction), Vector3.Normalize(m_Camera.Up));
                    // The 2-unit placement lies inside this projection's depth range of 1 to 10.
                    basicEffect.Projection = Matrix.CreatePerspectiveFieldOfView(ToRadians(45),
                                                                                        GraphicsDevice.Viewport.AspectRatio,
                                                                                         1, 10);
                }

                mesh.Draw();
            }

            //end render offscreen
            GraphicsDevice.SetRenderTarget(null);

            // Switching back to the back buffer and clearing it to white starts the visible frame.
            GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.White);

            if (m_VertexBuffer != null)
            {
                if (m_IndexBuffer != null)
                {
                    //Draw Shaded Surface of Design Surface
                    this.GraphicsDevice.SetVertexBuffer(m_VertexBuffer);
                    this.GraphicsDevice.Indices = m_IndexBuffer;
                    // The triangle count is the index count divided by 3; for example, 300 indices
                    // draw 100 triangles.
                    if (m_VertexCount > 0)
                    {
                        if (m_IndexCount > 0)
                        {
                            m_SurfaceEffect.View = m_Camera.View;
                            m_SurfaceEffect.Projection = m_Camera.Projection;

                            foreach (EffectPass effectPass in m_SurfaceEffect.CurrentTechnique.Passes)
                            {
                                effectPass.Apply();
                                this.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, m_VertexCount, 0, m_IndexCount / 3);
                            }
                        }
                    }
                }
            }

            //draw wire frame
            if (m_ShowWireframe)
            {
                if (m_WireframeVertexBuffer != null)
                {
                    if (m_WireframeIndexBuffer != null)
                    {
                        this.GraphicsDevice.SetVertexBuffer(m_WireframeVertexBuffer);
                        this.GraphicsDevice.Indices = m_WireframeIndexBuffer;

                        // The previous rasterizer state is saved and restored after the pass, so
                        // the later models and sprites render filled.
                        RasterizerState originalState = this.GraphicsDevice.RasterizerState;
                        RasterizerState wireframeState = new RasterizerState();
                        wireframeState.FillMode = FillMode.WireFrame;

                        wireframeState.MultiSampleAntiAlias = false;
                        this.GraphicsDevice.RasterizerState = wireframeState;

                        // Clearing only the depth buffer keeps the shaded image but lets the wire
                        // lines, which lie exactly on the same triangles, pass the depth test
                        // instead of competing with the surface.
                        this.GraphicsDevice.Clear(ClearOptions.DepthBuffer, Microsoft.Xna.Framework.Color.Transparent, base.GraphicsDevice.Viewport.MaxDepth, 0);

                        if (m_VertexCount > 0)
                        {
                            if (m_IndexCount > 0)
                            {
                                m_WireframeEffect.View = m_Camera.View;
                                m_WireframeEffect.Projection = m_Camera.Projection;

                                foreach (EffectPass effectPass in m_WireframeEffect.CurrentTechnique.Passes)
                                {
                                    effectPass.Apply();
                                    this.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, m_VertexCount, 0, m_IndexCount / 3);
                                }
                            }
                        }

                        this.GraphicsDevice.RasterizerState = originalState;
                    }
                }
            }

            if (m_ShowMapObjects)
            {
                if (m_Camera != null)
                {
                    if (m_MapObjectModels != null)
                    {
                        // Several map objects can share one model, so each mesh's effects receive
                        // that object's world matrix right before the mesh is drawn; View and
                        // Projection follow the current camera.
                        foreach (MapObjectModel mapObjectModel in m_MapObjectModels)
                        {
                            foreach (ModelMesh mesh in mapObjectModel.Model.Meshes)
                            {
                                foreach (BasicEffect basicEffect in mesh.Effects)
                                {
                                    basicEffect.World = mapObjectModel.World;
                                    basicEffect.View = m_Camera.View;
                                    basicEffect.Projection = m_Camera.Projection;

                                    basicEffect.EnableDefaultLighting();
                                }

                                mesh.Draw();
                            }
                        }
                    }
                }
            }

            // The button bar and, when it is open, the surface list are drawn after the 3D scene
            // so they appear on top of it.
            m_ViewButtons.DrawOnRequest(gameTime);

            if (m_SurfaceSelection != null)
            {
                m_SurfaceSelection.DrawOnRequest(gameTime);
            }

            // SpriteBatch with its default settings alpha-blends the offscreen target over the
            // scene.
            m_SpriteBatch.Begin();

            // Source rectangle: in landscape the part of the target from one third to five sixths
            // of its width, in portrait all of it. Example: a 400 by 225 target in landscape gives
            // x = 133 and a width of 200.
            Microsoft.Xna.Framework.Rectangle vRect = new Microsoft.Xna.Framework.Rectangle(m_IsPortrait ? 0 : m_OffscreenTarget.Width * 2 / 6, 0, m_IsPortrait ? m_OffscreenTarget.Width : m_OffscreenTarget.Width * 3 / 6, m_OffscreenTarget.Height);

            // The copy is placed at the bottom of the back buffer: at the left edge in landscape,
            // and a quarter of the target width in from the left in portrait.
            m_SpriteBatch.Draw(m_OffscreenTarget, new Vector2((m_IsPortrait ? m_OffscreenTarget.Width / 4 : 0), m_Graphics.PreferredBackBufferHeight - m_OffscreenTarget.Height),
                vRect, Microsoft.Xna.Framework.Color.White);

            if (m_CursorTexture != null)
            {
                // The cursor texture is centred on the last mouse position.
                m_SpriteBatch.Draw(m_CursorTexture, new Vector2(m_CursorPosition.X - (m_CursorTexture.Width / 2), m_CursorPosition.Y - (m_CursorTexture.Height / 2)));
            }

            m_SpriteBatch.End();

            base.Draw(gameTime);
        }
        #endregion
        #endregion


        /// <summary>
        /// Precomputed data for one surface: the triangulation and elevation range read from the
        /// surface, the mean elevation and the four GPU buffers built from them. The object owns
        /// the buffers, and Dispose nulls each field before releasing it, so a second Dispose does
        /// nothing.
        /// </summary>
        public class SurfaceData : IDisposable
        {
            public NLExtents Extents;
            /// <summary>
            /// The vertex map and the index list are kept so UpdateSurfaceView can take the counts
            /// and tell whether buffers exist.
            /// </summary>
            public Dictionary<UInt32, NLLocation> VertexDict;
            public List<ushort> Indices;
            public double MinElev;
            public double MaxElev;
            /// <summary>
            /// Mean vertex elevation, or 0 when no buffers were built.
            /// </summary>
            public double AvgElv;

            public VertexBuffer VerticesBuffer;
            public IndexBuffer IndicesBuffer;
            public VertexBuffer WireframeVerticesBuffer;
            public IndexBuffer WireframeIndicesBuffer;

            public void Dispose()
            {
                if (VerticesBuffer != null)
                {
                    VertexBuffer temp = VerticesBuffer;
                    VerticesBuffer = null;
                    temp.Dispose();
                }
                if (IndicesBuffer != null)
                {
                    IndexBuffer temp = IndicesBuffer;
                    IndicesBuffer = null;
                    temp.Dispose();
                }
                if (WireframeVerticesBuffer != null)
                {
                    VertexBuffer temp = WireframeVerticesBuffer;
                    WireframeVerticesBuffer = null;
                    temp.Dispose();
                }
                if (WireframeIndicesBuffer != null)
                {
                    IndexBuffer temp = WireframeIndicesBuffer;
                    WireframeIndicesBuffer = null;
                    temp.Dispose();
                }
            }
        }
    }
}
