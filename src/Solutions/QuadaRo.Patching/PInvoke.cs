/*
 * Declares user32 calls to enumerate top-level windows, read their class names and titles, and
 * post them messages such as WM_CLOSE, which asks a window to close.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace QuadaRo.Patching
{
    public static class PInvoke
    {
        public const int WM_CLOSE = 0x0010;

        [DllImport("user32.dll")]
        public static extern bool EnumWindows(EnumWindowProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowTextLength(IntPtr hWnd);

        /// <summary>
        /// GetWindowText copies at most nMaxCount characters including the terminating null, so a
        /// buffer sized from GetWindowTextLength needs one more.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
    }
}
