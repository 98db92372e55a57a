/*
 * Outcome of a call: only Status Done counts as success, and Exception may carry the cause of a
 * failure.
 */
using System;

namespace SolsaVel.Core.WebApi.Models.Result
{
    public class ApiResult
    {
        public ApiResultStatus Status { get; set; }

        public bool WasSuccessful
        {
            get { return Status == ApiResultStatus.Done; }
        }

        public Exception Exception { get; set; }
    }
}
