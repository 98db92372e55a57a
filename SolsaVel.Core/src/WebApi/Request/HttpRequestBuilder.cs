/*
 * Builds HttpRequestMessage objects for the API clients in three forms: bare, with a JSON body, or
 * with a multipart form body. Each form starts from BuildBasicRequest, which stamps the Date
 * header and may ask for gzip replies. GzipContent can compress JSON bodies in memory before they
 * are attached. The builder keeps no state of its own apart from a constant.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using SolsaVel.Core.WebApi.Models.RequestModels;

namespace SolsaVel.Core.WebApi.Request
{
    public class HttpRequestBuilder : IHttpRequestBuilder
    {
        public const string Boundary = "f50d8233-0de1-48a6-bd88-dc593509044d";

        public HttpRequestMessage BuildRequest(string uri, HttpMethod httpMethod, bool acceptGzip)
        {
            var message = BuildBasicRequest(uri, httpMethod, acceptGzip);
            return message;
        }

        /// <summary>
        /// Only the bare builder can ask for gzip replies. This method always passes false for
        /// acceptGzip, so gzipContent controls the body and never the Accept-Encoding header.
        /// </summary>
        public HttpRequestMessage BuildRequestWithJson(HttpMethod httpMethod, string uri, object content, bool gzipContent)
        {
            var message = BuildBasicRequest(uri, httpMethod, false);

            // Null content gives a request with no body.
            if (content != null)
            {
                var dataString = JsonConvert.SerializeObject(content);

                if (gzipContent)
                {
                    var dataBytes = Encoding.UTF8.GetBytes(dataString);
                    message.Content = GzipContent(dataBytes);
                    // The type is set after GzipContent, so the body declares JSON as its
                    // Content-Type while its Content-Encoding declares gzip.
                    message.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                }
                else
                {
                    message.Content = new StringContent(dataString, Encoding.UTF8, new MediaTypeHeaderValue("application/json"));
                }
            }

            return message;
        }


        public HttpRequestMessage BuildRequestWithMultipartFormData(string uri, HttpMethod httpMethod, IList<KeyValuePair<string, string>> formProperties = null, IList<FileRequestModel> fileData = null, ContentRangeHeaderValue contentRangeHeader = null)
        {
            var message = BuildBasicRequest(uri, httpMethod, false);

            // Form properties and files are attached only when fileData is not null; with null
            // fileData, the message has no content.
            if (fileData != null)
            {
                // The fixed Boundary is used for every multipart body instead of one generated per
                // request.
                var multipartFormDataContent = new MultipartFormDataContent(Boundary);

                if (formProperties != null)
                {
                    foreach (var property in formProperties)
                    {
                        multipartFormDataContent.Add(new StringContent(property.Value), property.Key);
                    }
                }

                foreach (var file in fileData)
                {
                    // Each file becomes a part named AssetName, with the file name FileName.
                    multipartFormDataContent.Add(new ByteArrayContent(file.Data), file.AssetName, file.FileName);
                }

                message.Content = multipartFormDataContent;
            }

            if(contentRangeHeader != null)
            {
                message.Content.Headers.ContentRange = contentRangeHeader;
            }

            return message;
        }

        private HttpRequestMessage BuildBasicRequest(string uri, HttpMethod httpMethod, bool acceptGzip)
        {
            var message = new HttpRequestMessage(httpMethod, uri);

            // Date is set in UTC when the message is built, not when it is sent.
            message.Headers.Date = System.DateTime.UtcNow;

            if (acceptGzip)
            {
                message.Headers.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
            }

            return message;
        }

        private StreamContent GzipContent(byte[] bytes)
        {
            var stream = new MemoryStream();
            // leaveOpen true lets disposing the GZipStream write the gzip trailer without closing
            // the MemoryStream, which is then sent.
            using (var compressedStream = new GZipStream(stream, CompressionMode.Compress, true))
            {
                compressedStream.Write(bytes, 0, bytes.Length);
                compressedStream.Flush();
            }

            stream.Position = 0; //Need to set Stream's position Zero before sending to service

            var content = new StreamContent(stream);
            // Content-Encoding gzip marks the body as compressed; the caller adds Content-Type.
            content.Headers.ContentEncoding.Add("gzip");
            return content;
        }
    }
}
