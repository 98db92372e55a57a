/*
 * Exception carrying an ApiErrorCode; its message includes that code.
 */
using System;
using SolsaVel.Core.Services.Models.AppApi;

namespace SolsaVel.Core.Services
{
    public class AppApiException : Exception
    {
        public ApiErrorCode Code { get; private set; }
        
        public AppApiException(ApiErrorCode code) : base($"API Error occured {code}") 
        {
            this.Code = code;
        }
    }
}
