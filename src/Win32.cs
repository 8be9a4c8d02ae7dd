using System;
using System.Runtime.InteropServices;

namespace ZensaLix
{
    public class Win32
    {
        // Used with WM_VSCROLL (277) to scroll the message boxes.
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
    }
}
