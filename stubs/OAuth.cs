// Stand-in for the Microsoft.Owin.Security.OAuth package, which is not served here: the OAuth 2.0
// authorization server (token endpoint with client validation and the password grant, authorize
// endpoint with redirect-URI validation and the implicit grant) and bearer token authentication.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.OAuth;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Owin.Security.OAuth
{
    public static class OAuthDefaults
    {
        public const string AuthenticationType = "Bearer";
    }

    public class OAuthAuthorizationServerOptions
    {
        public OAuthAuthorizationServerOptions()
        {
            AuthenticationType = OAuthDefaults.AuthenticationType;
            AccessTokenExpireTimeSpan = TimeSpan.FromMinutes(20);
            AccessTokenFormat = new TicketDataFormat();
        }

        public string AuthenticationType { get; set; }
        public PathString TokenEndpointPath { get; set; }
        public PathString AuthorizeEndpointPath { get; set; }
        public OAuthAuthorizationServerProvider Provider { get; set; }
        public TimeSpan AccessTokenExpireTimeSpan { get; set; }
        public bool AllowInsecureHttp { get; set; }
        public ISecureDataFormat<AuthenticationTicket> AccessTokenFormat { get; set; }
    }

    public abstract class BaseValidatingContext
    {
        protected BaseValidatingContext(IOwinContext context)
        {
            OwinContext = context;
        }

        public IOwinContext OwinContext { get; private set; }

        public OwinRequest Request
        {
            get { return OwinContext.Request; }
        }

        public bool IsValidated { get; private set; }
        public string Error { get; private set; }
        public string ErrorDescription { get; private set; }

        public bool Validated()
        {
            IsValidated = true;
            Error = null;
            return true;
        }

        public void SetError(string error, string errorDescription)
        {
            IsValidated = false;
            Error = error;
            ErrorDescription = errorDescription;
        }
    }

    public class OAuthValidateClientAuthenticationContext : BaseValidatingContext
    {
        public OAuthValidateClientAuthenticationContext(IOwinContext context, string clientId)
            : base(context)
        {
            ClientId = clientId;
        }

        public string ClientId { get; private set; }
    }

    public class OAuthValidateClientRedirectUriContext : BaseValidatingContext
    {
        public OAuthValidateClientRedirectUriContext(IOwinContext context, string clientId, string redirectUri)
            : base(context)
        {
            ClientId = clientId;
            RedirectUri = redirectUri;
        }

        public string ClientId { get; private set; }
        public string RedirectUri { get; private set; }
    }

    public class OAuthGrantResourceOwnerCredentialsContext : BaseValidatingContext
    {
        public OAuthGrantResourceOwnerCredentialsContext(IOwinContext context, string userName, string password)
            : base(context)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; private set; }
        public string Password { get; private set; }
        public AuthenticationTicket Ticket { get; private set; }

        public bool Validated(AuthenticationTicket ticket)
        {
            Ticket = ticket;
            return Validated();
        }
    }

    public class OAuthTokenEndpointContext
    {
        public OAuthTokenEndpointContext(AuthenticationTicket ticket)
        {
            Identity = ticket.Identity;
            Properties = ticket.Properties;
            AdditionalResponseParameters = new Dictionary<string, object>();
        }

        public ClaimsIdentity Identity { get; private set; }
        public AuthenticationProperties Properties { get; private set; }
        public IDictionary<string, object> AdditionalResponseParameters { get; private set; }
    }

    /// <summary>
    /// The server's callbacks; left as they are, no client, redirect or password is accepted.
    /// </summary>
    public class OAuthAuthorizationServerProvider
    {
        public virtual Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context)
        {
            return Task.FromResult<object>(null);
        }

        public virtual Task ValidateClientRedirectUri(OAuthValidateClientRedirectUriContext context)
        {
            return Task.FromResult<object>(null);
        }

        public virtual Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
        {
            return Task.FromResult<object>(null);
        }

        public virtual Task TokenEndpoint(OAuthTokenEndpointContext context)
        {
            return Task.FromResult<object>(null);
        }
    }

    public class OAuthAuthorizationServerMiddleware : OwinMiddleware
    {
        private const string AuthorizeKey = "oauth.Authorize";
        private readonly OAuthAuthorizationServerOptions options;

        public OAuthAuthorizationServerMiddleware(OAuthAuthorizationServerOptions options)
        {
            this.options = options;
        }

        public override async Task<bool> InvokeAsync(IOwinContext context)
        {
            OwinRequest request = context.Request;
            if (!options.AllowInsecureHttp && !request.IsSecure)
            {
                return false;
            }
            if (request.IsPath(options.TokenEndpointPath) && request.Method == "POST")
            {
                await TokenEndpoint(context);
                return true;
            }
            if (request.IsPath(options.AuthorizeEndpointPath))
            {
                OAuthValidateClientRedirectUriContext redirect = new OAuthValidateClientRedirectUriContext(
                    context, request.Query("client_id"), request.Query("redirect_uri"));
                await options.Provider.ValidateClientRedirectUri(redirect);
                if (!redirect.IsValidated)
                {
                    return Error(context, "invalid_request", "The client or its redirect_uri is not allowed.");
                }
                if (request.Query("response_type") != "token")
                {
                    return Error(context, "unsupported_response_type", null);
                }
                context.Environment[AuthorizeKey] = redirect;
            }
            return false;
        }

        private async Task TokenEndpoint(IOwinContext context)
        {
            OwinRequest request = context.Request;
            // The client id is read only from the form; a Basic Authorization header is not looked
            // at, unlike the library.
            OAuthValidateClientAuthenticationContext client = new OAuthValidateClientAuthenticationContext(context, request.Form("client_id"));
            await options.Provider.ValidateClientAuthentication(client);
            if (!client.IsValidated)
            {
                Error(context, client.Error ?? "invalid_client", client.ErrorDescription);
                return;
            }
            // Only the password grant is served here. The library also handles authorization_code,
            // refresh_token, client_credentials and custom grants through provider callbacks.
            if (request.Form("grant_type") != "password")
            {
                Error(context, "unsupported_grant_type", null);
                return;
            }
            OAuthGrantResourceOwnerCredentialsContext grant = new OAuthGrantResourceOwnerCredentialsContext(
                context, request.Form("username"), request.Form("password"));
            await options.Provider.GrantResourceOwnerCredentials(grant);
            if (!grant.IsValidated)
            {
                Error(context, grant.Error ?? "invalid_grant", grant.ErrorDescription);
                return;
            }
            AuthenticationTicket ticket = Issue(grant.Ticket);
            OAuthTokenEndpointContext endpoint = new OAuthTokenEndpointContext(ticket);
            await options.Provider.TokenEndpoint(endpoint);
            JObject reply = new JObject
            {
                { "access_token", options.AccessTokenFormat.Protect(ticket) },
                { "token_type", "bearer" },
                { "expires_in", (long)options.AccessTokenExpireTimeSpan.TotalSeconds }
            };
            foreach (KeyValuePair<string, object> parameter in endpoint.AdditionalResponseParameters)
            {
                reply.Add(parameter.Key, JToken.FromObject(parameter.Value));
            }
            context.Response.Write(200, "application/json;charset=UTF-8", reply.ToString(Formatting.None));
        }

        private AuthenticationTicket Issue(AuthenticationTicket ticket)
        {
            ticket.Properties.IssuedUtc = DateTimeOffset.UtcNow;
            ticket.Properties.ExpiresUtc = DateTimeOffset.UtcNow.Add(options.AccessTokenExpireTimeSpan);
            return ticket;
        }

        private static bool Error(IOwinContext context, string error, string description)
        {
            JObject reply = new JObject { { "error", error } };
            if (description != null)
            {
                reply.Add("error_description", description);
            }
            context.Response.Write(400, "application/json;charset=UTF-8", reply.ToString(Formatting.None));
            return true;
        }

        /// <summary>
        /// Implicit grant: a bearer or external bearer sign-in during an authorize request becomes
        /// an access token in the redirect's fragment.
        /// </summary>
        public override void ApplyResponse(IOwinContext context)
        {
            object authorize;
            if (!context.Environment.TryGetValue(AuthorizeKey, out authorize))
            {
                return;
            }
            AuthenticationTicket signIn = ((AuthenticationManager)context.Authentication).SignedIn.FirstOrDefault(t =>
                t.Identity.AuthenticationType == options.AuthenticationType || t.Identity.AuthenticationType == "ExternalBearer");
            if (signIn != null)
            {
                AuthenticationTicket ticket = Issue(new AuthenticationTicket(signIn.Identity, signIn.Properties));
                string state = context.Request.Query("state");
                context.Response.Redirect(((OAuthValidateClientRedirectUriContext)authorize).RedirectUri
                    + "#access_token=" + Uri.EscapeDataString(options.AccessTokenFormat.Protect(ticket))
                    + "&token_type=bearer&expires_in=" + (long)options.AccessTokenExpireTimeSpan.TotalSeconds
                    + (state == null ? "" : "&state=" + Uri.EscapeDataString(state)));
            }
        }
    }

    /// <summary>
    /// Reads "Authorization: Bearer token"; takes only tickets whose identity is of its own type.
    /// </summary>
    public class OAuthBearerAuthenticationMiddleware : AuthenticationMiddleware
    {
        private readonly ISecureDataFormat<AuthenticationTicket> format;

        public OAuthBearerAuthenticationMiddleware(string authenticationType, AuthenticationMode mode, ISecureDataFormat<AuthenticationTicket> format)
        {
            AuthenticationType = authenticationType;
            AuthenticationMode = mode;
            this.format = format;
        }

        protected override AuthenticationTicket ReadTicket(IOwinContext context)
        {
            string header = context.Request.Header("Authorization");
            if (header == null || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            AuthenticationTicket ticket = format.Unprotect(header.Substring(7).Trim());
            // Expiry is not checked here, whereas the library rejects a ticket whose ExpiresUtc
            // has passed.
            return ticket != null && ticket.Identity.AuthenticationType == AuthenticationType ? ticket : null;
        }
    }
}

namespace Owin
{
    public static class OAuthAuthorizationServerExtensions
    {
        public static void UseOAuthBearerTokens(this IAppBuilder app, OAuthAuthorizationServerOptions options)
        {
            app.Use(new OAuthAuthorizationServerMiddleware(options));
            app.Use(new OAuthBearerAuthenticationMiddleware(options.AuthenticationType, AuthenticationMode.Active, options.AccessTokenFormat));
            app.Use(new OAuthBearerAuthenticationMiddleware("ExternalBearer", AuthenticationMode.Passive, options.AccessTokenFormat));
        }
    }
}
