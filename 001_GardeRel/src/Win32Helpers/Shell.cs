/*
 * Exposes the shell32 call that sets this process's explicit AppUserModelID, declared with
 * SetLastError.
 */
using System.Runtime.InteropServices;

namespace Win32Helpers
{
    public class Shell
    {
        [DllImport("shell32.dll", SetLastError = true)]
        public static extern void SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string AppID);
    }
}
