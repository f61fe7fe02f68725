/*
 * Holds one shared string constant, the font name "Arial".
 */
namespace Brimeto.SCS900.Constants
{
    public static class Constants
    {
        public const string ViewFontName = "Arial";
    }
}
