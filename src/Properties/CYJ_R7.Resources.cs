/*
 * Supplies the plug-in's component icons as static bitmap properties. Each property is
 * expression-bodied, so every read allocates a new 24 by 24 Bitmap and two reads never return the
 * same instance.
 */
using System.Drawing;

namespace CYJ_R7.Properties
{
    /// <summary>
    /// Component icons. The art is missing, so each icon is a blank 24 x 24 placeholder.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap cyj_gdq => new Bitmap(24, 24);
        internal static Bitmap cyj_qxty => new Bitmap(24, 24);
        internal static Bitmap cyj_help => new Bitmap(24, 24);
        internal static Bitmap cyj_qxfx => new Bitmap(24, 24);
        internal static Bitmap cyj_xtc => new Bitmap(24, 24);
        internal static Bitmap cyj_mac => new Bitmap(24, 24);
        internal static Bitmap cyj_mc => new Bitmap(24, 24);
        internal static Bitmap cyj_jh => new Bitmap(24, 24);
        internal static Bitmap cyj_qmpy => new Bitmap(24, 24);
        internal static Bitmap cyj_pb => new Bitmap(24, 24);
        internal static Bitmap cyj_ck => new Bitmap(24, 24);
        internal static Bitmap cyj_jxg => new Bitmap(24, 24);
        internal static Bitmap cyj_tp => new Bitmap(24, 24);
    }
}
