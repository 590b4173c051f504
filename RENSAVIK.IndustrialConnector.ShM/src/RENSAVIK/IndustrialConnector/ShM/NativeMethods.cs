/*
 * Platform-invoke declarations for kernel32 and ntdll, with the native structs and flag enums they
 * take. The kernel32 calls close handles and look up the session of a process. The ntdll calls
 * open, create and enumerate object-manager directories and turn their NTSTATUS results into Win32
 * error codes.
 */
using System;
using System.Runtime.InteropServices;

namespace RENSAVIK.IndustrialConnector.ShM
{
    /// <summary>
    /// Skips the runtime's security stack walk on each native call, which makes calls through this
    /// class cheaper.
    /// </summary>
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {
        /// <summary>
        /// SetLastError lets callers read the failure cause with Marshal.GetLastWin32Error after a
        /// false return.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool ProcessIdToSessionId(uint dwProcessId, out uint pSessionId);

        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentProcessId();

        /// <summary>
        /// The ntdll functions here return raw NTSTATUS values rather than bool. This converts such
        /// a status into a Win32 error code for reporting.
        /// </summary>
        [DllImport("ntdll.dll")]
        public static extern int RtlNtStatusToDosError(int status);

        [DllImport("ntdll.dll")]
        public static extern int NtOpenDirectoryObject(
            out KernelObjectHandle DirectoryHandle,
            NativeMethods.ACCESS_MASK DesiredAccess,
            in NativeMethods.OBJECT_ATTRIBUTES ObjectAttributes);

        [DllImport("ntdll.dll")]
        public static extern int NtCreateDirectoryObject(
            out KernelObjectHandle DirectoryHandle,
            NativeMethods.ACCESS_MASK DesiredAccess,
            in NativeMethods.OBJECT_ATTRIBUTES ObjectAttributes);

        /// <summary>
        /// Fills Buffer with OBJECT_DIRECTORY_INFORMATION entries. Context keeps the enumeration
        /// position between calls, and RestartScan starts over from the first entry. ReturnLength
        /// reports the number of bytes written or required.
        /// </summary>
        [DllImport("ntdll.dll")]
        public static unsafe extern int NtQueryDirectoryObject(
            KernelObjectHandle DirectoryHandle,
            byte* Buffer,
            uint Length,
            bool ReturnSingleEntry,
            bool RestartScan,
            ref uint Context,
            out uint ReturnLength);

        /// <summary>
        /// Length and MaximumLength count bytes, not characters, and the buffer need not end in a
        /// terminator.
        /// </summary>
        public struct UNICODE_STRING
        {
            public ushort Length;
            public ushort MaximumLength;
            public unsafe char* Buffer;        
            
            /// <summary>
            /// Halves the byte Length to get a UTF-16 character count, so a Length of 10 yields 5
            /// characters; MaximumLength is not used.
            /// </summary>
            public override unsafe string ToString() => 
                Marshal.PtrToStringUni(new IntPtr(Buffer), Length / 2);
        }

        [Flags]
        public enum ACCESS_MASK : uint
        {
            None = 0,
            STANDARD_RIGHTS_REQUIRED = 0x000F0000,
            DIRECTORY_QUERY = 0x00000001,
            DIRECTORY_TRAVERSE = 0x00000002,
            DIRECTORY_CREATE_OBJECT = 0x00000004,
            DIRECTORY_CREATE_SUBDIRECTORY = 0x00000008,
            DIRECTORY_ALL_ACCESS = STANDARD_RIGHTS_REQUIRED | DIRECTORY_QUERY | DIRECTORY_TRAVERSE |
                DIRECTORY_CREATE_OBJECT | DIRECTORY_CREATE_SUBDIRECTORY,
        }

        /// <summary>
        /// The Length field must hold the size of this struct before it is passed. ObjectName is
        /// resolved relative to RootDirectory when that handle is non-zero.
        /// </summary>
        public struct OBJECT_ATTRIBUTES
        {
            public int           Length;
            public IntPtr        RootDirectory;
            public unsafe UNICODE_STRING* ObjectName;
            public OBJECT_FLAGS  Attributes;
            public IntPtr        SecurityDescriptor;        // Points to type SECURITY_DESCRIPTOR
            public IntPtr        SecurityQualityOfService;  // Points to type SECURITY_QUALITY_OF_SERVICE
        }

        public struct OBJECT_DIRECTORY_INFORMATION
        {
            public UNICODE_STRING Name;
            public UNICODE_STRING TypeName;
        }

        /// <summary>
        /// OBJ_CASE_INSENSITIVE makes name lookup ignore case. OBJ_OPENIF makes a create call open
        /// an existing object instead of failing.
        /// </summary>
        [Flags]
        public enum OBJECT_FLAGS : uint
        {
            None = 0,
            OBJ_INHERIT              = 0x00000002,
            OBJ_PERMANENT            = 0x00000010,
            OBJ_EXCLUSIVE            = 0x00000020,
            OBJ_CASE_INSENSITIVE     = 0x00000040,
            OBJ_OPENIF               = 0x00000080,
            OBJ_OPENLINK             = 0x00000100,
        }
    }
}
