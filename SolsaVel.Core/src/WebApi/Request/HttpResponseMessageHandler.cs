/*
 * Turns an HTTP reply into a typed value or an exception. On success, the body is returned as a
 * raw string when T is string and is deserialized from JSON otherwise. For a non-success reply,
 * the body is parsed as an HttpErrorResponse when possible and an InvalidStatusCodeException is
 * thrown. Read errors while parsing an error body are logged, so they do not replace the status
 * error.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SolsaVel.Core.Logging;
using SolsaVel.Core.WebApi.Exceptions;
using SolsaVel.Core.WebApi.Models.Result;

namespace SolsaVel.Core.WebApi.Request
{
    public class HttpResponseMessageHandler : IHttpResponseMessageHandler
    {

        public async Task<T> ProcessResponseAsync<T>(HttpResponseMessage message)
        {
            if (!IsValidResponse(message))
            {
                HttpErrorResponse errorResponse = null;
                try
                {
                    // A JsonReaderException or ApiException here is logged and leaves
                    // errorResponse null; any other exception escapes in place of the status
                    // error.
                    errorResponse = await DeserializeResponseAsync<HttpErrorResponse>(message);
                }
                catch (JsonReaderException e)
                {
                    Logger.Singleton.Error(nameof(HttpResponseMessageHandler), $"Error deserializing response - Content \"{message.Content}\"", e);
                }
                catch (ApiException e)
                {
                    Logger.Singleton.Error(nameof(HttpResponseMessageHandler), e.Message);
                }

                throw new InvalidStatusCodeException(message, errorResponse);
            }

            // Special case for String
            if (typeof(T) == typeof(string))
            {
                // Converting a string to string returns the body unchanged, so a non-JSON text
                // reply never goes through the JSON reader.
                return (T)Convert.ChangeType(await message.Content.ReadAsStringAsync(), typeof(T));
            }

            return await DeserializeResponseAsync<T>(message);
        }

        private async Task<T> DeserializeResponseAsync<T>(HttpResponseMessage message)
        {
            var result = default(T);

            Stream stream = null;
            StreamReader streamReader = null;

            try
            {
                stream = await message.Content.ReadAsStreamAsync().ConfigureAwait(false);

                var memoryStream = stream as MemoryStream;
                if (memoryStream != null)
                {
                    // A capacity under 1 is treated as an empty body. The ApiException is caught
                    // and logged on the error path but escapes on the success path.
                    if (memoryStream.Capacity < 1)
                    {
                        throw new ApiException("The response is empty.");
                    }

                    streamReader = new StreamReader(memoryStream);
                }

                if (streamReader != null)
                {
                    using (var jsonReader = new JsonTextReader(streamReader))
                    {
                        var serializer = new JsonSerializer();
                        // A plain new JsonSerializer does not use JsonConvert.DefaultSettings, so
                        // only attributes such as JsonProperty shape the mapping.
                        result = serializer.Deserialize<T>(jsonReader);
                    }
                }
            }
            finally
            {
                stream?.Dispose();
                streamReader?.Dispose();
            }

            return result;
        }


        private bool IsValidResponse(HttpResponseMessage message)
        {
            // A null message counts as invalid.
            return message?.IsSuccessStatusCode ?? false;
        }
    }
}
