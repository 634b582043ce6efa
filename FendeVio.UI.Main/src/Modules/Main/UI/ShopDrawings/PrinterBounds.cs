using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Runtime.InteropServices;

namespace FendeVio.Modules.Main.UI.ShopDrawings
{
    /// <summary>
    /// The page's margin bounds as the printer sees them: the print origin is the printable area's
    /// corner, not the paper's, so the margins are moved by the printer's hard margins (in hundredths
    /// of an inch, like the bounds).
    /// </summary>
    internal class PrinterBounds
    {
        private const int PHYSICALOFFSETX = 112;
        private const int PHYSICALOFFSETY = 113;
        private const int LOGPIXELSX = 88;
        private const int LOGPIXELSY = 90;

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int index);

        public PrinterBounds(PrintPageEventArgs e)
        {
            int offsetX, offsetY, dpiX, dpiY;
            var hdc = e.Graphics.GetHdc();
            try
            {
                offsetX = GetDeviceCaps(hdc, PHYSICALOFFSETX);
                offsetY = GetDeviceCaps(hdc, PHYSICALOFFSETY);
                dpiX = GetDeviceCaps(hdc, LOGPIXELSX);
                dpiY = GetDeviceCaps(hdc, LOGPIXELSY);
            }
            finally
            {
                e.Graphics.ReleaseHdc(hdc);
            }

            HardMarginLeft = dpiX == 0 ? 0 : offsetX * 100 / dpiX;
            HardMarginTop = dpiY == 0 ? 0 : offsetY * 100 / dpiY;

            var bounds = e.MarginBounds;
            bounds.Offset(-HardMarginLeft, -HardMarginTop);
            Bounds = bounds;
        }

        public int HardMarginLeft { get; }

        public int HardMarginTop { get; }

        public Rectangle Bounds { get; }
    }
}
