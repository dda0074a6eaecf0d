/*
 * Shuts down the local machine from the calling process. It opens the process token, enables
 * SeShutdownPrivilege on it, and then calls InitiateSystemShutdown, which shows the resource
 * message for a 30-second countdown without a reboot.
 */
using System;

using System.Runtime.InteropServices;

namespace RemotePowerManagement.ServicePlugIn
{
    public static class Win32ShutDown
    {
        internal const int SE_PRIVILEGE_ENABLED = 2;
        internal const int TOKEN_QUERY = 8;
        internal const int TOKEN_ADJUST_PRIVILEGES = 32;
        internal const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";
        /// <summary>
        /// Mirrors TOKEN_PRIVILEGES holding one LUID_AND_ATTRIBUTES. Pack = 1 keeps it at 4 + 8 + 4
        /// = 16 bytes with no padding before the 8-byte Luid, matching the native layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TokPriv1Luid
        {
            public Int32 Count;
            public long Luid;
            public Int32 Attr;
        }


        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32.dll", ExactSpelling = true)]
        internal static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);
        [DllImport("advapi32.dll")]
        internal static extern bool LookupPrivilegeValue(string host, string name,
            ref long pluid);
        [DllImport("advapi32.dll", ExactSpelling = true)]
        internal static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall,
            ref TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool InitiateSystemShutdown(string lpMachineName, string lpMessage, int dwTimeout, bool bForceAppsClosed, bool bRebootAfterShutdown);
        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern bool SetProcessShutdownParameters(int dwLevel, int dwFlags);
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr hObject);

        public static void Do()
        {
            string dialogMessage = Properties.Resources.SHUTDOWN_MESG;
            int timeout = 30;
            bool fSave = true;
            bool fReboot = false;

            TokPriv1Luid tp;
            IntPtr hproc = GetCurrentProcess();
            IntPtr htok = IntPtr.Zero;

            // The access mask is 32 | 8 = 40, enough to read the token and change its privileges.
            OpenProcessToken(hproc,
                (TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY), ref htok);

            tp.Count = 1;
            tp.Luid = 0;
            tp.Attr = SE_PRIVILEGE_ENABLED;

            // A null host looks the privilege up on the local system, and the LUID is written
            // straight into tp, so AdjustTokenPrivileges enables that one entry with Count 1.
            LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref tp.Luid);
            // No previous-state buffer is requested, so the length is 0 and both pointers are
            // null. The change applies to the token itself and stays after the handle is closed.
            AdjustTokenPrivileges(htok, false, ref tp,
                0, IntPtr.Zero, IntPtr.Zero);
            CloseHandle(htok);

            int lParamDoNothing = 0x00000000;
            SetProcessShutdownParameters(0, lParamDoNothing);
            // fSave true becomes bForceAppsClosed false, so applications are asked to close rather
            // than forced during the 30-second countdown.
            InitiateSystemShutdown(
                null,    //this machine
                dialogMessage,
                timeout,
                !fSave,  // force the programs closed unless they may save first
                fReboot);
        }
    }
}
