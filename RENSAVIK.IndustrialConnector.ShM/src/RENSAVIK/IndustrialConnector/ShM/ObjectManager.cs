/*
 * Builds native OBJECT_ATTRIBUTES around a pinned object name and uses them to open or create
 * object manager directories. Relative names resolve under the per-session BNOLINKS directory,
 * which is opened once through the static BaseNamedObjects property. Absolute names, starting with
 * a backslash, open from the namespace root. The ObjectAttributes value must stay alive, and be
 * disposed only after the native call, because the native struct points into its own fields and
 * into the pinned name. An opened directory can list its entries sorted by name and can join a
 * child name onto its path.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RENSAVIK.IndustrialConnector.ShM
{
    internal ref partial struct ObjectAttributes
    {

        private NativeMethods.OBJECT_ATTRIBUTES m_objAttrs;
        private NativeMethods.UNICODE_STRING m_nameString;
        private MemoryHandle m_nameMemoryHandle;

        public NativeMethods.OBJECT_FLAGS Attributes
        {
            get => m_objAttrs.Attributes;
            set => m_objAttrs.Attributes = value;
        }

        public KernelObjectHandle RootDirectory
        {
            set => m_objAttrs.RootDirectory = value?.DangerousGetHandle() ?? default;
        }

        public unsafe ObjectAttributes(string objectName = null)
        {
            if (objectName != null)
            {
                // UNICODE_STRING lengths are byte counts in a ushort, so at most 32767 chars are
                // allowed: 32767 times 2 is 65534, which fits, while 32768 chars would need 65536
                // bytes.
                if (objectName.Length > ushort.MaxValue / sizeof(char))
                    throw new ArgumentException("String too long", nameof(objectName));

                // Pinning keeps the string's characters in place, so the Buffer pointer stays
                // valid until Dispose releases the pin.
                m_nameMemoryHandle = objectName.AsMemory().Pin();
                var bytes = (ushort)(objectName.Length * sizeof(char));
                m_nameString = new NativeMethods.UNICODE_STRING()
                {
                    Length = bytes,
                    MaximumLength = bytes,
                    Buffer = (char*)m_nameMemoryHandle.Pointer
                };

            } else
            {
                m_nameString = default;
                m_nameMemoryHandle = default;
            }

            // Only Length is set here; RootDirectory and Attributes come from the setters, and
            // ObjectName is filled in when NativeObj is read.
            m_objAttrs = new NativeMethods.OBJECT_ATTRIBUTES()
            {
                Length = sizeof(NativeMethods.OBJECT_ATTRIBUTES)
            };
        }

        public void Dispose()
        {
            m_nameMemoryHandle.Dispose();
        }

        /// <summary>
        /// The native struct, its ObjectName pointing at the pinned name (null without a name).
        /// The pointers are taken where this value lies, so it must not move before the call ends.
        /// </summary>
        public readonly unsafe ref NativeMethods.OBJECT_ATTRIBUTES NativeObj
        {
            get
            {
                var objAttrs = (NativeMethods.OBJECT_ATTRIBUTES*)Unsafe.AsPointer(ref Unsafe.AsRef(in m_objAttrs));
                // Without a name, Buffer is still null, so ObjectName stays null and the call
                // relies on RootDirectory alone.
                objAttrs->ObjectName = m_nameString.Buffer == null ? null
                    : (NativeMethods.UNICODE_STRING*)Unsafe.AsPointer(ref Unsafe.AsRef(in m_nameString));
                return ref *objAttrs;
            }
        }
    }

    internal class ObjectManagerDirectory
    {
        /// <summary>
        /// This warning status is negative as an int because its high bit is set, so it must be
        /// tested before the general status &lt; 0 failure check.
        /// </summary>
        private const int STATUS_NO_MORE_ENTRIES = unchecked((int)0x8000001A);

        private readonly string m_name;
        private readonly KernelObjectHandle m_handle;

        public ObjectManagerDirectory(string name)
        {
            if (name.Length == 0)
                throw new ArgumentException("name empty", nameof(name));

            // OBJ_OPENIF opens an existing directory instead of failing. The BNOLINKS path starts
            // with a backslash, so building BaseNamedObjects itself never reads that property
            // while it is still being initialised.
            using (var objAttrs = new ObjectAttributes(name)
            {
                Attributes = NativeMethods.OBJECT_FLAGS.OBJ_OPENIF,
                RootDirectory = name[0] != '\\' ? BaseNamedObjects.m_handle : null
            })
            {
                // objAttrs is a local that stays in place for the whole call, which NativeObj
                // requires.
                var status = NativeMethods.NtCreateDirectoryObject(out m_handle,
                    NativeMethods.ACCESS_MASK.DIRECTORY_QUERY |
                    NativeMethods.ACCESS_MASK.DIRECTORY_CREATE_OBJECT, in objAttrs.NativeObj);

                // A negative NTSTATUS means failure; the handle is disposed before the status is
                // mapped to a Win32 error code and thrown.
                if (status < 0)
                {
                    m_handle.Dispose();
                    throw new Win32Exception(NativeMethods.RtlNtStatusToDosError(status));
                }
            }

            m_name = name;
        }

        /// <summary>
        /// Lists the directory's entries of the given type name (all for null), ordered by name.
        /// One entry is asked for per call, the form every object manager implements; the buffer
        /// holds the longest name a UNICODE_STRING can carry.
        /// </summary>
        public unsafe IReadOnlyList<(string Name, string Type)> Enumerate(string type)
        {
            var entries = new List<(string Name, string Type)>();
            var buffer = new byte[0x20000];
            uint context = 0;
            fixed (byte* p = buffer)
            {
                // restart is true only on the first call; after that, context carries the position
                // from one call to the next.
                for (bool restart = true; ; restart = false)
                {
                    var status = NativeMethods.NtQueryDirectoryObject(m_handle, p, (uint)buffer.Length, true, restart,
                        ref context, out _);
                    if (status == STATUS_NO_MORE_ENTRIES)
                        break;
                    if (status < 0)
                        throw new Win32Exception(NativeMethods.RtlNtStatusToDosError(status));

                    // Only the record at the start of the buffer is read, because each call asks
                    // for a single entry.
                    var info = (NativeMethods.OBJECT_DIRECTORY_INFORMATION*)p;
                    var entryType = info->TypeName.ToString();
                    if (type == null || entryType == type)
                        entries.Add((info->Name.ToString(), entryType));
                }
            }

            // The sort compares names only, with an ordinal comparison; type names play no part in
            // the order.
            entries.Sort(new ObjectNameTypePairComparer());
            return entries;
        }

        public string CreateName(string objectName)
        {
            // For example, directory "\Sessions\BNOLINKS\1" with objectName "Foo" gives
            // "\Sessions\BNOLINKS\1\Foo".
            return m_name + "\\" + objectName;
        }

        private static ObjectManagerDirectory createBNODirectory()
        {
            if (!NativeMethods.ProcessIdToSessionId(NativeMethods.GetCurrentProcessId(), out var sessionId))
            {
                // The parameterless Win32Exception takes its code from the last Win32 error, which
                // the failed call has just set.
                throw new Win32Exception();
            }
            return new ObjectManagerDirectory($@"\Sessions\BNOLINKS\{sessionId}");
        }


        /// <summary>
        /// Built once during type initialisation; if that throws, the first use of the class
        /// surfaces it wrapped in a TypeInitializationException.
        /// </summary>
        public static ObjectManagerDirectory BaseNamedObjects { get; } = createBNODirectory();

        private readonly struct ObjectNameTypePairComparer : IComparer<(string Name, string Type)>
        {
            public int Compare((string Name, string Type) x, (string Name, string Type) y)
            {
                return string.CompareOrdinal(x.Name, y.Name);
            }
        }

    }
}
