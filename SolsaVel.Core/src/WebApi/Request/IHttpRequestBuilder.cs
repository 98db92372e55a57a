/*
 * Builds HttpRequestMessage objects: a plain request, one with a JSON body, or a multipart form
 * with optional fields, files and a content range.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using SolsaVel.Core.WebApi.Models.RequestModels;

namespace SolsaVel.Core.WebApi.Request;

public interface IHttpRequestBuilder
{
    HttpRequestMessage BuildRequest(string uri, HttpMethod httpMethod, bool acceptGzip);
    /// <summary>
    /// The argument order differs here: the HTTP method comes before the uri, while the other two
    /// builders take the uri first.
    /// </summary>
    HttpRequestMessage BuildRequestWithJson(HttpMethod httpMethod, string uri, object content, bool gzipContent);
    
    /// <summary>
    /// Every form argument defaults to null, so a call can pass only the uri and method.
    /// </summary>
    HttpRequestMessage BuildRequestWithMultipartFormData(
        string uri, HttpMethod httpMethod,
        IList<KeyValuePair<string, string>> formProperties = null,
        IList<FileRequestModel> fileData = null,
        ContentRangeHeaderValue contentRangeHeader = null);
}
