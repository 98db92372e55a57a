using SolsaVel.Core.Api;
using SolsaVel.Core.Api.Requests;

namespace SolsaVel.Core.Services;

public interface IApiService
{
    /// <summary>
    /// Make an API Request to the backend and return the response model.
    /// </summary>
    /// <param name="request">Request body for the API request.</param>
    /// <typeparam name="RequestT">Request class type. Will have response type: <see cref="ApiResponse{ResponseT}"/></typeparam>
    /// <typeparam name="ResponseT">Response model type of the API Request.</typeparam>
    /// <returns>The response of the API Request</returns>
    Task<ApiResponse<ResponseT>> MakeRequestAsync<RequestT, ResponseT>(RequestT request, CancellationToken cancellationToken) where RequestT : class;
}
