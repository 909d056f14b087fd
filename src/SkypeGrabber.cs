using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Grabber
{
    /// <summary>
    /// Takes the picture shown in Skype's open profile window off the screen (Windows only: user32).
    /// </summary>
    public class SkypeGrabber
    {
        private const uint WM_CLOSE = 0x0010;

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        private string _windowClass = ProfileWindowClass("");

        /// <summary>
        /// The window class of Skype's profile window: Skype 2.x uses the plain Delphi form class.
        /// </summary>
        private static string ProfileWindowClass(string skypeVersion)
        {
            return skypeVersion.StartsWith("2.") ? "TUserInfoForm" : "tUserInfoForm.UnicodeClass";
        }

        /// <summary>
        /// This function will be used to copy the open profile window of Skype from the screen.
        /// </summary>
        /// <param name="skypeVersion">The version of the running Skype client.</param>
        /// <returns>The picture, or null while no profile window is open.</returns>
        public Bitmap GetSkypeUserProfileBitmap(string skypeVersion)
        {
            _windowClass = ProfileWindowClass(skypeVersion);
            IntPtr hWnd = FindWindow(_windowClass, null);
            RECT rect;

            if (hWnd == IntPtr.Zero || !GetWindowRect(hWnd, out rect))
                return null;

            Bitmap bmp = new Bitmap(rect.Right - rect.Left, rect.Bottom - rect.Top);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.CopyFromScreen(rect.Left, rect.Top, 0, 0, bmp.Size);
            }
            return bmp;
        }

        /// <summary>
        /// true while Skype's profile window is open.
        /// </summary>
        public bool UserWindowOpen
        {
            get { return FindWindow(_windowClass, null) != IntPtr.Zero; }
        }

        /// <summary>
        /// This function will be used to close Skype's profile window.
        /// </summary>
        public void CloseWindows()
        {
            IntPtr hWnd = FindWindow(_windowClass, null);
            if (hWnd != IntPtr.Zero)
                PostMessage(hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
