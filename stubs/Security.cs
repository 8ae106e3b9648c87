// Stand-in for the Microsoft.Owin.Security and Microsoft.Owin.Security.Cookies packages, which are
// not served here: authentication tickets and their signed text form, the per-request
// authentication manager (authenticate, sign in, sign out, challenge) and cookie authentication.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;

namespace Microsoft.Owin.Security
{
    public enum AuthenticationMode
    {
        Active,
        Passive
    }

    public class AuthenticationProperties
    {
        public AuthenticationProperties()
            : this(new Dictionary<string, string>())
        {
        }

        public AuthenticationProperties(IDictionary<string, string> dictionary)
        {
            Dictionary = dictionary;
        }

        public IDictionary<string, string> Dictionary { get; private set; }

        public DateTimeOffset? IssuedUtc
        {
            get { return GetDate(".issued"); }
            // Setting null throws here because value.Value is read, whereas
            // Microsoft.Owin.Security removes the entry when null is set; ExpiresUtc below behaves
            // the same way.
            set { Dictionary[".issued"] = value.Value.ToString("r", CultureInfo.InvariantCulture); }
        }

        public DateTimeOffset? ExpiresUtc
        {
            get { return GetDate(".expires"); }
            set { Dictionary[".expires"] = value.Value.ToString("r", CultureInfo.InvariantCulture); }
        }

        private DateTimeOffset? GetDate(string key)
        {
            string text;
            if (!Dictionary.TryGetValue(key, out text))
            {
                return null;
            }
            return DateTimeOffset.ParseExact(text, "r", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
        }
    }

    public class AuthenticationTicket
    {
        public AuthenticationTicket(ClaimsIdentity identity, AuthenticationProperties properties)
        {
            Identity = identity;
            Properties = properties ?? new AuthenticationProperties();
        }

        public ClaimsIdentity Identity { get; private set; }
        public AuthenticationProperties Properties { get; private set; }
    }

    public class AuthenticateResult
    {
        public AuthenticateResult(ClaimsIdentity identity, AuthenticationProperties properties)
        {
            Identity = identity;
            Properties = properties;
        }

        public ClaimsIdentity Identity { get; private set; }
        public AuthenticationProperties Properties { get; private set; }
    }

    public class AuthenticationDescription
    {
        public string AuthenticationType { get; set; }
        public string Caption { get; set; }
    }

    public interface ISecureDataFormat<TData>
    {
        string Protect(TData data);
        TData Unprotect(string protectedText);
    }

    /// <summary>
    /// A ticket as base64url text: identity, claims with their issuers and properties, signed
    /// with HMAC-SHA256 under a key made when the site starts; a changed or foreign text
    /// unprotects to null.
    /// </summary>
    public class TicketDataFormat : ISecureDataFormat<AuthenticationTicket>
    {
        /// <summary>
        /// Microsoft.Owin.Security's TicketDataFormat is built from an IDataProtector, whereas this
        /// stub signs with a random key made once per AppDomain, so a ticket issued before a
        /// restart unprotects to null after it.
        /// </summary>
        private static readonly byte[] Key = NewKey();

        private static byte[] NewKey()
        {
            byte[] key = new byte[32];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(key);
            }
            return key;
        }

        public string Protect(AuthenticationTicket ticket)
        {
            MemoryStream stream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(ticket.Identity.AuthenticationType ?? "");
                writer.Write(ticket.Identity.Claims.Count());
                foreach (Claim claim in ticket.Identity.Claims)
                {
                    writer.Write(claim.Type);
                    writer.Write(claim.Value);
                    writer.Write(claim.Issuer);
                }
                writer.Write(ticket.Properties.Dictionary.Count);
                foreach (KeyValuePair<string, string> pair in ticket.Properties.Dictionary)
                {
                    writer.Write(pair.Key);
                    writer.Write(pair.Value ?? "");
                }
            }
            byte[] data = stream.ToArray();
            using (HMACSHA256 hmac = new HMACSHA256(Key))
            {
                return HttpServerUtility.UrlTokenEncode(data.Concat(hmac.ComputeHash(data)).ToArray());
            }
        }

