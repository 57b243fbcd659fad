using System.Drawing;

namespace Telmevio.Configuration.Properties
{
    /// <summary>
    /// The toolbar images of the text editor. Their art is missing, so each is a blank 16x16
    /// placeholder image.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap text_bold => new Bitmap(16, 16);
        internal static Bitmap text_italic => new Bitmap(16, 16);
        internal static Bitmap text_underline => new Bitmap(16, 16);
        internal static Bitmap text_align_left => new Bitmap(16, 16);
        internal static Bitmap text_align_center => new Bitmap(16, 16);
        internal static Bitmap text_align_right => new Bitmap(16, 16);
        internal static Bitmap font => new Bitmap(16, 16);
        internal static Bitmap color_swatch => new Bitmap(16, 16);
        internal static Bitmap tag => new Bitmap(16, 16);
    }
}
