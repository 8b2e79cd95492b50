/*
 * Raised when a protocol string cannot be parsed. It has the usual constructors plus the
 * serialization constructor that a [Serializable] exception needs.
 */
using System;
using System.Runtime.Serialization;

namespace Downloads.Protocol
{
    [Serializable]
    public class InvalidProtocolException : Exception
    {
        public InvalidProtocolException()
        { }

        public InvalidProtocolException(string message) : base(message)
        { }

        public InvalidProtocolException(string message, Exception innerException) : base(message, innerException)
        { }

        protected InvalidProtocolException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        { }

        public override string ToString()
        {
            // Message and stack trace are joined with no separator, and the type name is omitted.
            return Message + StackTrace;
        }
    }
}
