/*
 * Unit tests for two Web API helpers. ErrorResult is expected to turn one error into a 400
 * response whose JSON body deserializes as a list of ClientService.Error. The CompressApi action
 * filter is expected to replace the response content with gzip or deflate compressed content when
 * the request accepts that encoding, and to leave attachments and requests without Accept-Encoding
 * as they are. Executed builds the minimal post-action context that the filter tests share.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using global.helper.Api;
using global.models.Helper;
using Newtonsoft.Json;
using Xunit;

namespace global.tests
{
    public class ApiTests
    {
        [Fact]
        public async Task ErrorResultAnswersBadRequestWithTheErrors()
        {
            var result = new ErrorResult(new ErrorResult.Error { number = 7, message = "no table" }, new HttpRequestMessage());
            HttpResponseMessage response = await result.ExecuteAsync(CancellationToken.None);

            Assert.Equal(System.Net.HttpStatusCode.BadRequest, response.StatusCode);
            var errors = JsonConvert.DeserializeObject<List<ClientService.Error>>(await response.Content.ReadAsStringAsync());
            // Assert.Single both checks that the body held exactly one error and returns it, so
            // errors[0] on the next line is known to exist.
            Assert.Equal(7, Assert.Single(errors).number);
            Assert.Equal("no table", errors[0].message);
        }

        /// <summary>
        /// Builds a post-action context whose response carries the given content and refers back to
        /// a request with an optional Accept-Encoding header; null leaves the header off, which is
        /// how the plain-request case is set up. The exception argument is null, so the filter sees
        /// an action that succeeded.
        /// </summary>
        static HttpActionExecutedContext Executed(string acceptEncoding, HttpContent content)
        {
            var request = new HttpRequestMessage();
            if (acceptEncoding != null) request.Headers.Add("Accept-Encoding", acceptEncoding);
            var context = new HttpActionExecutedContext(new HttpActionContext(), null);
            context.Response = new HttpResponseMessage { Content = content, RequestMessage = request };
            return context;
        }

        [Theory]
        [InlineData("gzip")]
        [InlineData("deflate")]
        public async Task CompressApiCompressesTheBodyWithTheAcceptedEncoding(string encoding)
        {
            var context = Executed(encoding, new StringContent("hello hello hello"));
            new CompressApi().OnActionExecuted(context);

            Assert.IsType<CompressedContent>(context.Response.Content);
            Assert.Equal(new[] { encoding }, context.Response.Content.Headers.ContentEncoding);
            Stream body = new MemoryStream(await context.Response.Content.ReadAsByteArrayAsync());
            // The decompressor is picked from the same encoding the header should name, so a body
            // compressed with the other algorithm fails this round trip instead of passing
            // silently.
            body = encoding == "gzip" ? (Stream)new GZipStream(body, CompressionMode.Decompress) : new DeflateStream(body, CompressionMode.Decompress);
            Assert.Equal("hello hello hello", new StreamReader(body).ReadToEnd());
        }

        [Fact]
        public void CompressApiLeavesAttachmentsAndPlainRequestsAlone()
        {
            var attachment = new StringContent("file");
            attachment.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("attachment");
            var context = Executed("gzip", attachment);
            new CompressApi().OnActionExecuted(context);
            // Assert.Same checks reference identity, so the filter must hand back the very same
            // content object, not a rewrapped copy with the same text.
            Assert.Same(attachment, context.Response.Content);

            var plain = new StringContent("text");
            context = Executed(null, plain);
            new CompressApi().OnActionExecuted(context);
            Assert.Same(plain, context.Response.Content);
        }
    }
}
