// Stands in for the ASCOM Platform's ASCOM.Exceptions assembly: the exceptions the driver throws.
using System;

namespace ASCOM
{
    public static class ErrorCodes
    {
        public const int NotImplemented = unchecked((int)0x80040400);
    }

    public class DriverException : Exception
    {
        public DriverException(string message) : base(message) { }
        public DriverException(string message, Exception inner) : base(message, inner) { }
        public DriverException(string message, int number) : base(message) { HResult = number; }
    }

    public class NotConnectedException : DriverException
    {
        public NotConnectedException(string message) : base(message) { }
    }

    public class MethodNotImplementedException : DriverException
    {
        public MethodNotImplementedException(string method) : base(method, ErrorCodes.NotImplemented) { }
    }

    public class PropertyNotImplementedException : DriverException
    {
        public PropertyNotImplementedException(string property) : base(property, ErrorCodes.NotImplemented) { }
        /// <summary>
        /// This stub ignores accessorSet and passes only the property name as the message. The
        /// platform's class uses both arguments to build a message that says whether the read or
        /// the write is not implemented.
        /// </summary>
        public PropertyNotImplementedException(string property, bool accessorSet) : base(property, ErrorCodes.NotImplemented) { }
    }

    public class InvalidValueException : DriverException
    {
        public InvalidValueException(string message) : base(message) { }
    }

    public class ValueNotSetException : DriverException
    {
        public ValueNotSetException(string message) : base(message) { }
    }

    public class ParkedException : DriverException
    {
        public ParkedException(string message) : base(message) { }
    }
}
