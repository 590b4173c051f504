/*
 * Base for named shared-memory images used across processes: a named mutex guards a named memory
 * mapping, and subclasses define the names, the header layout and how the image is read and
 * written. Initialize must run first. It takes the mutex, either by creating it already owned or
 * by waiting on it, then opens or creates the mapping, lets the subclass map and check the image
 * through MapImage, and releases the mutex. After that, each read or write takes the mutex through
 * Lock, checks its range with VerifyRWParams and works on the span from MappedImage or MapMemory.
 */
using System;
using System.Buffers;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;

namespace RENSAVIK.IndustrialConnector.ShM
{
    internal abstract class AbstractShMInstance: IShMInstance
    {
        private Mutex m_mutex;
        private MemoryMappedFile m_memoryMappedFile;
        /// <summary>
        /// Current view over the mapping. MapMemory replaces it when the image is remapped, and it
        /// is null after Dispose.
        /// </summary>
        private IMemoryOwner<byte> m_mappedImage;
        /// <summary>
        /// Nesting depth of Lock on this instance; the mutex is held while this is above zero.
        /// </summary>
        private int m_lockCount;

        #region IShMInstance

        /// <summary>
        /// Image size in bytes, not counting the header, as returned by MapImage; VerifyRWParams
        /// checks ranges against it.
        /// </summary>
        public int Size { get; private set; }
        public string Name { get; }
        public AccessMode AccessMode { get; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public abstract void Read(in Span<byte> buffer, int offset, CancellationToken ct);
        public abstract void Write(in ReadOnlySpan<byte> buffer, int offset, CancellationToken ct);
        public abstract void Write(byte value, byte mask, int offset, CancellationToken ct);
        public abstract void Fill(int offset, int length, byte value, CancellationToken ct);

        /// <summary>
        /// Dispose the returned Locker to release. Nested calls on the same instance wait on the
        /// mutex only once.
        /// </summary>
        public IDisposable Lock(CancellationToken ct) => new Locker(this, ct);

        #endregion

        /// <summary>
        /// A size of -1 means attach to an existing image and take its size. With openExisting set,
        /// a missing mutex or mapping raises ShMNotFoundException instead of being created.
        /// </summary>
        public void Initialize(int size, bool openExisting, CancellationToken ct)
        {
            ResolveParams(size, out var mutexName, out var mappingName, out var mappingSize);
            bool createdNew;
            if (openExisting)
            {
                try
                {
                    m_mutex = Mutex.OpenExisting(mutexName);
                }
                catch (WaitHandleCannotBeOpenedException e)
                {
                    throw new ShMNotFoundException(Name, e);
                }

                createdNew = false;
            }
            else
            {
                // The mutex is created already owned, so a process that creates it holds it
                // without waiting; createdNew reports whether that happened.
                m_mutex = new Mutex(true, mutexName, out createdNew);
            }

            // When the mutex already existed, the constructor does not grant ownership, so it is
            // taken here; every path that reaches the try below holds the mutex.
            if (!createdNew)
            {
                try
                {
                    m_mutex.WaitOne(ct);
                }
                catch (AbandonedMutexException)
                {
                    // Mutex is owned by terminated process. It's okay to proceed.
                }
                catch
                {
                    // A failed wait, for example a cancellation, leaves nothing to release, so
                    // only the handle is closed.
                    m_mutex.Dispose();
                    throw;
                }
            }

            try
            {
                bool readOnly = AccessMode == AccessMode.ReadOnly;

                if (openExisting)
                {
                    try
                    {
                        m_memoryMappedFile = MemoryMappedFile.OpenExisting(mappingName,
                            readOnly ? MemoryMappedFileRights.Read : MemoryMappedFileRights.ReadWrite);
                    }
                    catch (System.IO.FileNotFoundException e)
                    {
                        throw new ShMNotFoundException(Name, e);
                    }
                }
                else
                {
                    // DelayAllocatePages lets the full capacity from ResolveParams be reserved
                    // without committing it at once.
                    m_memoryMappedFile = MemoryMappedFile.CreateOrOpen(
                        mapName: mappingName,
                        capacity: mappingSize,
                        access: readOnly ? MemoryMappedFileAccess.Read : MemoryMappedFileAccess.ReadWrite,
                        options: MemoryMappedFileOptions.DelayAllocatePages,
                        inheritability: HandleInheritability.None);
                }

                // MapImage may treat a zeroed header as new even when createdNew is false, and it
                // returns the image size this client will use.
                Size = MapImage(size, createdNew);
                Debug.Assert(size == Size || size == -1);

                // The mutex is held until here so no other client sees a half-initialized header.
                m_mutex.ReleaseMutex();
            }
            catch
            {
                // Released before Dispose, since Dispose closes the mutex handle.
                m_mutex.ReleaseMutex();
                Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// The span becomes invalid once MapMemory remaps, so callers read this property again
        /// instead of keeping an old span.
        /// </summary>
        protected Span<byte> MappedImage
        {
            get
            {
                if (m_mappedImage == null)
                    throw new ObjectDisposedException(GetType().Name);

                return m_mappedImage.Memory.Span;
            }
        }

        protected AbstractShMInstance(string name, AccessMode accessMode)
        {
            Name = name;
            AccessMode = accessMode;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Disposing while a Locker is outstanding would close a mutex this thread still owns.
            Debug.Assert(m_lockCount == 0);
            m_mappedImage?.Dispose();
            m_memoryMappedFile?.Dispose();
            m_mutex?.Dispose();
            m_mappedImage = null;
            m_memoryMappedFile = null;
            m_mutex = null;
        }

        /// <summary>
        /// Maps the first size bytes of the mapping in the instance's access mode. The previous
        /// view is disposed first, so spans taken from it must not be used afterwards.
        /// </summary>
        protected Span<byte> MapMemory(int size)
        {
            m_mappedImage?.Dispose();
            m_mappedImage = null;
            m_mappedImage = m_memoryMappedFile.CreateMemory<byte>(0, size,
                AccessMode == AccessMode.ReadOnly ? MemoryMappedFileAccess.Read : MemoryMappedFileAccess.ReadWrite);
            return m_mappedImage.Memory.Span;
        }

        /// <summary>
        /// offset is relative to the image, not the header; accessMode is the access the operation
        /// needs. Example: with Size 1024, offset 1000 and length 30 give 1030 &gt; 1024, which
        /// throws.
        /// </summary>
        protected void VerifyRWParams(int bufferLength, int offset, AccessMode accessMode)
        {
            if (m_mappedImage == null) throw new ObjectDisposedException(GetType().Name);
            // The uint comparison also rejects a negative sum, such as offset 10 with length -20.
            if (offset < 0 || (uint) (offset + bufferLength) > (uint) Size)
                throw new ArgumentOutOfRangeException(offset > 0 ? "offset" : "bufferLength");
            if (accessMode == AccessMode.ReadWrite && AccessMode != AccessMode.ReadWrite)
                throw new InvalidOperationException("ShM instance is read-only");
        }

        /// <summary>
        /// ResolveParams derives the names and the mapping capacity from the requested size;
        /// MapImage maps and checks the image under the mutex and returns its size.
        /// </summary>
        protected abstract void ResolveParams(int size, out string mutexName, out string mappingName, out int mappingSize);
        protected abstract int MapImage(int size, bool createdNew);

        ~AbstractShMInstance()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only the first Lock waits on the mutex and only the last Dispose releases it. Mutex
        /// ownership is per thread, so a lock must be disposed on the thread that took it.
        /// </summary>
        private readonly struct Locker: IDisposable
        {
            private readonly AbstractShMInstance m_instance;

            public Locker(AbstractShMInstance instance, CancellationToken ct)
            {
                if (instance.m_mutex == null)
                    throw new ObjectDisposedException(instance.GetType().Name);

                m_instance = instance;
                if (instance.m_lockCount == 0)
                {
                    try
                    {
                        instance.m_mutex.WaitOne(ct);
                    }
                    catch (AbandonedMutexException)
                    {
                        // Mutex is owned by terminated process. It's okay to proceed.
                    }
                }
                instance.m_lockCount++;
            }

            public void Dispose()
            {
                if (--m_instance.m_lockCount == 0)
                    m_instance.m_mutex.ReleaseMutex();
            }
        }
    }
}
