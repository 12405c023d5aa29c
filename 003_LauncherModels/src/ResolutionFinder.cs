/*
 * Reads a display's pixel resolution through GDI: it creates a device context for a named display
 * device, queries the desktop horizontal and vertical resolution from it, then deletes the
 * context.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Launcher.Models
{
    public static class ResolutionFinder
    {
        [DllImport("gdi32.dll")]
        static extern int GetDeviceCaps(System.IntPtr hdc, int nIndex);

        [DllImport("gdi32.dll")]
        static extern System.IntPtr CreateDC(string lpszDriver, // driver name
            string lpszDevice, // device name
            string lpszOutput, // not used; should be NULL
            System.IntPtr lpInitData // optional printer data
        );

        [DllImport("gdi32.dll")]
        static extern bool DeleteDC(System.IntPtr hdc);


        public static Rectangle GetResolution(Screen screen)
        {
            return GetResolution(screen.DeviceName);
        }
        public static Rectangle GetResolution(string deviceName)
        {
            // create a DC for the monitor
            System.IntPtr hDC = CreateDC(null, deviceName, null, System.IntPtr.Zero);
            // When the device context cannot be created, an empty rectangle is returned, which
            // Monitors records as 0 by 0.
            if (hDC == System.IntPtr.Zero)
            {
                return new Rectangle(0, 0, 0, 0);
            }

            // get the size
            int PhysicalScreenHeight, PhysicalScreenWidth;
            // Graphics wraps the created context; GetHdc and ReleaseHdc bracket the raw
            // GetDeviceCaps calls, and the context itself is deleted only after the Graphics is
            // disposed.
            using (Graphics graphics = Graphics.FromHdc(hDC))
            {
                System.IntPtr hdc = graphics.GetHdc();
                PhysicalScreenHeight = GetDeviceCaps(hdc, (int)DeviceCap.DESKTOPVERTRES);
                PhysicalScreenWidth = GetDeviceCaps(hdc, (int)DeviceCap.DESKTOPHORZRES);
                graphics.ReleaseHdc(hdc);
            }
            DeleteDC(hDC);

            // Only width and height carry information; the origin is always 0,0, not the screen's
            // desktop position.
            return new Rectangle(0, 0, PhysicalScreenWidth, PhysicalScreenHeight);
        }
        
        public enum DeviceCap : int
        {
            VERTRES = 10,
            HORZRES = 11,

            DESKTOPVERTRES = 117,
            DESKTOPHORZRES = 118
        }
    }
}
