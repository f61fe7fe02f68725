namespace Brimeto.SCS900.Framework.Classes
{
    public enum View3D_MapObjectTypes
    {
        Observed,
        Design,
        Observer,
        Standard
    }

    /// <summary>
    /// An object of the map drawn in the 3D view at its position, as wide as Width3D.
    /// </summary>
    public class View3D_MapObject
    {
        public float X;
        public float Y;
        public float Z;
        public float Width3D;
        public View3D_MapObjectTypes ObjectType;
    }
}
