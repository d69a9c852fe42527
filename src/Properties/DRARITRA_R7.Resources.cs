using System.Drawing;

namespace DRARITRA_R7.Properties
{
    /// <summary>
    /// Component icons. The art is missing, so each icon is a blank 24 x 24 placeholder.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap draritra_gjsx => new Bitmap(24, 24);
        internal static Bitmap draritra_hp => new Bitmap(24, 24);
        internal static Bitmap draritra_bl => new Bitmap(24, 24);
        internal static Bitmap draritra_zld => new Bitmap(24, 24);
    }
}
