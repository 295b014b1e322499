/*
 * An MVC action filter that first puts the site's domain, base URL and application path into
 * ViewBag, then redirects by session state. A session without SESSION_ID is sent to Cuenta/Login,
 * and a session that already has one is sent from that login action to Home/ElijeModulo. A
 * separate static helper overwrites the running HttpRuntime's private application domain id
 * through reflection.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.Mvc;

namespace global.helper.Session {
   [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
   public class SessionCheck : ActionFilterAttribute {

      public override void OnActionExecuting(ActionExecutingContext filterContext) {
         var actionDescriptor = filterContext.ActionDescriptor;
         string actionName = actionDescriptor.ActionName;
         string controllerName = actionDescriptor.ControllerDescriptor.ControllerName;
         HttpSessionStateBase session = filterContext.HttpContext.Session;
         var domainUrl = filterContext.HttpContext.Request.Url.GetLeftPart(UriPartial.Authority);
         var baseUrl = filterContext.HttpContext.Request.ApplicationPath;
         filterContext.Controller.ViewBag.domainUrl = domainUrl;
         filterContext.Controller.ViewBag.baseUrl = domainUrl + baseUrl;
         filterContext.Controller.ViewBag.basePath = baseUrl;

         // Exempting the login action itself stops a redirect loop; when Session is null neither
         // redirect happens.
         if ( session!=null && session["SESSION_ID"] == null && !(controllerName == "Cuenta" && actionName == "Login") ) {
            filterContext.Result = new RedirectResult("~/Cuenta/Login");
         }
         if(controllerName =="Cuenta" && actionName == "Login" && session!=null && session["SESSION_ID"] != null) {
            filterContext.Result = new RedirectResult("~/Home/ElijeModulo");
         }
      }
   }

   public class SessionStateServerSharedHelper{
      /// <summary>
      /// Returns quietly if either private field or the runtime instance is missing, and replaces
      /// the id unless it currently equals the literal applicationName.
      /// </summary>
      public static void ChangeAppDomainAppId(string name){
         System.Reflection.FieldInfo theRuntime = typeof(HttpRuntime).GetField("_theRuntime", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
         if (theRuntime == null) return;
         HttpRuntime realRuntime = (HttpRuntime)theRuntime.GetValue(null);
         if (realRuntime == null) return;

         System.Reflection.FieldInfo _appDomainAppIdFieldInfo = typeof(HttpRuntime)
            .GetField("_appDomainAppId", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
         if (_appDomainAppIdFieldInfo == null) return;
         string _appDomainAppID = (String)_appDomainAppIdFieldInfo.GetValue(realRuntime);
         if (_appDomainAppID != "applicationName")
            _appDomainAppIdFieldInfo.SetValue(realRuntime, name);
      }
   }

}
