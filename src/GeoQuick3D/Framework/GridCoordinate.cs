namespace Brimeto.SCS900.Framework.Converters
{
    /// <summary>
    /// Direction of the grid axes: easting grows to the right, northing up (SW) or down (NW).
    /// </summary>
    public enum GridCoordinate
    {
        /// <summary>
        /// Northing grows upward; the tests host the view with this.
        /// </summary>
        Easting_SW,
        Easting_NW
    }
}
