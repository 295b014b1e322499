/*
 * An MVC action filter that, before the action runs, turns on response compression when the
 * request's Accept-Encoding allows it and, over HTTPS, marks every request cookie as Secure. The
 * Content-Encoding header and the matching compressing stream are always set together, so the
 * client is told which encoding the body uses.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.Mvc;
using System.IO.Compression;

namespace global.helper.Http {
   [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
   public class CompressHttp : ActionFilterAttribute {

      public override void OnActionExecuting(ActionExecutingContext filterContext) {
         var request = filterContext.HttpContext.Request;
         var response = filterContext.HttpContext.Response;
         var https = filterContext.HttpContext.Request.IsSecureConnection;
         string acceptEncoding = request.Headers["Accept-Encoding"];
         if (acceptEncoding != null) {
            acceptEncoding = acceptEncoding.ToLowerInvariant();
            // Deflate is checked first, so a header such as "gzip, deflate" gets deflate; gzip is
            // used only when deflate is absent.
            if (acceptEncoding.Contains("deflate")) {
               response.AppendHeader("Content-encoding", "deflate");
               response.Filter = new DeflateStream(response.Filter, CompressionMode.Compress);
            } else if (acceptEncoding.Contains("gzip")) {
               response.AppendHeader("Content-encoding", "gzip");
               response.Filter = new GZipStream(response.Filter, CompressionMode.Compress);
            }
         }
         if (https) {
            foreach (string key in filterContext.HttpContext.Request.Cookies.AllKeys) {
               filterContext.HttpContext.Request.Cookies[key].Secure = true;
            }
         }
         base.OnActionExecuting(filterContext);
      }
   }
}
