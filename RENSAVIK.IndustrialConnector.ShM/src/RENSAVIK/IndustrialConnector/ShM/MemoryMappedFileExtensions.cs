/*
 * Maps a view of a memory-mapped file sized for count elements of T and returns it as an
 * IMemoryOwner, whose disposal releases the view's pointer and then the view accessor.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

namespace RENSAVIK.IndustrialConnector.ShM
{
    internal static class MemoryMappedFileExtensions
    {

        public static IMemoryOwner<T> CreateMemory<T>(
            this MemoryMappedFile file,
            long offset,
            int count,
            MemoryMappedFileAccess access) where T :
                unmanaged
        {
            // The byte length is count times the marshalled size of T; for example, 10 elements of
            // a 4-byte type map 40 bytes starting at offset.
            var accessor = file.CreateViewAccessor(offset, count * Marshal.SizeOf<T>(), access);
            // The accessor serves both as the buffer source and as the owner that the manager
            // disposes last.
            return new SafeBufferMemoryManager<T>(accessor.SafeMemoryMappedViewHandle, accessor);
        }
    }
}
