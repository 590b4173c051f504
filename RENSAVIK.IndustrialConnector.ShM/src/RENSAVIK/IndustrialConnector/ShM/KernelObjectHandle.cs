/*
 * SafeHandle for a native kernel object handle: zero counts as invalid, and releasing the handle
 * calls NativeMethods.CloseHandle.
 */
using System;
using System.Runtime.InteropServices;

namespace RENSAVIK.IndustrialConnector.ShM
{
    internal sealed class KernelObjectHandle: SafeHandle
    {
        public override bool IsInvalid => handle == IntPtr.Zero;

        public KernelObjectHandle(): base(IntPtr.Zero, true)
        {
        }

        protected override bool ReleaseHandle()
        {
            return NativeMethods.CloseHandle(handle);
        }
    }
}
