/*
 * Exception type with the standard constructors and no extra data. RefreshAccessTokenApi catches
 * it, logs it and returns null instead of a token.
 */
using System;
using System.Runtime.Serialization;

namespace SolsaVel.Core.WebApi.Exceptions
{
    public class HttpConnectionException : Exception
    {
        public HttpConnectionException()
        { }

        public HttpConnectionException(string message) : base(message)
        { }

        public HttpConnectionException(string message, Exception innerException) : base(message, innerException)
        { }

        protected HttpConnectionException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }
}
