using System;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common
{
    /// <summary>
    /// Alias name for SafeServiceHandle, which is the expected name for SCM.
    /// </summary>
    internal class SafeServiceControlManagerHandle : SafeServiceHandle
    {
        /// <summary>
        /// Adds no behaviour; release goes through CloseServiceHandle like any service handle.
        /// </summary>
        public SafeServiceControlManagerHandle() { }
        public SafeServiceControlManagerHandle(IntPtr existing) : base(existing) { }
    }

    /// <summary>
    /// Safe handle implementation for system service handles
    /// </summary>
    internal class SafeServiceHandle : Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Parameterless constructor lets interop marshalling fill the handle from OpenSCManager or
        /// OpenService results.
        /// </summary>
        public SafeServiceHandle() : base(true) { }
        public SafeServiceHandle(IntPtr existing) : base(true) { SetHandle(existing); }
        /// <summary>
        /// CloseServiceHandle returns false on failure, which the runtime can report as a release
        /// failure.
        /// </summary>
        protected override bool ReleaseHandle() { bool rc = NativeMethods.CloseServiceHandle(this.handle); if (rc) SetHandleAsInvalid(); return rc; }
    }
}
