/*
 * Two ShMException subclasses that let callers tell a missing shared-memory object from one whose
 * header fails the checks. Each passes its name, message and inner exception to the base
 * constructors.
 */
using System;

namespace RENSAVIK.IndustrialConnector.ShM
{
    /// <summary>
    /// Initialize throws this when openExisting is set and the mutex or mapping cannot be opened,
    /// with the platform exception as the inner exception.
    /// </summary>
    public class ShMNotFoundException: ShMException
    {
        public ShMNotFoundException()
        {
        }

        public ShMNotFoundException(string name): base(name)
        {
        }

        public ShMNotFoundException(string name, Exception innerException): base(name, innerException)
        {
        }

        public ShMNotFoundException(string name, string message): base(name, message)
        {
        }

        public ShMNotFoundException(
            string name,
            string message,
            Exception innerException): base(name, message, innerException)
        {
        }
    }


    /// <summary>
    /// Thrown when header values are out of range, or when a read-only RF client finds an image
    /// smaller than it asked for.
    /// </summary>
    public class ShMCorruptedException: ShMException
    {
        public ShMCorruptedException()
        {
        }

        public ShMCorruptedException(string name) : base(name)
        {
        }

        public ShMCorruptedException(string name, Exception innerException) : base(name, innerException)
        {
        }

        public ShMCorruptedException(string name, string message) : base(name, message)
        {
        }

        public ShMCorruptedException(
            string name,
            string message,
            Exception innerException) : base(name, message, innerException)
        {
        }
    }
}
