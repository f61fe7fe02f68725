// Stand-in replacement for Brimeto.Notelib (the maker's shared library, not available): only the members GeoQuick3D calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Brimeto.Notelib
{
    public static class NLWinAPI
    {
        public struct POINT
        {
            public int X;
            public int Y;

            public POINT(int x, int y)
            {
                X = x;
                Y = y;
            }
        }

        public enum SystemMetricFlags
        {
            SM_DIGITIZER = 94
        }

        // Win32 keeps a window's handle while the window lives; Mono's Windows Forms gives a window a new
        // one when its parent changes, so the windows are also found under the handles handed out before.
        private static readonly Dictionary<IntPtr, Control> s_Windows = new Dictionary<IntPtr, Control>();

        private static Control FromHandle(IntPtr hWnd)
        {
            Control control = Control.FromHandle(hWnd);
            if (control != null)
            {
                s_Windows[hWnd] = control;
                return control;
            }
            s_Windows.TryGetValue(hWnd, out control);
            return control;
        }

        public static IntPtr GetParent(IntPtr hWnd)
        {
            Control parent = FromHandle(hWnd)?.Parent;
            if (parent == null)
            {
                return IntPtr.Zero;
            }
            s_Windows[parent.Handle] = parent;
            return parent.Handle;
        }

        public static IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent)
        {
            Control child = FromHandle(hWndChild);
            if (child == null)
            {
                return IntPtr.Zero;
            }
            Control oldParent = child.Parent;
            if (child is Form form)
            {
                form.TopLevel = false;
            }
            child.Parent = FromHandle(hWndNewParent);
            return oldParent != null ? oldParent.Handle : IntPtr.Zero;
        }

        public static bool ScreenToClient(IntPtr hWnd, ref POINT pt)
        {
            Control control = FromHandle(hWnd);
            if (control == null)
            {
                return false;
            }
            Point p = control.PointToClient(new Point(pt.X, pt.Y));
            pt.X = p.X;
            pt.Y = p.Y;
            return true;
        }

        public static bool BringWindowToTop(IntPtr hWnd)
        {
            Control control = FromHandle(hWnd);
            if (control == null)
            {
                return false;
            }
            control.BringToFront();
            return true;
        }

        public static IntPtr SetFocus(IntPtr hWnd)
        {
            Control control = FromHandle(hWnd);
            if (control == null)
            {
                return IntPtr.Zero;
            }
            control.Focus();
            return hWnd;
        }

        public static bool DestroyWindow(IntPtr hWnd)
        {
            Control control = FromHandle(hWnd);
            if (control == null)
            {
                return false;
            }
            control.Dispose();
            return true;
        }

        public static int GetSystemMetrics(SystemMetricFlags index)
        {
            // This machine has no touch digitizer, so no touch input is reported (SM_DIGITIZER = 0).
            return 0;
        }
    }

    public static class NLWndProcHooker
    {
        public delegate int WndProcCallback(IntPtr hWnd, uint msg, uint wParam, int lParam, ref bool handled);

        // Hooks are only recorded: without the Win32 window procedure on Mono no message is dispatched to them.
        private static readonly Dictionary<IntPtr, Dictionary<uint, WndProcCallback>> s_Hooks = new Dictionary<IntPtr, Dictionary<uint, WndProcCallback>>();

        public static void HookWndProc(IntPtr hWnd, WndProcCallback callback, uint msg)
        {
            if (!s_Hooks.TryGetValue(hWnd, out Dictionary<uint, WndProcCallback> hooks))
            {
                hooks = new Dictionary<uint, WndProcCallback>();
                s_Hooks[hWnd] = hooks;
            }
            hooks[msg] = callback;
        }

        public static void UnhookWndProc(IntPtr hWnd, bool restoreWndProc)
        {
            s_Hooks.Remove(hWnd);
        }
    }

    public static class NLGestures
    {
        public struct POINTS
        {
            public short x;
            public short y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct GESTURE_NOTIFY
        {
            public int cbSize;
            public int dwFlags;
            public IntPtr hwndTarget;
            public POINTS ptsLocation;
            public int dwInstanceID;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct GESTURE_INFO
        {
            public int size;
            public int flags;
            public int ID;
            public IntPtr hwndTarget;
            public POINTS location;
            public int instanceID;
            public int sequenceID;
            public ulong allArgs;
            public int sizeExtraArgs;
        }

        public static bool GetGestureInfo(IntPtr hGestureInfo, ref GESTURE_INFO info)
        {
            if (hGestureInfo == IntPtr.Zero)
            {
                return false;
            }
            info = (GESTURE_INFO)Marshal.PtrToStructure(hGestureInfo, typeof(GESTURE_INFO));
            return true;
        }

        public static int DefWindowProc(IntPtr hWnd, uint msg, uint wParam, int lParam)
        {
            // Unlike the Win32 DefWindowProc, which carries out the default handling of a message,
            // this stub does nothing and always returns 0.
            return 0;
        }
    }
}
