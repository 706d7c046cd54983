using System;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common
{
    /// <summary>
    /// Owns a block from LocalAlloc; a zero or minus-one handle counts as invalid, so a failed
    /// allocation is never freed.
    /// </summary>
    internal class SafeLocalAllocHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private const int LMEM_FIXED = 0x00;

        /* returns created object with allocated block if succeeded, else an invalid handle (including numBytes = 0) */
        public static SafeLocalAllocHandle Allocate(int numBytes) { return NativeMethods.LocalAlloc(LMEM_FIXED, new IntPtr(numBytes)); }

        /// <summary>
        /// Parameterless constructor lets interop marshalling create the wrapper when LocalAlloc
        /// returns it.
        /// </summary>
        public SafeLocalAllocHandle() : base(true) { }
        public SafeLocalAllocHandle(IntPtr existing) : base(true) { SetHandle(existing); }
        /// <summary>
        /// LocalFree returns zero on success; only then is the handle marked invalid.
        /// </summary>
        protected override bool ReleaseHandle() { bool rc = IntPtr.Zero == NativeMethods.LocalFree(this.handle); if (rc) SetHandleAsInvalid(); return rc; } // always free: even on failure that is all we can do now except to throw exception for caller
    }
}
