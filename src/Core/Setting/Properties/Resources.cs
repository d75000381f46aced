/*
 * Each image property returns a blank 16×16 image built anew on every read, so no image is cached
 * and two reads give two separate objects.
 */
using System.Drawing;

namespace Core.Setting.Properties
{
    /// <summary>
    /// 選單圖示與下單機圖示. The art is missing: each is a blank placeholder of its size.
    /// </summary>
    internal static class Resources
    {
        private static Bitmap Blank()
        {
            // The default pixel format has an alpha channel and a new bitmap's pixels are zero, so
            // the image is fully transparent.
            return new Bitmap(16, 16);
        }

        private static Icon BlankIcon()
        {
            // GetHicon makes an icon handle from a fresh blank bitmap, and Icon.FromHandle wraps
            // it as a 16×16 Icon.
            return Icon.FromHandle(Blank().GetHicon());
        }

        /// <summary>
        /// Each getter calls Blank again rather than keeping one shared bitmap.
        /// </summary>
        internal static Bitmap Disconnect { get { return Blank(); } }
        internal static Bitmap GvMonitorViewer { get { return Blank(); } }
        internal static Bitmap ConnParams { get { return Blank(); } }
        internal static Bitmap OrderManager { get { return Blank(); } }
        internal static Bitmap CommonSettings { get { return Blank(); } }
        internal static Bitmap InventoryRollOver { get { return Blank(); } }
        internal static Bitmap AlarmSetting { get { return Blank(); } }
        internal static Bitmap LogViewer { get { return Blank(); } }

        /// <summary>
        /// Each icon getter likewise creates a new Icon on every read.
        /// </summary>
        internal static Icon FenviviaFuture { get { return BlankIcon(); } }
        internal static Icon FenviviaStock { get { return BlankIcon(); } }
        internal static Icon ObberaICon { get { return BlankIcon(); } }
        internal static Icon CapitalLogo { get { return BlankIcon(); } }
        internal static Icon ConcordsLogo { get { return BlankIcon(); } }
        internal static Icon ZALSAVIOLogo { get { return BlankIcon(); } }
        internal static Icon PresidentICon { get { return BlankIcon(); } }
        internal static Icon EVTAVIK_logo_F { get { return BlankIcon(); } }
        internal static Icon EVTAVIK_logo_S { get { return BlankIcon(); } }
        internal static Icon SolviTecLogo { get { return BlankIcon(); } }
    }
}
