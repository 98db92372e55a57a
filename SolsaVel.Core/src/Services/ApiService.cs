/*
 * Sends one typed request to an HTTP API and turns the reply into an ApiResponse. The request
 * type's ApiRoute attribute supplies the route template and the verb. Brace placeholders in the
 * route are filled from the request's own properties, and a relative route is resolved against
 * BaseUri. POST requests carry the request serialized as JSON. A JSON reply is parsed through an
 * ordered chain of fallbacks using TryParse, and failures after the message is built come back as
 * Success false with a Message rather than as an exception.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Threading;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Api;
using System.Text.RegularExpressions;
using System.Text;
using System.Net;
using System.Linq;
using System.Reflection;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Api.Requests;
using SolsaVel.Core.Factories;

namespace SolsaVel.Core.Services
{
    public class ApiService : IApiService
    {
        readonly IHttpClientFactory _clientFactory;
        public Uri BaseUri { get; private set; }
        private readonly string _productionUrl = "https://app.vendor.example/app/";

        public ApiService(IHttpClientFactory clientFactory)
        {
            _clientFactory = clientFactory;
            // The variable is read once, when the service is built, so changing it later does not
            // affect this instance; the default applies only when the variable is unset.
            BaseUri = new Uri(Environment.GetEnvironmentVariable("SOLSAVEL_API_URL") ?? _productionUrl);
        }
        public async Task<ApiResponse<ResponseT>> MakeRequestAsync<RequestT, ResponseT>(RequestT request, CancellationToken cancellationToken)
            where RequestT : class
        {
            var path = typeof(RequestT).GetAttributeValue((ApiRoute ra) => ra.Url);
            // The verb is lowercased so that the switch below matches attribute values such as
            // "POST" or "Get".
            var verb = typeof(RequestT).GetAttributeValue((ApiRoute ra) => ra.Verb).ToLower();
            // Lazy match, so "items/{Id}/parts/{Kind}" yields two placeholders, not one spanning
            // both.
            string pattern = @"\{(.*?)\}";
            var matches = Regex.Matches(path, pattern);
            foreach(var match in matches) 
            {
                var replace = match.ToString();
                // The braces are stripped to get the property name, which must match a public
                // property exactly. A missing property or a null value throws here, before the try
                // block, so the caller gets the exception and not a failed response.
                var property = replace.Substring(1, replace.Length - 2);
                var rType = typeof(RequestT);
                var info = rType.GetProperty(property);
                var val = info.GetValue(request);
                var val_s = val.ToString();
                // An enum property is written into the path as its numeric value instead of its
                // name.
                if (val.GetType().IsEnum) 
                    val_s = ((int)val).ToString();
                path = path.Replace(replace, val_s);
            }
            Uri url;
            // A route starting with "http" (which also covers "https") is used as an absolute URL
            // and ignores BaseUri.
            if (path.StartsWith("http")) {
                url = new Uri(path);
            } else {
                url = new Uri(BaseUri, path);
            }

            var client = _clientFactory.Create();
            
            // Only GET and POST are supported; any other verb throws, also outside the try block.
            var httpMethod = verb switch {
                "post" => HttpMethod.Post,
                "get" => HttpMethod.Get,
                _ => throw new ArgumentException($"Unsupported API verb {verb}"),
            };
            
            var requestMessage = new HttpRequestMessage(httpMethod, url);
            // GET sends no body, so a GET request's properties reach the server only through route
            // placeholders.
            if (httpMethod == HttpMethod.Post)
            {
                var requestBody = JsonConvert.SerializeObject(request);
                if (requestBody != null) {
                    requestMessage.Content = new StringContent(requestBody, Encoding.UTF8, "application/json");
                }
            }
            
            var response = new ApiResponse<ResponseT>();
            // Starts false so that an exception in the try block leaves the response marked as
            // failed.
            response.Success = false;
            try
            {   
                Logger.Singleton.Trace("ApiService", $"Submitting API request:");
                Logger.Singleton.Trace("ApiService", $"        {requestMessage.Method}");
                Logger.Singleton.Trace("ApiService", $"        {requestMessage.RequestUri}");
                if (requestMessage.Content != null) {
                    // Login requests never have their body or response text traced.
                    if (request is PostLoginRequest) {
                        Logger.Singleton.Trace("ApiService", $"        Login Credentials Censored...");
                    }
                    else {
                        Logger.Singleton.Trace("ApiService", $"        {await requestMessage.Content.ReadAsStringAsync()}");
                    }
                }

                // Returns once the headers arrive, and the body is read afterwards. A cancellation
                // or transport failure is caught below and turned into a failed response.
                var httpResponse = await client.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);

                Logger.Singleton.Trace("ApiService", $"Response from API request to {httpResponse.RequestMessage.RequestUri}:");
                Logger.Singleton.Trace("ApiService", $"        {httpResponse.StatusCode} ({httpResponse.ReasonPhrase})");
                if (httpResponse.Content != null) {
                    if (request is PostLoginRequest) {
                        Logger.Singleton.Trace("ApiService", $"        Login Response Censored...");
                    }
                    else {
                        Logger.Singleton.Trace("ApiService", $"        {await httpResponse.Content.ReadAsStringAsync()}");
                    }
                }
                var (code, status, headers) = (httpResponse.StatusCode, httpResponse.ReasonPhrase, httpResponse.Headers);
                response.Code = (int) code;
                response.Message = status;
                // Only 200 counts as success, so for example 201 or 204 leaves Success false even
                // when Data is filled in.
                response.Success = code == HttpStatusCode.OK;
                if (httpResponse.Content != null) {
                    var contentType = httpResponse.Content.Headers.ContentType;
                    // MediaType excludes parameters, so "application/json; charset=utf-8" still
                    // matches. A non-JSON body leaves Data null.
                    if (contentType?.MediaType == "application/json") {
                        var responseBody = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                        // These two models carry Status and Warning at their top level. The body
                        // is parsed directly as ResponseT and then wrapped, and if parsing fails
                        // Data stays null.
                        if (typeof(ResponseT) == typeof(CalibrationResponseModel)) {
                            if (TryParse(responseBody, out ResponseT result)) {
                                response.Data = new BaseBravodexResponse<ResponseT> {
                                    Status = (result as CalibrationResponseModel).Status,
                                    Warning = (result as CalibrationResponseModel).Warning,
                                    Result = result,
                                };
                            } 
                        } 
                        else if (typeof(ResponseT) == typeof(UserFeatureResponseModel)) {
                            if (TryParse(responseBody, out ResponseT result)) {
                                response.Data = new BaseBravodexResponse<ResponseT> {
                                    Status = (result as UserFeatureResponseModel).Status,
                                    Warning = (result as UserFeatureResponseModel).Warning,
                                    Result = result,
                                };
                            }
                        }
                        else {
                            // The fallbacks are tried in order: the wrapped ResponseT, then a
                            // wrapped bool, then a wrapped string, then a bare ResponseT. The
                            // first one that parses wins. A wrapped parse can succeed with a null
                            // Result, because TryParse only rejects a null top-level object.
                            if (TryParse<BaseBravodexResponse<ResponseT>>(responseBody, out BaseBravodexResponse<ResponseT> result)) {
                                response.Data = result;
                            } 
                            else if (typeof(ResponseT) != typeof(bool) && TryParse<BaseBravodexResponse<bool>>(responseBody, out BaseBravodexResponse<bool> failResult)) {
                                Logger.Singleton.Warn("ApiService", $"Fudging a 'False' response to instead be a null response of type {typeof(ResponseT)}");
                                response.Data = new BaseBravodexResponse<ResponseT>();
                                response.Data.Status = failResult.Status;
                                response.Data.Warning = failResult.Warning;
                            }
                            else if (TryParse<BaseBravodexResponse<string>>(responseBody, out BaseBravodexResponse<string> errorResult)) {
                                // A string Result is treated as an error text, so Success is
                                // forced false even on a 200.
                                response.Success = false;
                                response.Data = new BaseBravodexResponse<ResponseT>();
                                response.Data.Warning = errorResult.Warning;
                                response.Data.Status = errorResult.Status;
                                Logger.Singleton.Warn("ApiService", "        Parsed as Bravodex Error");
                                Logger.Singleton.Warn("ApiService", "        Warning: '" + errorResult.Warning + "'");
                                Logger.Singleton.Warn("ApiService", $"        Status: '{errorResult.Status}'");
                            }
                            else if (TryParse(responseBody, out ResponseT rawResult)) {
                                // The body has no envelope, so the payload itself becomes Result.
                                response.Data = new BaseBravodexResponse<ResponseT>();
                                response.Data.Result = rawResult;
                                response.Data.Status = 1;
                            } 
                            else {
                                // This is thrown inside the try block, so the caller sees Success
                                // false with this text in Message.
                                throw new Exception($"Failed to parse response to typeof of {typeof(ResponseT)} or any of the other fallbacks (Error result, raw response or null as FALSE string). Response string was '{responseBody}'");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Message is overwritten with the exception text, replacing the HTTP reason phrase
                // set earlier.
                response.Success = false;
                response.Message = ex.Message; 
                Logger.Singleton.Error("ApiService", $"Exception from API request to {requestMessage.RequestUri}:\n\r        {ex.Message}");
            }
            return response;
        }

        /// <summary>
        /// Returns false, with result set to its default, when deserialization throws or yields
        /// null (for example the body "null").
        /// </summary>
        private bool TryParse<ResponseT>(string json, out ResponseT result) 
        {
            var jsonParseOk = true;
            var settings = new JsonSerializerSettings {
                Error = (sender, args) => {
                    if (System.Diagnostics.Debugger.IsAttached) {
                        System.Diagnostics.Debugger.Break();
                    }
                }
            };
            try {
                result = JsonConvert.DeserializeObject<ResponseT>(json, settings);
                if (result == null) 
                    throw new Exception();
            } catch (Exception) {
                jsonParseOk = false;
                result = default;
            }
            return jsonParseOk;
        }
    }
}
