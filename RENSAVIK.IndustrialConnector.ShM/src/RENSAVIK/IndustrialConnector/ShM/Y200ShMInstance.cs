/*
 * Shared-memory image with an 84-byte header followed directly by the data, mapped under the
 * upper-cased instance name, with a mutex of that name plus "_Mutex". The header stores the total
 * size. MapImage sizes the view once, so reads and writes use MappedImage directly under Lock.
 * Sizes must be 1024 to 1048576 bytes, and an existing image must match the requested size exactly
 * unless size is -1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace RENSAVIK.IndustrialConnector.ShM
{
    internal sealed class Y200ShMInstance: AbstractShMInstance
    {
        private const int MIN_SIZE = 1024;
        private const int MAX_SIZE = 1048576;
        private const int HEADER_SIZE = 84;

        public Y200ShMInstance(string name, AccessMode accessMode): base(name, accessMode)
        {
        }

        public override void Read(in Span<byte> buffer, int offset, CancellationToken ct)
        {
            VerifyRWParams(buffer.Length, offset, AccessMode.ReadOnly);
            using(Lock(ct))
            {
                // No remap is needed, because MapImage has already mapped HEADER_SIZE + Size
                // bytes.
                var mem = MappedImage;
                mem.Slice(offset + HEADER_SIZE, buffer.Length).CopyTo(buffer);
            }
        }

        public override void Write(in ReadOnlySpan<byte> buffer, int offset, CancellationToken ct)
        {
            VerifyRWParams(buffer.Length, offset, AccessMode.ReadWrite);
            using(Lock(ct))
            {
                var mem = MappedImage;
                buffer.CopyTo(mem.Slice(offset + HEADER_SIZE));
            }
        }

        public override void Write(byte value, byte mask, int offset, CancellationToken ct)
        {
            VerifyRWParams(1, offset, AccessMode.ReadWrite);
            using(Lock(ct))
            {
                var mem = MappedImage;
                // Only the bits set in mask take value's bits; the other bits keep their old
                // state.
                mem[offset + HEADER_SIZE] = (byte) ((mem[offset + HEADER_SIZE] & ~mask) | (value & mask));
            }
        }

        public override void Fill(int offset, int length, byte value, CancellationToken ct)
        {
            VerifyRWParams(length, offset, AccessMode.ReadWrite);
            using(Lock(ct))
            {
                MappedImage.Slice(offset + HEADER_SIZE, length).Fill(value);
            }
        }

        /// <summary>
        /// Pairs Section entries with Mutant entries named after the section plus "_Mutex" in the
        /// base named-object directory, and returns the names that have both.
        /// </summary>
        public static IReadOnlyCollection<string> EnumerateInstances()
        {
            var ents = ObjectManagerDirectory.BaseNamedObjects.Enumerate(null);
            var candidates = new Dictionary<string, int>();
            foreach(var e in ents)
            {
                var name = e.Name;
                var type = e.Type;

                if(type == "Section")
                {
                    // Only names without lowercase letters qualify, since ResolveParams
                    // upper-cases mapping names.
                    if(name.All(c => !char.IsLower(c)))
                        candidates[name] = 0x1;
                }
                else if(type == "Mutant" && name.EndsWith("_Mutex"))
                {
                    // Strips the 6-character "_Mutex" suffix. A mutex only counts when its section
                    // was recorded earlier in the enumeration.
                    var n = name.Substring(0, name.Length - 6);
                    if(!candidates.ContainsKey(n)) continue;
                    candidates[n] |= 0x2;
                }
            }

            // Bit 0x1 marks the section and bit 0x2 the mutex; a name needs both to be returned.
            return candidates.Where(e => (e.Value & 0x3) == 0x3).Select(e => e.Key).ToList();
        }

        protected override void ResolveParams(int size, out string mutexName, out string mappingName, out int mappingSize)
        {
            if(size != -1 && (size > MAX_SIZE || size < MIN_SIZE)) throw new ArgumentOutOfRangeException(nameof(size));
            mappingName = Name.ToUpperInvariant();
            mutexName = mappingName + "_Mutex";
            // Example: size 4096 gives 4180 bytes, while size -1 gives just the header, which is
            // enough to read TotalSize.
            mappingSize = (size == -1 ? 0 : size) + HEADER_SIZE;
        }

        protected override int MapImage(int size, bool createdNew)
        {
            bool readOnly = AccessMode == AccessMode.ReadOnly;

            var mem = MapMemory(HEADER_SIZE + (size == -1 ? 0 : size));
            ref var header = ref getHeader(in mem);
            
            if(!readOnly && size != -1 && header.TotalSize == 0)
            {
                // Since Windows doesn't zero the mapped memory, R/W clients that create the object first must initialize
                // it and consider it newly created
                createdNew = true;
            }

            if(createdNew)
            {
                Debug.Assert(!readOnly);
                Debug.Assert(size >= 0);
                mem.Slice(0, HEADER_SIZE).Fill(0);
                // TotalSize includes the header.
                header.TotalSize = size + HEADER_SIZE;
            }
            else
            {
                // A valid TotalSize is 1108 to 1048660 bytes.
                if(header.TotalSize > MAX_SIZE + HEADER_SIZE || header.TotalSize < MIN_SIZE + HEADER_SIZE)
                {
                    throw new ShMCorruptedException(Name);
                }

                if(size == -1)
                {
                    // Example: TotalSize 4180 gives size 4096, and the view is widened from 84 to
                    // 4180 bytes.
                    size = header.TotalSize - HEADER_SIZE;
                    MapMemory(HEADER_SIZE + size); // remap with the actual size
                }
                else if(header.TotalSize != size + HEADER_SIZE)
                {
                    // An explicit size must match exactly, for read-only and read/write clients
                    // alike.
                    throw new ShMException(Name, $"Image size doesn't match existing value of {header.TotalSize}");
                }
            }

            return size;
        }

        private static ref ImageHeader getHeader(in Span<byte> mem) =>
            ref MemoryMarshal.GetReference(MemoryMarshal.Cast<byte, ImageHeader>(mem));

        /// <summary>
        /// Only TotalSize is read or written here; getHeader reaches the struct at the start of the
        /// view.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 64)]
        private struct ImageHeader
        {
            public int TotalSize;
            public int Version;
            public uint RunCount;
            public uint TickCount;
            public uint CycleCount;
        }
    }
}
