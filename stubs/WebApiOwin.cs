// Stand-in for the Microsoft.AspNet.WebApi.Owin package, which is not served here: Web API's
// link to the OWIN context, its host authentication switched off, and filters that authenticate
// an action by one OWIN authentication type.
using System.Net.Http;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http.Filters;
using Microsoft.Owin;
using Microsoft.Owin.Host.SystemWeb;
using Microsoft.Owin.Security;

namespace System.Net.Http
{
    /// <summary>
    /// Gets the OWIN context from the System.Web HttpContext items and resets each Web API request
    /// to an anonymous principal. It also lets filters set the principal from one named OWIN
    /// authentication type, or send a challenge with that type.
    /// </summary>
    public static class OwinHttpRequestMessageExtensions
    {
        public static IOwinContext GetOwinContext(this HttpRequestMessage request)
        {
            object http;
            request.Properties.TryGetValue("MS_HttpContext", out http);
            return http == null ? null : (IOwinContext)((HttpContextBase)http).Items[OwinHttpModule.ContextKey];
        }
    }
}

namespace System.Web.Http
{
    public static class OwinHttpConfigurationExtensions
    {
        /// <summary>
        /// Each request starts anonymous in Web API, whatever the host authenticated; only the
        /// authentication filters set the user.
        /// </summary>
        public static void SuppressDefaultHostAuthentication(this HttpConfiguration configuration)
        {
            configuration.MessageHandlers.Insert(0, new PassiveAuthenticationMessageHandler());
        }
    }

    public class PassiveAuthenticationMessageHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.GetRequestContext().Principal = new ClaimsPrincipal(new ClaimsIdentity());
            return base.SendAsync(request, cancellationToken);
        }
    }

    public class HostAuthenticationFilter : IAuthenticationFilter
    {
        public HostAuthenticationFilter(string authenticationType)
        {
            AuthenticationType = authenticationType;
        }

        public string AuthenticationType { get; private set; }

        public bool AllowMultiple
        {
            get { return true; }
        }

        public async Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
        {
            AuthenticateResult result = await context.Request.GetOwinContext().Authentication.AuthenticateAsync(AuthenticationType);
            if (result != null && result.Identity != null)
            {
                context.Principal = new ClaimsPrincipal(result.Identity);
            }
        }

        public Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
        {
            context.Request.GetOwinContext().Authentication.Challenge(AuthenticationType);
            return Task.FromResult<object>(null);
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class HostAuthenticationAttribute : Attribute, IAuthenticationFilter
    {
        private readonly HostAuthenticationFilter filter;

        public HostAuthenticationAttribute(string authenticationType)
        {
            filter = new HostAuthenticationFilter(authenticationType);
        }

        public bool AllowMultiple
        {
            get { return true; }
        }

        public Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
        {
            return filter.AuthenticateAsync(context, cancellationToken);
        }

        public Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
        {
            return filter.ChallengeAsync(context, cancellationToken);
        }
    }
}
