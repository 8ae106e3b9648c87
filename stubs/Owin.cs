// Stand-in for the Owin, Microsoft.Owin and Microsoft.Owin.Host.SystemWeb packages, which are not
// served here: the app builder that Startup configures, the per-request OWIN context over
// System.Web, and the HTTP module that runs Startup.Configuration once and the middleware for
// every request.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Owin;
using Microsoft.Owin.Security;

namespace Owin
{
    public interface IAppBuilder
    {
        /// <summary>
        /// Katana's IAppBuilder.Use accepts any middleware object with constructor arguments and
        /// chains each one to the next. This stub accepts only a built OwinMiddleware and appends
        /// it to a list, which the module walks in order.
        /// </summary>
        IAppBuilder Use(OwinMiddleware middleware);
    }
}

namespace Microsoft.Owin
{
    /// <summary>
    /// One step of the pipeline: InvokeAsync runs as the request comes in and answers true when it
    /// has written the whole reply; ApplyResponse runs, last step first, before the reply leaves.
    /// </summary>
    public abstract class OwinMiddleware
    {
        public virtual Task<bool> InvokeAsync(IOwinContext context)
        {
            return Task.FromResult(false);
        }

        public virtual void ApplyResponse(IOwinContext context)
        {
        }
    }

    public struct PathString
    {
        /// <summary>
        /// The value is not checked here, whereas Microsoft.Owin's PathString throws when a
        /// non-empty value does not start with a slash.
        /// </summary>
        public PathString(string value)
            : this()
        {
            Value = value;
        }

        public string Value { get; private set; }

        public bool HasValue
        {
            get { return !string.IsNullOrEmpty(Value); }
        }
    }

    public interface IOwinContext
    {
        OwinRequest Request { get; }
        OwinResponse Response { get; }
        IAuthenticationManager Authentication { get; }
        IDictionary<string, object> Environment { get; }
    }

    public class OwinContext : IOwinContext
    {
        public OwinContext(HttpContextBase httpContext, IEnumerable<OwinMiddleware> middleware)
        {
            // Environment starts empty and is separate from Request and Response, which read
            // System.Web directly; in Microsoft.Owin the request and response are views over that
            // one environment dictionary.
            Environment = new Dictionary<string, object>();
            Request = new OwinRequest(this, httpContext.Request);
            Response = new OwinResponse(httpContext.Response);
            Authentication = new AuthenticationManager(this, httpContext, middleware.OfType<AuthenticationMiddleware>());
        }

        public OwinRequest Request { get; private set; }
        public OwinResponse Response { get; private set; }
        public IAuthenticationManager Authentication { get; private set; }
        public IDictionary<string, object> Environment { get; private set; }
    }

    public class OwinRequest
    {
        private readonly HttpRequestBase request;

        public OwinRequest(IOwinContext context, HttpRequestBase request)
        {
            Context = context;
            this.request = request;
        }

        public IOwinContext Context { get; private set; }

        public Uri Uri
        {
            get { return request.Url; }
        }

        public string Method
        {
            get { return request.HttpMethod; }
        }

        public bool IsSecure
        {
            get { return request.IsSecureConnection; }
        }

        public bool IsPath(PathString path)
        {
            return path.HasValue && string.Equals(request.Path, path.Value, StringComparison.OrdinalIgnoreCase);
        }

        public string Header(string name)
        {
            return request.Headers[name];
        }

        public string Cookie(string name)
        {
            HttpCookie cookie = request.Cookies[name];
            return cookie == null ? null : cookie.Value;
        }

        public string Query(string name)
        {
            return request.QueryString[name];
        }

        public string Form(string name)
        {
            return request.Form[name];
        }
    }

    public class OwinResponse
    {
        private readonly HttpResponseBase response;

        public OwinResponse(HttpResponseBase response)
        {
            this.response = response;
        }

        public void Write(int statusCode, string contentType, string body)
        {
            response.Clear();
            response.StatusCode = statusCode;
            response.ContentType = contentType;
            response.AppendHeader("Cache-Control", "no-cache");
            response.Write(body);
        }

        public void Redirect(string location)
        {
            response.Clear();
            response.StatusCode = 302;
            response.RedirectLocation = location;
        }

        public void AppendHeader(string name, string value)
        {
            response.AppendHeader(name, value);
        }

        public void SetCookie(string name, string value, DateTime? expires)
        {
            HttpCookie cookie = new HttpCookie(name, value) { HttpOnly = true, Path = "/" };
            if (expires.HasValue)
            {
                cookie.Expires = expires.Value;
            }
            response.Cookies.Add(cookie);
        }
    }
}

namespace Microsoft.Owin.Host.SystemWeb
{
    public class AppBuilder : global::Owin.IAppBuilder
    {
        public readonly List<OwinMiddleware> Middleware = new List<OwinMiddleware>();

        public global::Owin.IAppBuilder Use(OwinMiddleware middleware)
        {
            Middleware.Add(middleware);
            return this;
        }
    }

    /// <summary>
    /// Runs the class Startup of the site's assembly once, then its middleware on every request:
    /// incoming at AuthenticateRequest, outgoing at EndRequest. The request's OWIN context is kept
    /// in HttpContext.Items, where HttpRequestMessage.GetOwinContext finds it.
    /// </summary>
    public class OwinHttpModule : IHttpModule
    {
        public const string ContextKey = "owin.Context";
        private static readonly object Gate = new object();
        private static AppBuilder builder;

        public void Init(HttpApplication application)
        {
            lock (Gate)
            {
                if (builder == null)
                {
                    AppBuilder app = new AppBuilder();
                    Type startup = AppDomain.CurrentDomain.GetAssemblies()
                        .Select(a => a.GetType(a.GetName().Name + ".Startup", false))
                        .First(t => t != null && t.GetMethod("Configuration") != null);
                    startup.GetMethod("Configuration").Invoke(Activator.CreateInstance(startup), new object[] { app });
                    builder = app;
                }
            }
            // Without stage markers, Microsoft.Owin.Host.SystemWeb runs middleware at
            // PreHandlerExecute by default, whereas this stub runs it at AuthenticateRequest.
            application.AuthenticateRequest += (sender, e) =>
            {
                HttpContext http = application.Context;
                OwinContext context = new OwinContext(new HttpContextWrapper(http), builder.Middleware);
                http.Items[ContextKey] = context;
                foreach (OwinMiddleware middleware in builder.Middleware)
                {
                    // Off the request thread, so awaits inside do not wait on ASP.NET's context.
                    if (Task.Run(() => middleware.InvokeAsync(context)).GetAwaiter().GetResult())
                    {
                        application.CompleteRequest();
                        break;
                    }
                }
            };
            application.EndRequest += (sender, e) =>
            {
                IOwinContext context = application.Context.Items[ContextKey] as IOwinContext;
                if (context != null)
                {
                    for (int i = builder.Middleware.Count - 1; i >= 0; i--)
                    {
                        builder.Middleware[i].ApplyResponse(context);
                    }
                }
            };
        }

        public void Dispose()
        {
        }
    }
}
