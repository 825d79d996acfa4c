/*
 * Supplies the form's images as fixed-size bitmaps (32, 16 or 64 pixels square), and every
 * property read builds a new empty Bitmap, so two reads never return the same object.
 */
using System.Drawing;

namespace BackupAgent.Properties
{
    // The form's images: blank placeholders (the pictures are not in the repository)
    internal static class Resources
    {
        internal static Bitmap cross { get { return new Bitmap(32, 32); } }
        internal static Bitmap tick { get { return new Bitmap(32, 32); } }
        internal static Bitmap folder_icon { get { return new Bitmap(16, 16); } }
        internal static Bitmap folder_plus_icon { get { return new Bitmap(16, 16); } }
        internal static Bitmap bs_static { get { return new Bitmap(64, 64); } }
        internal static Bitmap bs_anim { get { return new Bitmap(64, 64); } }
    }
}
