/*
 * Exception type with the four standard constructors. HttpResponseMessageHandler throws it for an
 * empty reply body and logs only its message.
 */
using System;
using System.Runtime.Serialization;

namespace SolsaVel.Core.WebApi.Exceptions
{
    public class ApiException : Exception
    {
        public ApiException()
        { }

        public ApiException(string message) : base(message)
        { }

        public ApiException(string message, Exception innerException) : base(message, innerException)
        { }

        protected ApiException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }
}
