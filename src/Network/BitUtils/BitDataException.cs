/*
 * Exception type that carries a message, optionally with the inner exception that caused it.
 */
using System;

namespace Network.BitUtils
{
    public class BitDataException : Exception
    {
        public BitDataException(string message) : base(message) { }

        public BitDataException(string message, Exception innerException) :
            base(message, innerException) { }
    }
}