        public AuthenticationTicket Unprotect(string protectedText)
        {
            try
            {
                byte[] all = HttpServerUtility.UrlTokenDecode(protectedText);
                byte[] data = all.Take(all.Length - 32).ToArray();
                using (HMACSHA256 hmac = new HMACSHA256(Key))
                {
                    if (!hmac.ComputeHash(data).SequenceEqual(all.Skip(data.Length)))
                    {
                        return null;
                    }
                }
                using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
                {
                    ClaimsIdentity identity = new ClaimsIdentity(reader.ReadString());
                    for (int i = reader.ReadInt32(); i > 0; i--)
                    {
                        identity.AddClaim(new Claim(reader.ReadString(), reader.ReadString(), ClaimValueTypes.String, reader.ReadString()));
                    }
                    Dictionary<string, string> properties = new Dictionary<string, string>();
                    for (int i = reader.ReadInt32(); i > 0; i--)
                    {
                        properties.Add(reader.ReadString(), reader.ReadString());
                    }
                    return new AuthenticationTicket(identity, new AuthenticationProperties(properties));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Middleware that reads one authentication type from the request; an active one also makes
    /// it the request's user. A ticket past its ExpiresUtc does not authenticate.
    /// </summary>
    public abstract class AuthenticationMiddleware : OwinMiddleware
    {
        public string AuthenticationType { get; protected set; }
        public AuthenticationMode AuthenticationMode { get; protected set; }

        protected abstract AuthenticationTicket ReadTicket(IOwinContext context);

        public AuthenticationTicket Authenticate(IOwinContext context)
        {
            AuthenticationTicket ticket = ReadTicket(context);
            if (ticket == null || (ticket.Properties.ExpiresUtc.HasValue && ticket.Properties.ExpiresUtc < DateTimeOffset.UtcNow))
            {
                return null;
            }
            return ticket;
        }

        public override Task<bool> InvokeAsync(IOwinContext context)
        {
            AuthenticationTicket ticket = AuthenticationMode == AuthenticationMode.Active ? Authenticate(context) : null;
            if (ticket != null)
            {
                context.Authentication.User = new ClaimsPrincipal(ticket.Identity);
            }
            return Task.FromResult(false);
        }
    }

    public interface IAuthenticationManager
    {
        ClaimsPrincipal User { get; set; }
        Task<AuthenticateResult> AuthenticateAsync(string authenticationType);
        IEnumerable<AuthenticationDescription> GetExternalAuthenticationTypes();
        void SignIn(AuthenticationProperties properties, params ClaimsIdentity[] identities);
        void SignIn(params ClaimsIdentity[] identities);
        void SignOut(params string[] authenticationTypes);
        void Challenge(params string[] authenticationTypes);
    }

    /// <summary>
    /// Keeps what this request signed in, signed out and challenged, for the middleware to act on
    /// as the reply leaves.
    /// </summary>
    public class AuthenticationManager : IAuthenticationManager
    {
        private readonly IOwinContext context;
        private readonly HttpContextBase http;
        private readonly List<AuthenticationMiddleware> handlers;

        public AuthenticationManager(IOwinContext context, HttpContextBase http, IEnumerable<AuthenticationMiddleware> handlers)
        {
            this.context = context;
            this.http = http;
            this.handlers = handlers.ToList();
            SignedIn = new List<AuthenticationTicket>();
            SignedOut = new List<string>();
            Challenged = new List<string>();
        }

        public List<AuthenticationTicket> SignedIn { get; private set; }
        public List<string> SignedOut { get; private set; }
        public List<string> Challenged { get; private set; }

        public ClaimsPrincipal User
        {
            get { return http.User as ClaimsPrincipal; }
            set { http.User = value; }
        }

        public Task<AuthenticateResult> AuthenticateAsync(string authenticationType)
        {
            AuthenticationTicket ticket = handlers.Where(h => h.AuthenticationType == authenticationType)
                .Select(h => h.Authenticate(context)).FirstOrDefault(t => t != null);
            return Task.FromResult(ticket == null ? null : new AuthenticateResult(ticket.Identity, ticket.Properties));
        }

        public IEnumerable<AuthenticationDescription> GetExternalAuthenticationTypes()
        {
            // Only middleware of an external login provider carries a caption; none is registered.
            return Enumerable.Empty<AuthenticationDescription>();
        }

        public void SignIn(AuthenticationProperties properties, params ClaimsIdentity[] identities)
        {
            // Sign-ins accumulate here and the cookie middleware writes only the first one of its
            // type, whereas in Microsoft.Owin.Security each SignIn call replaces the previous
            // response grant, so the last one wins.
            SignedIn.AddRange(identities.Select(i => new AuthenticationTicket(i, properties)));
        }

        public void SignIn(params ClaimsIdentity[] identities)
        {
            SignIn(new AuthenticationProperties(), identities);
        }

        public void SignOut(params string[] authenticationTypes)
        {
            SignedOut.AddRange(authenticationTypes);
        }

        public void Challenge(params string[] authenticationTypes)
        {
            Challenged.AddRange(authenticationTypes);
        }
    }
}

namespace Microsoft.Owin.Security.DataProtection
{
    public interface IDataProtector
    {
    }

    public interface IDataProtectionProvider
    {
        IDataProtector Create(params string[] purposes);
    }
}

namespace Microsoft.Owin.Security.Cookies
{
    public static class CookieAuthenticationDefaults
    {
        public const string AuthenticationType = "Cookies";
    }

    public class CookieAuthenticationOptions
    {
        public CookieAuthenticationOptions()
        {
            AuthenticationType = CookieAuthenticationDefaults.AuthenticationType;
            AuthenticationMode = AuthenticationMode.Active;
            ExpireTimeSpan = TimeSpan.FromDays(14);
        }

        public string AuthenticationType { get; set; }
        public AuthenticationMode AuthenticationMode { get; set; }
        public string CookieName { get; set; }
        public TimeSpan ExpireTimeSpan { get; set; }
    }

    /// <summary>
    /// Reads its ticket from the cookie ".AspNet." + type; writes the cookie for a sign-in of its
    /// type and expires it for a sign-out.
    /// </summary>
    public class CookieAuthenticationMiddleware : AuthenticationMiddleware
    {
        private readonly CookieAuthenticationOptions options;
        private readonly TicketDataFormat format = new TicketDataFormat();

        public CookieAuthenticationMiddleware(CookieAuthenticationOptions options)
        {
            this.options = options;
            AuthenticationType = options.AuthenticationType;
            AuthenticationMode = options.AuthenticationMode;
            options.CookieName = options.CookieName ?? ".AspNet." + options.AuthenticationType;
        }

        protected override AuthenticationTicket ReadTicket(IOwinContext context)
        {
            string cookie = context.Request.Cookie(options.CookieName);
            return string.IsNullOrEmpty(cookie) ? null : format.Unprotect(cookie);
        }

        /// <summary>
        /// Unlike Microsoft.Owin.Security.Cookies, this never marks the cookie Secure on an HTTPS
        /// request, always issues a session cookie with no expiry date, and never renews a valid
        /// ticket, where the real middleware uses sliding expiration by default.
        /// </summary>
        public override void ApplyResponse(IOwinContext context)
        {
            AuthenticationManager manager = (AuthenticationManager)context.Authentication;
            AuthenticationTicket ticket = manager.SignedIn.FirstOrDefault(t => t.Identity.AuthenticationType == AuthenticationType);
            if (ticket != null)
            {
                ticket.Properties.IssuedUtc = DateTimeOffset.UtcNow;
                ticket.Properties.ExpiresUtc = DateTimeOffset.UtcNow.Add(options.ExpireTimeSpan);
                context.Response.SetCookie(options.CookieName, format.Protect(ticket), null);
            }
            else if (manager.SignedOut.Contains(AuthenticationType))
            {
                context.Response.SetCookie(options.CookieName, "", DateTime.UtcNow.AddYears(-1));
            }
        }
    }
}

namespace Owin
{
    public static class CookieAuthenticationExtensions
    {
        public static IAppBuilder UseCookieAuthentication(this IAppBuilder app, CookieAuthenticationOptions options)
        {
            return app.Use(new CookieAuthenticationMiddleware(options));
        }
    }
}
