/*
 * Exposes a SafeBuffer's native memory as Memory<T> and Span<T>. The constructor acquires the
 * buffer pointer once and keeps it for the life of the manager. Each Pin acquires the pointer
 * again, and Unpin releases that extra acquisition. Dispose releases the constructor's
 * acquisition, marks the manager disposed by clearing m_buffer, and always disposes the owner
 * last.
 */
using System;
using System.Buffers;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

namespace RENSAVIK.IndustrialConnector.ShM
{
    internal sealed unsafe class SafeBufferMemoryManager<T> : MemoryManager<T> where T :
        unmanaged
    {
        private readonly T* m_pointer;
        private SafeBuffer m_buffer;
        private readonly IDisposable m_owner;

        public override Memory<T> Memory
        {
            get
            {
                if (m_buffer is null) throw new ObjectDisposedException(nameof(SafeBufferMemoryManager<T>));

                // The element count truncates: a 10-byte buffer with a 4-byte T gives 2 elements,
                // and the last 2 bytes are not exposed.
                return CreateMemory((int)m_buffer.ByteLength / sizeof(T));
            }
        }

        public SafeBufferMemoryManager(
            SafeBuffer buffer) : this(
                buffer,
                buffer)
        {
        }

        public SafeBufferMemoryManager(
            SafeBuffer buffer,
            IDisposable owner)
        {
            m_buffer = buffer;
            m_owner = owner;
            // This acquisition is held until Dispose, so m_pointer stays valid for the spans built
            // from it.
            m_pointer = acquirePointer();
        }


        public override Span<T> GetSpan()
        {
            if (m_buffer is null) throw new ObjectDisposedException(nameof(SafeBufferMemoryManager<T>));

            return new Span<T>(m_pointer, (int)m_buffer.ByteLength / sizeof(T));
        }

        public override MemoryHandle Pin(int elementIndex = 0)
        {
            if (m_buffer is null) throw new ObjectDisposedException(nameof(SafeBufferMemoryManager<T>));

            if (elementIndex < 0 || (ulong)elementIndex >= m_buffer.ByteLength / (ulong)sizeof(T))
                throw new ArgumentOutOfRangeException(nameof(elementIndex));

            // Passing this as the IPinnable makes disposing the MemoryHandle call Unpin, which
            // balances the acquisition made here.
            return new MemoryHandle(acquirePointer() + elementIndex, default, this);
        }

        public override void Unpin()
        {
            if (m_buffer is null) throw new ObjectDisposedException(nameof(SafeBufferMemoryManager<T>));
            m_buffer.ReleasePointer();
        }

        /// <summary>
        /// An ObjectDisposedException from an already closed buffer is ignored, and the finally
        /// block ensures the owner is disposed even then. With the one-argument constructor, the
        /// owner is the buffer itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                try
                {
                    if (m_buffer != null)
                    {
                        m_buffer.ReleasePointer();
                        m_buffer = null;
                    }
                } catch (ObjectDisposedException)
                {
                    // Ignore
                }
            }

            finally
            {
                m_owner?.Dispose();
            }
        }

        private T* acquirePointer()
        {
            byte* ptr = null;
            m_buffer.AcquirePointer(ref ptr);
            return (T*)ptr;
        }
    }
}
