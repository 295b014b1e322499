/*
 * Unit tests for the MVC filters CompressHttp and SessionCheck, run without a web server on
 * hand-built HttpContextBase fakes. The nested Request, Response, Session and Context classes
 * override only the members these tests need; any other member falls through to the base classes,
 * which throw NotImplementedException. Executing puts a ControllerContext and a reflected action
 * descriptor together, so the filter sees real controller and action names, and the two small
 * controllers give SessionCheck a login action and an ordinary page.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using global.helper.Http;
using global.helper.Session;
using Xunit;

namespace global.tests
{
    /// <summary>
    /// The action bodies never run because the filters act before the action; only the controller
    /// and action names reach the filter through the descriptor.
    /// </summary>
    public class CuentaController : Controller { public ActionResult Login() { return null; } }
    public class HomeController : Controller { public ActionResult Index() { return null; } }

    public class MvcTests
    {
        class Request : HttpRequestBase
        {
            /// <summary>
            /// Headers start empty, and the constructor adds Accept-Encoding only when one is
            /// given, so null models a client that sends no such header.
            /// </summary>
            readonly NameValueCollection headers = new NameValueCollection();
            public Request(string acceptEncoding) { if (acceptEncoding != null) headers["Accept-Encoding"] = acceptEncoding; }
            public override NameValueCollection Headers { get { return headers; } }
            public override bool IsSecureConnection { get { return false; } }
            /// <summary>
            /// A fixed URL with a non-default port, a query string and the /app application path,
            /// so the ViewBag test can check which parts survive in each derived value.
            /// </summary>
            public override Uri Url { get { return new Uri("http://example.test:8080/app/Home/Index?x=1"); } }
            public override string ApplicationPath { get { return "/app"; } }
        }

        class Response : HttpResponseBase
        {
            public readonly NameValueCollection Added = new NameValueCollection();
            /// <summary>
            /// Records headers instead of sending them so the tests can read what the filter added;
            /// NameValueCollection looks names up case-insensitively and returns null for a name
            /// never added, which the "br" case relies on.
            /// </summary>
            public override void AppendHeader(string name, string value) { Added.Add(name, value); }
            /// <summary>
            /// Starts as a MemoryStream, so a filter that does not compress leaves this type in
            /// place, while a compressing filter is expected to put a GZipStream or DeflateStream
            /// here.
            /// </summary>
            public override Stream Filter { get; set; } = new MemoryStream();
        }

        class Session : HttpSessionStateBase
        {
            readonly Dictionary<string, object> values = new Dictionary<string, object>();
            public override object this[string name]
            {
                // Missing keys read as null, so a new Session counts as not logged in.
                get { object value; return values.TryGetValue(name, out value) ? value : null; }
                set { values[name] = value; }
            }
        }

        class Context : HttpContextBase
        {
            readonly HttpRequestBase request;
            /// <summary>
            /// A new Response per context, so each test reads only the headers its own filter call
            /// added.
            /// </summary>
            readonly HttpResponseBase response = new Response();
            /// <summary>
            /// May be null; the noSession case relies on Session returning null.
            /// </summary>
            readonly HttpSessionStateBase session;
            public Context(HttpRequestBase request, HttpSessionStateBase session) { this.request = request; this.session = session; }
            public override HttpRequestBase Request { get { return request; } }
            public override HttpResponseBase Response { get { return response; } }
            public override HttpSessionStateBase Session { get { return session; } }
        }

        static ActionExecutingContext Executing(Controller controller, string action, string acceptEncoding = null, HttpSessionStateBase session = null)
        {
            var controllerContext = new ControllerContext(new Context(new Request(acceptEncoding), session), new RouteData(), controller);
            // The descriptor is reflected from the real method, so the filter reads ActionName and
            // ControllerDescriptor.ControllerName, which is the type name without the Controller
            // suffix, such as Cuenta for CuentaController.
            var descriptor = new ReflectedActionDescriptor(controller.GetType().GetMethod(action), action, new ReflectedControllerDescriptor(controller.GetType()));
            return new ActionExecutingContext(controllerContext, descriptor, new Dictionary<string, object>());
        }

        /// <summary>
        /// gzip alone expects gzip; the list with both expects deflate; br, which the filter is not
        /// expected to handle, expects no header and the MemoryStream filter left as it was.
        /// </summary>
        [Theory]
        [InlineData("gzip", "gzip", typeof(GZipStream))]
        [InlineData("GZIP, deflate", "deflate", typeof(DeflateStream))]
        [InlineData("br", null, typeof(MemoryStream))]
        public void CompressHttpSetsTheHeaderAndFilterTogether(string acceptEncoding, string expected, Type filter)
        {
            var context = Executing(new HomeController(), "Index", acceptEncoding);
            new CompressHttp().OnActionExecuting(context);

            var response = (Response)context.HttpContext.Response;
            // Header and filter are checked together, since a Content-encoding header without a
            // matching compressing stream, or the reverse, would leave the browser unable to read
            // the body.
            Assert.Equal(expected, response.Added["Content-encoding"]);
            Assert.IsType(filter, response.Filter);
        }

        [Fact]
        public void SessionCheckSetsTheUrlsOnViewBag()
        {
            var controller = new HomeController();
            new SessionCheck().OnActionExecuting(Executing(controller, "Index"));

            Assert.Equal("http://example.test:8080", (string)controller.ViewBag.domainUrl);
            Assert.Equal("http://example.test:8080/app", (string)controller.ViewBag.baseUrl);
            Assert.Equal("/app", (string)controller.ViewBag.basePath);
        }

        [Fact]
        public void SessionCheckRedirectsByLogin()
        {
            // A page other than the login page with no SESSION_ID is expected to redirect to
            // ~/Cuenta/Login.
            var anonymous = Executing(new HomeController(), "Index", session: new Session());
            new SessionCheck().OnActionExecuting(anonymous);
            Assert.Equal("~/Cuenta/Login", Assert.IsType<RedirectResult>(anonymous.Result).Url);

            // The login page itself is let through without a session; otherwise the redirect would
            // point back at the page being requested.
            var loginPage = Executing(new CuentaController(), "Login", session: new Session());
            new SessionCheck().OnActionExecuting(loginPage);
            Assert.Null(loginPage.Result);

            // A user who already has SESSION_ID and opens the login page is expected to be sent on
            // to ~/Home/ElijeModulo.
            var loggedIn = new Session();
            loggedIn["SESSION_ID"] = "42";
            var login = Executing(new CuentaController(), "Login", session: loggedIn);
            new SessionCheck().OnActionExecuting(login);
            Assert.Equal("~/Home/ElijeModulo", Assert.IsType<RedirectResult>(login.Result).Url);

            // With no session object at all, the filter is expected to leave Result unset rather
            // than redirect.
            var noSession = Executing(new HomeController(), "Index");
            new SessionCheck().OnActionExecuting(noSession);
            Assert.Null(noSession.Result);
        }
    }
}
