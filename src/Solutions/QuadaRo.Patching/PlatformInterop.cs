/*
 * Finds top-level help viewer windows of class "HH Parent" whose titles mention the product and
 * asks each one to close. EnumWindows calls EnumWindow for every top-level window, passing a
 * GCHandle that points at a list. The callback keeps the windows that isTSHelpWindow accepts, and
 * CloseTSHelpWindows then posts WM_CLOSE to each collected handle without waiting for it to close.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;

namespace QuadaRo.Patching
{
    /// <summary>
    /// Matches the native EnumWindows callback shape; returning false stops the enumeration.
    /// </summary>
    public delegate bool EnumWindowProc(IntPtr hWnd, IntPtr parameter);

    public static class PlatformInterop
    {
        public static void CloseTSHelpWindows()
        {
            List<IntPtr> tsHelpWindows = getTSHelpWindows();
            // Post message to close them. 
            foreach (IntPtr window in tsHelpWindows)
            {
                // PostMessage only queues the request and returns at once, so windows may still be
                // open when this method finishes.
                PInvoke.PostMessage(window, (uint)PInvoke.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Build the list of TS Help Windows
        /// </summary>
        static List<IntPtr> getTSHelpWindows()
        {
            List<IntPtr> windowHandles = new List<IntPtr>();
            // The handle carries the managed list through the native call as an IntPtr; it is
            // freed in finally even if enumeration throws.
            GCHandle listHandle = GCHandle.Alloc(windowHandles);
            try
            {
                // The delegate stays referenced by this local for the whole synchronous
                // EnumWindows call.
                EnumWindowProc childProc = new EnumWindowProc(EnumWindow);
                PInvoke.EnumWindows(childProc, GCHandle.ToIntPtr(listHandle));
            }
            finally
            {
                if (listHandle.IsAllocated)
                    listHandle.Free();
            }
            return windowHandles;
        }

        static bool EnumWindow(IntPtr handle, IntPtr pointer)
        {
            GCHandle gch = GCHandle.FromIntPtr(pointer);
            List<IntPtr> list = gch.Target as List<IntPtr>;
            if (list == null)
            {
                // Ends the enumeration early if the passed pointer does not lead to a list.
                return false;
            }
            else
            {
                if (isTSHelpWindow(handle))
                    list.Add(handle);
                return true;
            }
        }

        /// <summary>
        /// Determine if a window is the TS Help Window
        /// </summary>
        private static bool isTSHelpWindow(IntPtr hWnd)
        {
            const int nChars = 128;
            StringBuilder Buff = new StringBuilder(nChars);

            // A return of 0 means the class name could not be read, which counts as no match.
            int r = PInvoke.GetClassName(hWnd, Buff, nChars);
            if (r != 0)
            {
                if (string.Compare(Buff.ToString(), "HH Parent", true) == 0)
                {
                    int len = PInvoke.GetWindowTextLength(hWnd);
                    // One extra character leaves room for the terminator, so a 20-character title
                    // gets capacity 21.
                    StringBuilder windowText = new StringBuilder(len + 1);
                    PInvoke.GetWindowText(hWnd, windowText, windowText.Capacity);
                    string title = windowText.ToString().ToLower();
                    // The title is lowered first, so "QuadaRo Help" matches "quadaro".
                    if (title.Contains("quadaro") || title.Contains("easylanguage")) 
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                    return false;
            }
            else
                return false;
        }
    }
}
