using System;

namespace Brimeto.SCS900.Monogame3D.Classes
{
    /// <summary>
    /// What a drag does in the 3D view: pan (Front), zoom (Right) or orbit (Plan).
    /// </summary>
    public enum ViewTypes
    {
        Front,
        Right,
        Plan
    }

    public class DesignCompEventArgs : EventArgs
    {
        public int SelectedIndex;

        public DesignCompEventArgs(int selectedIndex)
        {
            SelectedIndex = selectedIndex;
        }
    }
}
