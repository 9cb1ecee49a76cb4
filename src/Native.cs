/*
 * Calls into Windows itself: the shell's Recycle Bin for Junk, and the desktop window manager for
 * the title bar colours. Each call returns or ignores Windows' answer instead of throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Sweepwise
{
    public static class Native
    {
        private const int S_OK = 0;
        // SHERB_NOCONFIRMATION | SHERB_NOPROGRESSUI | SHERB_NOSOUND
        private const uint EmptyQuietly = 0x1 | 0x2 | 0x4;
        private const int DWMWA_CAPTION_COLOR = 35, DWMWA_TEXT_COLOR = 36;

        // The 64-bit layout: the project builds without Prefer32Bit, so it runs as a 64-bit process
        // on 64-bit Windows.
        [StructLayout(LayoutKind.Sequential)]
        private struct SHQUERYRBINFO
        {
            public int cbSize;
            public long i64Size;
            public long i64NumItems;
        }

        [DllImport("shell32.dll", EntryPoint = "SHQueryRecycleBinW", CharSet = CharSet.Unicode)]
        private static extern int SHQueryRecycleBin(string rootPath, ref SHQUERYRBINFO info);

        [DllImport("shell32.dll", EntryPoint = "SHEmptyRecycleBinW", CharSet = CharSet.Unicode)]
        private static extern int SHEmptyRecycleBin(IntPtr hwnd, string rootPath, uint flags);

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

        /// <summary>
        /// Size and item count of the Recycle Bin on all drives; false when the shell refuses.
        /// </summary>
        public static bool QueryRecycleBin(out long size, out long count)
        {
            var info = new SHQUERYRBINFO { cbSize = Marshal.SizeOf(typeof(SHQUERYRBINFO)) };
            bool ok = SHQueryRecycleBin(null, ref info) == S_OK;
            size = ok ? info.i64Size : 0;
            count = ok ? info.i64NumItems : 0;
            return ok;
        }

        /// <summary>
        /// Empties the Recycle Bin on all drives without asking, showing progress or playing a sound.
        /// </summary>
        public static bool EmptyRecycleBin()
        {
            return SHEmptyRecycleBin(IntPtr.Zero, null, EmptyQuietly) == S_OK;
        }

        /// <summary>
        /// Gives the title bar the window's background and text colours. Windows before 11 refuses
        /// these attributes, and the title bar then keeps its own look.
        /// </summary>
        public static void StyleTitleBar(Window window)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            SetColour(hwnd, DWMWA_CAPTION_COLOR, window.Background as SolidColorBrush);
            SetColour(hwnd, DWMWA_TEXT_COLOR, window.Foreground as SolidColorBrush);
        }

        private static void SetColour(IntPtr hwnd, int attribute, SolidColorBrush brush)
        {
            if (brush == null) return;
            // A COLORREF holds red in its low byte.
            int colorref = brush.Color.R | brush.Color.G << 8 | brush.Color.B << 16;
            DwmSetWindowAttribute(hwnd, attribute, ref colorref, sizeof(int));
        }
    }
}
