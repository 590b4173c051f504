/*
 * Shared-memory image in the rfDSShm directory, laid out as a 64-byte header, then the data image,
 * then a change log of the same length. Writes copy into the image, set the header's Modified flag
 * and mark the matching log bytes: 0xFF for whole bytes, or the mask bits for a masked write. The
 * mapping is created with room for the largest image, but views are sized from the header, and
 * mapCompleteImage widens them when another client has grown the image. Read/write clients count
 * themselves in RefCount. Defining DEBUG keeps this file's Debug.Assert checks in every build.
 */
#define DEBUG

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace RENSAVIK.IndustrialConnector.ShM
{
    internal sealed class RFShMInstance: AbstractShMInstance
    {
        private const int MAX_SIZE = 1048576;
        private const int HEADER_SIZE = 64;
        private static readonly ObjectManagerDirectory s_directory = new ObjectManagerDirectory("rfDSShm");

        public RFShMInstance(string name, AccessMode accessMode): base(name, accessMode)
        {
        }

        public override void Read(in Span<byte> buffer, int offset, CancellationToken ct)
        {
            VerifyRWParams(buffer.Length, offset, AccessMode.ReadOnly);
            using(Lock(ct))
            {
                // Remapped on each access because another client may have grown the header size
                // since this view was made.
                var mem = mapCompleteImage();
                mem.Slice(offset + HEADER_SIZE, buffer.Length).CopyTo(buffer);
            }
        }

        public override void Write(in ReadOnlySpan<byte> buffer, int offset, CancellationToken ct)
        {
            VerifyRWParams(buffer.Length, offset, AccessMode.ReadWrite);
            using(Lock(ct))
            {
                var mem = mapCompleteImage();
                buffer.CopyTo(mem.Slice(offset + HEADER_SIZE));
                // The log slice starts at HEADER_SIZE + header.Size + offset, so the log matches
                // the image byte for byte.
                var changeLog = getMaskAndSetModified(in mem, offset, buffer.Length);
                changeLog.Fill(0xFF);
            }
        }

        public override void Write(byte value, byte mask, int offset, CancellationToken ct)
        {
            VerifyRWParams(1, offset, AccessMode.ReadWrite);
            using(Lock(ct))
            {
                var mem = mapCompleteImage();
                // Example: old byte 0xAA, value 0x0F and mask 0x03 give (0xAA & 0xFC) | 0x03 =
                // 0xAB.
                mem[offset + HEADER_SIZE] = (byte) ((mem[offset + HEADER_SIZE] & ~mask) | (value & mask));
                var changeLog = getMaskAndSetModified(in mem, offset, 1);
                // OR keeps earlier marks on the other bits of the same byte.
                changeLog[0] |= mask;
            }
        }

        public override void Fill(int offset, int length, byte value, CancellationToken ct)
        {
            VerifyRWParams(length, offset, AccessMode.ReadWrite);
            using(Lock(ct))
            {
                var mem = mapCompleteImage();
                mem.Slice(offset + HEADER_SIZE, length).Fill(value);
                var changeLog = getMaskAndSetModified(in mem, offset, length);
                changeLog.Fill(0xFF);
            }
        }

        /// <summary>
        /// Returns the names of Section entries in the rfDSShm directory.
        /// </summary>
        public static IReadOnlyCollection<string> EnumerateInstances() =>
            s_directory.Enumerate("Section").Select(e => e.Name).ToList();

        protected override int MapImage(int size, bool createdNew)
        {
            bool readOnly = AccessMode == AccessMode.ReadOnly;
            
            // The first view covers the requested image plus its log, or only the header when size
            // is -1.
            var mem = MapMemory(mappingSize(size == -1 ? 0 : size));
            ref var header = ref getHeader(in mem);
            
            if(!readOnly && size != -1 && header.Size == 0 && header.RefCount == 0)
            {
                // Since Windows doesn't zero the mapped memory, R/W clients that create the object first must initialize
                // it and consider it newly created
                createdNew = true;
            }

            // Zeroing the header clears Magic, RefCount and Flags before Size is set.
            if(createdNew){
                Debug.Assert(!readOnly);
                Debug.Assert(size >= 0);
                mem.Slice(0, HEADER_SIZE).Fill(0);
                header.Size = size;
            }else{
                // If size == -1, attach to the existing image and expand the mapping to the full image size.
                // If size != -1, attach to an existing image with relaxed size policy: a larger existing image
                // is accepted, a smaller one is expanded by R/W clients.

                if(size == -1 || (uint) header.Size > (uint) size)
                {
                    // A larger existing image is accepted, but this client's Size stays at the
                    // requested value, so it only reaches the first size bytes.
                    mem = mapCompleteImage();
                    // The old header ref pointed into the view that MapMemory disposed, so it is
                    // taken again.
                    header = ref getHeader(in mem);
                    if(size == -1) size = header.Size;
                }else if(header.Size < size){
                    if(readOnly){
                        throw new ShMCorruptedException(Name, "Existing image is smaller then requested size");
                    }
                    // Growing moves the change log to follow the larger image and zeroes the part
                    // of the old log area that now belongs to the image. Example: growing from
                    // 100 to 200 copies 164..263 to 264..363.
                    var changeLog = mem.Slice(HEADER_SIZE + header.Size, header.Size);
                    // Example: growing from 100 to 150 copies 164..263 to 214..313, then zeroes
                    // min(100, 50) = 50 bytes at 164..213. Span copying handles the overlap.
                    changeLog.CopyTo(mem.Slice(HEADER_SIZE + size, header.Size));
                    changeLog.Slice(0, Math.Min(header.Size, size - header.Size)).Fill(0);
                    header.Size = size;
                }
            }

            // Only read/write clients are counted, which matches the check above that treats
            // RefCount 0 as an uninitialized image.
            if(!readOnly) header.RefCount++;
            return size;
        }

        protected override void ResolveParams(int size, out string mutexName, out string mappingName, out int mappingSize)
        {
            if(size > MAX_SIZE) throw new ArgumentOutOfRangeException(nameof(size), "Size too large");
            mutexName = s_directory.CreateName(Name + "_MUTEX");
            mappingName = s_directory.CreateName(Name);
            // The capacity is always for MAX_SIZE, 2 * 1048576 + 64 = 2097216 bytes, so the image
            // can grow later without recreating the mapping.
            mappingSize = RFShMInstance.mappingSize(MAX_SIZE);
        }

        /// <summary>
        /// Sets Modified and returns the change-log bytes that match image bytes offset to offset +
        /// length.
        /// </summary>
        private static Span<byte> getMaskAndSetModified(in Span<byte> mem, int offset, int length)
        {
            ref var header = ref getHeader(in mem);
            header.Modified = true;
            return mem.Slice(HEADER_SIZE + header.Size + offset, length);
        }

        /// <summary>
        /// Reads the start of the view as the header; the returned ref writes straight into shared
        /// memory.
        /// </summary>
        private static ref ImageHeader getHeader(in Span<byte> mem) =>
            ref MemoryMarshal.GetReference(MemoryMarshal.Cast<byte, ImageHeader>(mem));

        private Span<byte> mapCompleteImage()
        {
            var mem = MappedImage;
            ref var header = ref getHeader(in mem);
            var mappingSize = RFShMInstance.mappingSize(header.Size);

            // Rejects a header that claims more than MAX_SIZE, a size whose full mapping is
            // smaller than the current view, or a RefCount above int.MaxValue.
            if((uint) header.Size > MAX_SIZE || mappingSize < mem.Length || header.RefCount > int.MaxValue)
                throw new ShMCorruptedException(Name);

            // Example: a header Size of 4096 needs 4096 * 2 + 64 = 8256 bytes, so a view of only
            // the 64-byte header is widened to that.
            if(mappingSize > mem.Length) mem = MapMemory(mappingSize);
            return mem;
        }

        private static int mappingSize(int imageSize) =>
            imageSize * 2 + HEADER_SIZE;

        /// <summary>
        /// Magic sits at bytes 0..15, Size at 16, RefCount at 20 and Flags at 24. Bit 0 of Flags is
        /// Modified and bit 1 is Sync.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = HEADER_SIZE)]
        private unsafe struct ImageHeader
        {
            public fixed byte Magic[16];
            public int Size;
            public uint RefCount;
            public byte Flags;

            public bool Sync
            {
                get => (Flags & 2) != 0;
                set => Flags = (byte) (value ? Flags | 2 : Flags & ~2);
            }

            public bool Modified
            {
                get => (Flags & 1) != 0;
                set => Flags = (byte) (value ? Flags | 1 : Flags & ~1);
            }
        }
    }
}
