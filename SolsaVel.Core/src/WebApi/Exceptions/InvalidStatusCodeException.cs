/*
 * Carries a failed HTTP reply: its status code, its raw body text and the parsed error body.
 * HttpResponseMessageHandler throws it for non-success responses.
 */
using System;
using System.Net;
using System.Net.Http;
using SolsaVel.Core.WebApi.Models.Result;

namespace SolsaVel.Core.WebApi.Exceptions
{
    public class InvalidStatusCodeException: Exception
    {
        public InvalidStatusCodeException()
        { }

        public InvalidStatusCodeException(HttpStatusCode httpCode)
        {
            HttpCode = httpCode;
        }

        public InvalidStatusCodeException(string message) : base(message)
        { }

        public InvalidStatusCodeException(string message, Exception innerException) : base(message, innerException)
        { }

        public InvalidStatusCodeException(HttpResponseMessage httpResponseMessage, HttpErrorResponse httpErrorResponse)
        {
            if (httpResponseMessage != null)
            {
                HttpCode = httpResponseMessage.StatusCode;
                // Constructors cannot await, so the body is read by blocking on the task; a null
                // Content leaves this property null.
                Content = httpResponseMessage.Content?.ReadAsStringAsync().Result;
            }

            if (httpErrorResponse != null)
            {
                HttpErrorResponse = httpErrorResponse;
            }
        }

        /// <summary>
        /// HttpCode stays at its default of 0 for the parameterless, message and inner-exception
        /// constructors, and when the response passed in is null.
        /// </summary>
        public HttpStatusCode HttpCode { get; }
        public string Content { get; }
        public HttpErrorResponse HttpErrorResponse { get; }
    }
}
