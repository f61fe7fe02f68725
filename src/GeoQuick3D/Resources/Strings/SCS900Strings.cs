/*
 * Texts shown by the view. Item_MeasuredSurface labels the surface selection images. The fields
 * are writable statics.
 */
namespace Brimeto.SCS900.Resources.Strings
{
    public static class SCS900Strings
    {
        public static string Item_MeasuredSurface = "Measured surface";
        public static string Item_DesignSurface = "Design surface";
        public static string Menu_SecondSurface = "Second surface";
    }
}
