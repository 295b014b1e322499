/*
 * Compresses Web API responses and builds error responses. CompressApi runs after an action, reads
 * the request's Accept-Encoding header and wraps the response content in CompressedContent.
 * CompressedContent copies the wrapped content's headers, adds Content-Encoding, and compresses
 * the bytes only when the response is written out. ErrorResult is separate: it sends a 400
 * response whose body is a JSON array of Error objects.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Filters;

namespace global.helper.Api
{
    public class ErrorResult : System.Web.Http.IHttpActionResult
    {
        HttpRequestMessage _request = new HttpRequestMessage();
     
        List<Error> _error = new List<Error>();

        public class Error
        {
            /// <summary>
            /// Each Error gets a new GUID string by default, so it can be told apart from others in
            /// the same response.
            /// </summary>
            public string token = System.Guid.NewGuid().ToString();
            public int    number  = 0;
            public string type    = "";
            public string origin  = "";
            public string message = "";
        }
        public ErrorResult(Error error, HttpRequestMessage request)
        {
            // AddRange in the other constructor copies the entries, so later changes to the
            // caller's list do not reach the response.
            _error.Add(error);
            _request = request;
        }
        public ErrorResult(List<Error> error, HttpRequestMessage request)
        {
            _error.AddRange(error);
            _request = request;
        }
        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken) 
        {
            HttpResponseMessage response = new HttpResponseMessage(System.Net.HttpStatusCode.BadRequest)
            {
                Content = new ObjectContent<List<Error>>(_error, new System.Net.Http.Formatting.JsonMediaTypeFormatter()),
                RequestMessage = _request,
                Version = System.Version.Parse("1.1")
            };
            // Nothing here is asynchronous, so the finished response is returned in an already
            // completed task.
            return Task.FromResult(response);
        }
    }
    public class CompressApi : ActionFilterAttribute
    {
		/// <summary>
		/// Any exception is swallowed and the response is left unchanged. This includes an empty
		/// Accept-Encoding header, where First throws, and a null response.
		/// </summary>
		public override void OnActionExecuted(System.Web.Http.Filters.HttpActionExecutedContext context)
		{
		    try {       
                var acceptEncoding = context.Response.RequestMessage.Headers.AcceptEncoding;
                // The first listed encoding is taken in header order; quality weights are not
                // considered.
                var firstEncoding = acceptEncoding.First();

                string encodingType = firstEncoding.Value;

                //no need to encode an attachment probably more encoded than a plain js file
                if (context.Response.Content != null) {
                    if (context.Response.Content.Headers.ContentDisposition!=null) {
                        if (context.Response.Content.Headers.ContentDisposition.DispositionType != null) {
                            if (context.Response.Content.Headers.ContentDisposition.DispositionType == "attachment") {

                                // Attachments are sent as they are.
                                return;
                            }
                        }
                    }
                }
                // Compression only goes ahead if the first listed encoding is gzip or deflate,
                // ignoring case.
                if (!firstEncoding.Value.Equals("gzip", StringComparison.InvariantCultureIgnoreCase) 
                    && !firstEncoding.Value.Equals("deflate", StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }
                if ((acceptEncoding.Contains(new StringWithQualityHeaderValue("gzip") )))
                    encodingType= "gzip"; 
                // The deflate check runs second, so it wins when both are listed: for "gzip,
                // deflate" the encoding becomes deflate.
                if ((acceptEncoding.Contains(new StringWithQualityHeaderValue("deflate"))))
                    encodingType = "deflate";

                // The original content is wrapped, not read, at this point; its bytes are pulled
                // later, when the response is serialized.
                context.Response.Content = new CompressedContent(context.Response.Content, encodingType, false);
            } catch (Exception) {
            }
        }
    }
    public class CompressedContent : HttpContent
    {
        private readonly string _encodingType;
        private readonly HttpContent _originalContent;
        public CompressedContent(HttpContent content, string encodingType = "gzip", bool isDownload = false)
        {
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }
            _originalContent = content;
            // The value is lower-cased so the switch below also matches "GZIP". The
            // Content-Encoding header keeps the casing the caller passed.
            _encodingType = encodingType.ToLowerInvariant();
            // Headers are added without validation so that Content-Type and the others carry over
            // unchanged.
            foreach (var header in _originalContent.Headers) {

                this.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            this.Headers.ContentEncoding.Add(encodingType);
        }

        protected override bool TryComputeLength(out long length)
        {
            // The compressed size is unknown until compression finishes, so no length is reported.
            length = -1;

            return false;
        }
        protected override Task SerializeToStreamAsync(System.IO.Stream stream, System.Net.TransportContext context)
        {
            System.IO.Stream compressedStream = null;

            switch (_encodingType)
            {
                case "deflate":
                    // leaveOpen keeps the response stream open when the compressor is disposed.
                    compressedStream = new System.IO.Compression.DeflateStream(stream, System.IO.Compression.CompressionMode.Compress, leaveOpen: true);
                    break;
                case "gzip":
                    compressedStream = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Compress, leaveOpen: true);
                    break;
                default:
                    // Any other encoding writes the content to the stream uncompressed.
                    compressedStream = stream;
                    break;
            }
            return _originalContent.CopyToAsync(compressedStream).ContinueWith(tsk =>
            {
                if (compressedStream != null)
                {
                    // Disposing the compressor flushes its final block; without this, the
                    // compressed output would be cut short.
                    compressedStream.Dispose();
                }
                // Passes on a failed copy, so the response does not end as a success.
                tsk.GetAwaiter().GetResult();
            });
        }
    }
}
