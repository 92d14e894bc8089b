using System.Drawing;

namespace SMU_Auto_Cailbration.Properties
{
    /// <summary>
    /// The icons the code names. The original art is not in the project, so each is a blank
    /// (transparent) placeholder; like a resx resource, every read returns a new Bitmap.
    /// </summary>
    internal static class Resources
    {
        private static Bitmap Blank() => new Bitmap(16, 16);

        internal static Bitmap _01play => Blank();
        internal static Bitmap _01play_Color => Blank();
        internal static Bitmap _03stop => Blank();
        internal static Bitmap _03stop_Color => Blank();
        internal static Bitmap _06connected => Blank();
        internal static Bitmap _06connected_Color => Blank();
        internal static Bitmap Disconnection_Click => Blank();
    }
}
