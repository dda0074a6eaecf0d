/*
 * Shows a blocking Win32 message box in the active console session from code that may have no
 * desktop of its own, such as a service. It passes the button style to WTSSendMessage and returns
 * the clicked button as a WPF MessageBoxResult, and a failed send surfaces as a Win32Exception.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;

namespace RemotePowerManagement.ServicePlugIn
{
    /// <summary>
    /// Values equal the Win32 MB_ button style codes, so Show passes them to WTSSendMessage
    /// unchanged.
    /// </summary>
    public enum MessageBoxButtons : int
    {
        OK = 0,
        OKCancel = 1,
        AbortRetryIgnore = 2,
        YesNoCancel = 3,
        YesNo = 4,
        RetryCancel = 5,
    }
    public class MessageBox
    {
        [DllImport("kernel32.dll")]
        private static extern int WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSSendMessage(
          IntPtr hServer,
          [MarshalAs(UnmanagedType.I4)] int SessionId,
          String pTitle,
          [MarshalAs(UnmanagedType.U4)] int TitleLength,
          String pMessage,
          [MarshalAs(UnmanagedType.U4)] int MessageLength,
          [MarshalAs(UnmanagedType.U4)] int Style,
          [MarshalAs(UnmanagedType.U4)] int Timeout,
          [MarshalAs(UnmanagedType.U4)] out int pResponse,
          bool bWait);
        private static IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;
        /// <summary>
        /// Read once when the type is first used, so a later change of console session is not seen
        /// by Show.
        /// </summary>
        private static int WTS_CURRENT_SESSION = WTSGetActiveConsoleSessionId();

        public static MessageBoxResult Show(string title, string text, MessageBoxButtons messageBoxButtons)
        {

            int msgboxStyle = (int)messageBoxButtons;
            int pResponse = 0;

            // With bWait true and a timeout of zero, the call blocks this thread until the user
            // answers.
            bool sent = WTSSendMessage(WTS_CURRENT_SERVER_HANDLE,
                           WTS_CURRENT_SESSION,
                           title,
                           title.Length,
                           text,
                           text.Length,
                           msgboxStyle,
                           0,
                           out pResponse,
                           true);

            // Read straight after the call, before any other call can overwrite the thread's last
            // error.
            int win32error = Marshal.GetLastWin32Error();
            if (!sent)
            {
                throw new Win32Exception(win32error);
            }
            // Response codes such as 6 for Yes and 7 for No line up with MessageBoxResult values,
            // so a plain cast maps them.
            return (MessageBoxResult)pResponse; //This should be the same as return value; 
        }
    }
}
