/*
 * Public entry point for shared-memory instances. It validates the name, picks the implementation
 * from ShMType, and then calls Initialize with the size and a flag that is false for Create and
 * true for OpenExisting. EnumerateInstances dispatches on the same types. Any other type throws
 * NotSupportedException.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Runtime.CompilerServices;
using System.Security.Authentication;
using System.Threading;

namespace RENSAVIK.IndustrialConnector.ShM
{
    public static class SharedMemory
    {

        public static IShMInstance Create(string name, int size, ShMType shmType = ShMType.RFShM, CancellationToken ct = default)
        {
            // Negative sizes are rejected here, so -1 reaches Initialize only through the overload
            // without a size.
            if (size < 0)
                throw new ArgumentOutOfRangeException(nameof(size));

            // Create takes no access mode and always uses ReadWrite.
            var instance = createInstance(name, shmType, AccessMode.ReadWrite);
            instance.Initialize(size, false, ct);
            return instance;
        }

        public static IShMInstance OpenExisting(string name, int size, ShMType shmType = ShMType.RFShM, AccessMode accessMode = AccessMode.ReadWrite, CancellationToken ct = default)
        {
            if (size < 0)
                throw new ArgumentOutOfRangeException(nameof(size));

            var instance = createInstance(name, shmType, accessMode);
            instance.Initialize(size, true, ct);
            return instance;
        }

        public static IShMInstance OpenExisting(string name, ShMType shmType = ShMType.RFShM, AccessMode accessMode = AccessMode.ReadWrite, CancellationToken ct = default)
        {
            var instance = createInstance(name, shmType, accessMode);
            // Passes -1 in place of a size, a value the overloads that take a size never let
            // through.
            instance.Initialize(-1, true, ct);
            return instance;
        }

        public static IReadOnlyCollection<string> EnumerateInstances(ShMType shmType = ShMType.RFShM)
        {
			switch (shmType)
			{
				case ShMType.RFShM:
					return RFShMInstance.EnumerateInstances();
				case ShMType.Y200:
					return Y200ShMInstance.EnumerateInstances();
				default:
					throw new NotSupportedException(shmType.ToString());
			}
        }

#pragma warning disable IDE0066
        private static AbstractShMInstance createInstance(string name, ShMType shmType, AccessMode accessMode)
        {
            // The name is checked before any instance is built, so a bad name never reaches an
            // implementation constructor.
            if (string.IsNullOrEmpty(name) || name.Contains("\\"))
                throw new ArgumentException("Invalid name", nameof(name));

            switch (shmType)
            {
                case ShMType.RFShM:
                    return new RFShMInstance(name, accessMode);
                case ShMType.Y200:
                    return new Y200ShMInstance(name, accessMode);
				default:
                    throw new NotSupportedException(shmType.ToString());
            }
        }
#pragma warning restore IDE0066

    }
}
