/*
 * Declares the Win32 functions, constants and structures the agent uses: service control manager
 * calls to open, create, delete, configure and query services, local memory allocation, system
 * message text, file deletion, console session messages, message boxes, monitor and window calls,
 * the administrator check and the stock shield icon. The struct layouts and field orders mirror
 * their native counterparts and must not be reordered. Query functions fill a caller-supplied
 * LocalAlloc buffer, and when that buffer is too small they fail with ERROR_INSUFFICIENT_BUFFER
 * and report the size needed in bytesNeeded. ShieldIcon is the only member with logic of its own.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common
{
    /// <summary>
    /// Win32 declarations used by the agent (advapi32, kernel32, user32, shell32, wtsapi32).
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// A zero server handle makes WTSSendMessage target the local server.
        /// </summary>
        internal static readonly IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;

        /// <summary>
        /// SHGSI_ICON together with SHGSI_SMALLICON asks SHGetStockIconInfo to return a small icon
        /// handle in hIcon.
        /// </summary>
        private const uint SIID_SHIELD = 77;
        private const uint SHGSI_ICON = 0x000000100;
        private const uint SHGSI_SMALLICON = 0x000000001;

        internal enum ErrorCodes
        {
            /// <summary>
            /// The last error set by the query functions when the buffer is smaller than the data;
            /// bytesNeeded then holds the size to allocate before calling again.
            /// </summary>
            ERROR_INSUFFICIENT_BUFFER = 122,
        }

        /// <summary>
        /// FormatMessageFromSystem looks up the system text for an error code; IgnoreInserts leaves
        /// "%1"-style placeholders as they are, since no arguments are passed; MaxWidthMask drops
        /// the line breaks of the message definition.
        /// </summary>
        [Flags]
        internal enum FormatMessageOptions : uint
        {
            FormatMessageMaxWidthMask = 0x000000FF,
            FormatMessageIgnoreInserts = 0x00000200,
            FormatMessageFromSystem = 0x00001000,
        }

        /// <summary>
        /// Access rights requested when opening the service control manager: connect alone, or
        /// connect plus the right to create services.
        /// </summary>
        [Flags]
        internal enum ServiceControlAccessRights : uint
        {
            SC_MANAGER_CONNECT = 0x0001,
            SC_MANAGER_CREATE_SERVICE = 0x0002,
        }

        [Flags]
        internal enum ServiceAccessRights : uint
        {
            SERVICE_QUERY_CONFIG = 0x0001,
            SERVICE_CHANGE_CONFIG = 0x0002,
            SERVICE_QUERY_STATUS = 0x0004,
            SERVICE_START = 0x0010,
            SERVICE_DELETE = 0x10000,
            /// <summary>
            /// SERVICE_ALL_ACCESS includes every other right listed in this enum.
            /// </summary>
            SERVICE_ALL_ACCESS = 0xF01FF,
        }

        internal enum ServiceErrorControl
        {
            /// <summary>
            /// With this value, a start failure is logged and system startup continues.
            /// </summary>
            SERVICE_ERROR_NORMAL = 0x00000001,
        }

        /// <summary>
        /// The level chooses the struct that ChangeServiceConfig2 and QueryServiceConfig2 exchange:
        /// SERVICE_DESCRIPTION for level 1, SERVICE_FAILURE_ACTIONS for level 2.
        /// </summary>
        internal enum ServiceConfig2InfoLevel : uint
        {
            SERVICE_CONFIG_DESCRIPTION = 1,
            SERVICE_CONFIG_FAILURE_ACTIONS = 2,
        }

        internal enum QueryServiceStatusExInfoLevel : uint
        {
            /// <summary>
            /// With this level, QueryServiceStatusEx fills a SERVICE_STATUS_PROCESS.
            /// </summary>
            SC_STATUS_PROCESS_INFO = 0,
        }

        internal enum ServiceConfigAction : uint
        {
            SC_ACTION_RESTART = 1,
        }

        /// <summary>
        /// Button results of WTSSendMessage: Timeout comes back when no one answers within the
        /// timeout, and AsyncReturn when wait is false.
        /// </summary>
        internal enum WTSResponse
        {
            OK = 1,
            Cancel = 2,
            Abort = 3,
            Retry = 4,
            Ignore = 5,
            Yes = 6,
            No = 7,
            Timeout = 32000,
            AsyncReturn = 32001,
        }

        /// <summary>
        /// Strings are marshaled as pointers to Unicode text; Dependencies stays an IntPtr because
        /// it points to a double-null-terminated list, and reading it as one string would stop at
        /// its first null.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct QUERY_SERVICE_CONFIG
        {
            public ServiceType ServiceType;
            public ServiceStartMode StartType;
            public ServiceErrorControl ErrorControl;
            public string BinaryPathName;
            public string LoadOrderGroup;
            public int TagId;
            public IntPtr Dependencies;
            public string ServiceStartName;
            public string DisplayName;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct SERVICE_DESCRIPTION
        {
            public string Description;
        }

        /// <summary>
        /// Delay is the wait in milliseconds before the action runs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct SC_ACTION
        {
            public ServiceConfigAction Type;
            public uint Delay;
        }

        /// <summary>
        /// ResetPeriod is in seconds without failures before the failure count resets; Actions
        /// points to an unmanaged array of ActionCount SC_ACTION entries, which the caller
        /// allocates.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct SERVICE_FAILURE_ACTIONS
        {
            public uint ResetPeriod;
            public string RebootMessage;
            public string Command;
            public uint ActionCount;
            public IntPtr Actions;
        }

        /// <summary>
        /// Filled by QueryServiceStatusEx at SC_STATUS_PROCESS_INFO; dwProcessId is zero when the
        /// service is not running.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct SERVICE_STATUS_PROCESS
        {
            public uint dwServiceType;
            public uint dwCurrentState;
            public uint dwControlsAccepted;
            public uint dwWin32ExitCode;
            public uint dwServiceSpecificExitCode;
            public uint dwCheckPoint;
            public uint dwWaitHint;
            public int dwProcessId;
            public uint dwServiceFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// A class rather than a struct, so GetMonitorInfo can fill it through [In, Out]; cbSize is
        /// set to its own size because GetMonitorInfo requires it before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal class MONITORINFO
        {
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHSTOCKICONINFO
        {
            public uint cbSize;
            public IntPtr hIcon;
            public int iSysIconIndex;
            public int iIcon;
            /// <summary>
            /// 260 characters is the Windows MAX_PATH length.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szPath;
        }

        /// <summary>
        /// The small stock shield icon (elevation required).
        /// </summary>
        internal static IntPtr ShieldIcon
        {
            get
            {
                // cbSize must hold the struct size before the call, or the call fails.
                var info = new SHSTOCKICONINFO { cbSize = (uint)Marshal.SizeOf(typeof(SHSTOCKICONINFO)) };
                // A failing HRESULT is thrown as an exception, so hIcon is read only after
                // success.
                Marshal.ThrowExceptionForHR(SHGetStockIconInfo(SIID_SHIELD, SHGSI_ICON | SHGSI_SMALLICON, ref info));
                // Each read of the property returns a new icon handle, which the caller owns and
                // must release with DestroyIcon.
                return info.hIcon;
            }
        }

        /// <summary>
        /// A null machine name means the local computer; on failure the returned handle is invalid
        /// and, with SetLastError, Marshal.GetLastWin32Error gives the cause.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern SafeServiceControlManagerHandle OpenSCManager(string machineName, string databaseName, ServiceControlAccessRights desiredAccess);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern SafeServiceHandle OpenService(SafeServiceControlManagerHandle serviceControlManager, string serviceName, ServiceAccessRights desiredAccess);

        /// <summary>
        /// tagId may be IntPtr.Zero when no tag is wanted; dependencies is a double-null-terminated
        /// list; a null serviceStartName runs the service as LocalSystem.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern SafeServiceHandle CreateService(
            SafeServiceControlManagerHandle serviceControlManager,
            string serviceName,
            string displayName,
            ServiceAccessRights desiredAccess,
            ServiceType serviceType,
            ServiceStartMode startType,
            ServiceErrorControl errorControl,
            string binaryPathName,
            string loadOrderGroup,
            IntPtr tagId,
            string dependencies,
            string serviceStartName,
            string password);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DeleteService(SafeServiceHandle service);

        /// <summary>
        /// Takes a raw IntPtr, unlike the other service calls, so it can close a bare handle value.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CloseServiceHandle(IntPtr handle);

        /// <summary>
        /// Null string arguments leave the matching settings unchanged.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool ChangeServiceConfig(
            SafeServiceHandle service,
            ServiceType serviceType,
            ServiceStartMode startType,
            ServiceErrorControl errorControl,
            string binaryPathName,
            string loadOrderGroup,
            IntPtr tagId,
            string dependencies,
            string serviceStartName,
            string password,
            string displayName);

        /// <summary>
        /// info must point to an unmanaged copy of the struct that matches infoLevel.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool ChangeServiceConfig2(SafeServiceHandle service, ServiceConfig2InfoLevel infoLevel, IntPtr info);

        /// <summary>
        /// A call with a buffer that is too small fails with ERROR_INSUFFICIENT_BUFFER and sets
        /// bytesNeeded.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool QueryServiceConfig(SafeServiceHandle service, SafeLocalAllocHandle serviceConfig, int bufferSize, out int bytesNeeded);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool QueryServiceConfig2(SafeServiceHandle service, ServiceConfig2InfoLevel infoLevel, SafeLocalAllocHandle buffer, int bufferSize, out int bytesNeeded);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool QueryServiceStatusEx(SafeServiceHandle service, QueryServiceStatusExInfoLevel infoLevel, SafeLocalAllocHandle buffer, int bufferSize, out int bytesNeeded);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern SafeLocalAllocHandle LocalAlloc(int flags, IntPtr numBytes);

        /// <summary>
        /// Returns IntPtr.Zero on success and the handle itself on failure.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern IntPtr LocalFree(IntPtr handle);

        /// <summary>
        /// Returns the number of characters written into buffer, or 0 on failure.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern uint FormatMessage(FormatMessageOptions flags, IntPtr source, uint messageId, uint languageId, StringBuilder buffer, uint size, IntPtr arguments);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DeleteFileW(string fileName);

        /// <summary>
        /// Returns 0xFFFFFFFF, seen as -1 here, when no session is attached to the console.
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern int WTSGetActiveConsoleSessionId();

        /// <summary>
        /// titleLength and messageLength are byte counts, not character counts; timeout is in
        /// seconds; style takes message box style flags.
        /// </summary>
        [DllImport("wtsapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool WTSSendMessage(IntPtr server, int sessionId, string title, int titleLength, string message, int messageLength, int style, int timeout, out WTSResponse response, [MarshalAs(UnmanagedType.Bool)] bool wait);

        /// <summary>
        /// The managed name differs from the export, so the entry point is given explicitly; the
        /// timeout is in milliseconds.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "MessageBoxTimeoutW")]
        internal static extern int MessageBoxTimeout(IntPtr hWnd, string text, string caption, int type, short languageId, int milliseconds);

        [DllImport("user32.dll")]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// flags picks the monitor returned when the window lies on none.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr MonitorFromWindow(IntPtr hwnd, int flags);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetMonitorInfo(IntPtr monitor, [In, Out] MONITORINFO info);

        /// <summary>
        /// Returns nonzero when the calling user is in the Administrators group.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "IsUserAnAdmin")]
        internal static extern int ApiIsUserAnAdmin();

        /// <summary>
        /// Returns an HRESULT, which ShieldIcon checks.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHGetStockIconInfo(uint siid, uint flags, ref SHSTOCKICONINFO info);
    }
}
