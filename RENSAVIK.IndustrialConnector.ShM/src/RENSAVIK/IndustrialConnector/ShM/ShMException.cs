/*
 * Exception that records the name of the shared-memory image involved. Constructors with a message
 * put the message first and the quoted name after it; the parameterless one leaves ImageName null.
 */
using System;

namespace RENSAVIK.IndustrialConnector.ShM
{
    public class ShMException : Exception
    {

        public string ImageName { get; }

        public ShMException() : base()
        {
        }

        public ShMException(
            string name) : base($"Image '{name}'")
        {
            ImageName = name;
        }

        public ShMException(
            string name,
            Exception innerException) : base($"Image '{name}'", innerException)
        {
            ImageName = name;
        }

        public ShMException(
            string name,
            string message) : base($"{message} for image  '{name}'")
        {
            ImageName = name;
        }

        public ShMException(
            string name,
            string message,
            Exception innerException) : base($"{message} for image  '{name}'", innerException)
        {
            ImageName = name;
        }

    }
}
