/*
 * Tests Utils.GetUrlPath inside a real ASP.NET runtime, where MapPath and the application root
 * come from a live request. The test writes a throwaway site folder with the test and helper
 * assemblies in bin and a web.config mapping url.axd to UrlPathHandler, creates an application
 * domain on it with virtual path /app, and calls UrlPathHost across the domain boundary to process
 * one request and return the handler's output.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using global.helper;
using Xunit;

namespace global.tests
{
    /// <summary>Answers with Utils.GetUrlPath of a file under the site, inside a live ASP.NET request.</summary>
    public class UrlPathHandler : IHttpHandler
    {
        /// <summary>
        /// false makes ASP.NET create a new handler instance for each request.
        /// </summary>
        public bool IsReusable { get { return false; } }
        public void ProcessRequest(HttpContext context)
        {
            context.Response.Write(Utils.GetUrlPath(context.Server.MapPath("~/Docs/Factura.PDF")));
        }
    }

    /// <summary>Runs requests in the ASP.NET application domain that System.Web's hosting creates.</summary>
    public class UrlPathHost : MarshalByRefObject
    {
        public string Get(string page)
        {
            var output = new StringWriter();
            // SimpleWorkerRequest writes the response body to the given writer, so the handler's
            // output comes back as this string.
            HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, "", output));
            return output.ToString();
        }
    }

    public class UrlPathTests
    {
        [Fact]
        public void GetUrlPathStripsTheApplicationRoot()
        {
            string site = Path.Combine(Path.GetTempPath(), "site" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(site, "bin"));
            // The hosting runtime loads types from the site's bin folder, so both assemblies must
            // be copied there before the host is created.
            foreach (var assembly in new[] { typeof(UrlPathHost).Assembly, typeof(Utils).Assembly })
                File.Copy(assembly.Location, Path.Combine(site, "bin", Path.GetFileName(assembly.Location)));
            File.WriteAllText(Path.Combine(site, "web.config"),
                "<configuration><system.web><httpHandlers><add verb=\"*\" path=\"url.axd\" type=\"global.tests.UrlPathHandler, global.tests\"/></httpHandlers></system.web></configuration>");

            var host = (UrlPathHost)ApplicationHost.CreateApplicationHost(typeof(UrlPathHost), "/app", site);

            // MapPath gives the physical path of Docs/Factura.PDF under the site folder; the
            // expected /docs/factura.pdf means the site root is stripped, slashes face forward and
            // the whole path is lowercased.
            Assert.Equal("/docs/factura.pdf", host.Get("url.axd"));
        }
    }
}
