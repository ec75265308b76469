using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace AimColor
{
    // ----------------------------------------------------------------
    //  Effets de fenetre : coins arrondis de Windows 11
    // ----------------------------------------------------------------
    public static class WindowFx
    {
        const int DWMWA_WINDOW_CORNER_PREFERENCE = 33;
        const int DWMWCP_ROUND = 2;

        [DllImport("dwmapi.dll")]
        static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

        public static void Attach(Window w)
        {
            // The handle exists only from SourceInitialized. On an older Windows the call simply
            // fails and the window stays square.
            w.SourceInitialized += (s, e) =>
            {
                int pref = DWMWCP_ROUND;
                DwmSetWindowAttribute(new WindowInteropHelper(w).Handle, DWMWA_WINDOW_CORNER_PREFERENCE, ref pref, sizeof(int));
            };
        }
    }
}
