/*
 * Manages the signed-in user's logins over the Web API. It lists the password and linked external
 * logins, links and unlinks them, and runs the external sign-in that serves as the OAuth authorize
 * endpoint. The user manager and authentication manager are fetched from the request's OWIN
 * context on each access, so every call uses that request's instances. The external flow starts
 * with GetExternalLogins, which builds provider links that share one state value. GetExternalLogin
 * then challenges and signs in; for an unknown login it signs in an ExternalBearer identity, and
 * AddExternalLogin later unprotects that token with the same AccessTokenFormat to link it to the
 * current account. ExternalLoginData converts between an identity's name-identifier claim and a
 * provider/key pair in both directions.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.OAuth;
using BrateVex.Models;
using BrateVex.Providers;
using BrateVex.Results;

namespace BrateVex.Controllers
{
    /// <summary>
    /// The signed-in API account's logins: its password ("Local") and linked external logins.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/Account")]
    public class AccountController : ApiController
    {
        /// <summary>
        /// Provider name used for the password login: GetManageInfo lists the password under it,
        /// and RemoveLogin treats it as "remove the password" rather than as a login row.
        /// </summary>
        private const string LocalLoginProvider = "Local";

        public ApplicationUserManager UserManager
        {
            // Whatever the request's OWIN environment holds for ApplicationUserManager, looked up
            // again on every access; no caching in the controller.
            get { return Request.GetOwinContext().GetUserManager<ApplicationUserManager>(); }
        }

        public ISecureDataFormat<AuthenticationTicket> AccessTokenFormat
        {
            // The format the OAuth server protects access tokens with, so tokens it issued,
            // including ExternalBearer ones, can be unprotected here.
            get { return Startup.OAuthOptions.AccessTokenFormat; }
        }

        private IAuthenticationManager Authentication
        {
            get { return Request.GetOwinContext().Authentication; }
        }

        // GET api/Account/ManageInfo?returnUrl=%2F&generateState=true
        [Route("ManageInfo")]
        public async Task<ManageInfoViewModel> GetManageInfo(string returnUrl, bool generateState = false)
        {
            // The user id is the name-identifier claim of the bearer identity that passed
            // [Authorize].
            ApplicationUser user = await UserManager.FindByIdAsync(User.Identity.GetUserId());
            if (user == null)
            {
                // A valid token whose user row no longer exists yields a null body rather than an
                // error.
                return null;
            }

            List<UserLoginInfoViewModel> logins = new List<UserLoginInfoViewModel>();
            foreach (UserLoginInfo linkedAccount in await UserManager.GetLoginsAsync(user.Id))
            {
                logins.Add(new UserLoginInfoViewModel { LoginProvider = linkedAccount.LoginProvider, ProviderKey = linkedAccount.ProviderKey });
            }
            // A password login is listed only while a hash exists, keyed by the user name; after
            // RemoveLogin with "Local" it no longer appears.
            if (user.PasswordHash != null)
            {
                logins.Add(new UserLoginInfoViewModel { LoginProvider = LocalLoginProvider, ProviderKey = user.UserName });
            }

            // ExternalLoginProviders reuses GetExternalLogins, so these links match the anonymous
            // ExternalLogins endpoint.
            return new ManageInfoViewModel
            {
                LocalLoginProvider = LocalLoginProvider,
                Email = user.UserName,
                Logins = logins,
                ExternalLoginProviders = GetExternalLogins(returnUrl, generateState)
            };
        }

        // POST api/Account/AddExternalLogin
        [Route("AddExternalLogin")]
        public async Task<IHttpActionResult> AddExternalLogin(AddExternalLoginBindingModel model)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // Clears any external sign-in cookie left over from the GetExternalLogin flow, before
            // the token is checked and whatever the outcome.
            Authentication.SignOut(DefaultAuthenticationTypes.ExternalCookie);
            AuthenticationTicket ticket = AccessTokenFormat.Unprotect(model.ExternalAccessToken);
            // Accepted only when the ticket's identity is ExternalBearer, which excludes ordinary
            // bearer tokens, and when it is not past ExpiresUtc; a ticket with no ExpiresUtc
            // passes.
            if (ticket == null || ticket.Identity == null || ticket.Identity.AuthenticationType != DefaultAuthenticationTypes.ExternalBearer
                || (ticket.Properties.ExpiresUtc.HasValue && ticket.Properties.ExpiresUtc.Value < DateTimeOffset.UtcNow))
            {
                return BadRequest("External login failure.");
            }

            // Null when the identity's name-identifier claim has no issuer or value, or was issued
            // locally, so such a ticket is refused here.
            ExternalLoginData externalData = ExternalLoginData.FromIdentity(ticket.Identity);
            if (externalData == null)
            {
                return BadRequest("The external login is already associated with an account.");
            }

            // Fails when the login is already linked to any user; the errors become a 400 through
            // GetErrorResult.
            return GetErrorResult(await UserManager.AddLoginAsync(User.Identity.GetUserId(),
                new UserLoginInfo(externalData.LoginProvider, externalData.ProviderKey)));
        }

        // POST api/Account/RemoveLogin
        [Route("RemoveLogin")]
        public async Task<IHttpActionResult> RemoveLogin(RemoveLoginBindingModel model)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            IdentityResult result;
            // For "Local", the password hash is removed and model.ProviderKey is not used.
            if (model.LoginProvider == LocalLoginProvider)
            {
                result = await UserManager.RemovePasswordAsync(User.Identity.GetUserId());
            }
            else
            {
                result = await UserManager.RemoveLoginAsync(User.Identity.GetUserId(), new UserLoginInfo(model.LoginProvider, model.ProviderKey));
            }
            return GetErrorResult(result);
        }

        // GET api/Account/ExternalLogin, also the OAuth authorize endpoint
        [OverrideAuthentication]
        [HostAuthentication(DefaultAuthenticationTypes.ExternalCookie)]
        [AllowAnonymous]
        [Route("ExternalLogin", Name = "ExternalLogin")]
        public async Task<IHttpActionResult> GetExternalLogin(string provider, string error = null)
        {
            // A provider error goes back to the app root in the fragment; for example
            // "access_denied" gives "/#error=access_denied".
            if (error != null)
            {
                return Redirect(Url.Content("~/") + "#error=" + Uri.EscapeDataString(error));
            }

            // No external cookie identity yet, so answer with a ChallengeResult for the requested
            // provider.
            if (!User.Identity.IsAuthenticated)
            {
                return new ChallengeResult(provider, this);
            }

            // User here is the external-cookie identity, because OverrideAuthentication and
            // HostAuthentication replace the usual bearer authentication on this action.
            ExternalLoginData externalLogin = ExternalLoginData.FromIdentity(User.Identity as ClaimsIdentity);
            if (externalLogin == null)
            {
                return InternalServerError();
            }

            // A cookie from a different provider than the one asked for is dropped, and the
            // requested provider is challenged instead.
            if (externalLogin.LoginProvider != provider)
            {
                Authentication.SignOut(DefaultAuthenticationTypes.ExternalCookie);
                return new ChallengeResult(provider, this);
            }

            // A login already linked to a user signs in both a bearer identity and a cookie
            // identity, with properties carrying the user name.
            ApplicationUser user = await UserManager.FindAsync(new UserLoginInfo(externalLogin.LoginProvider, externalLogin.ProviderKey));
            if (user != null)
            {
                Authentication.SignOut(DefaultAuthenticationTypes.ExternalCookie);
                ClaimsIdentity oAuthIdentity = await user.GenerateUserIdentityAsync(UserManager, OAuthDefaults.AuthenticationType);
                ClaimsIdentity cookieIdentity = await user.GenerateUserIdentityAsync(UserManager, CookieAuthenticationDefaults.AuthenticationType);
                Authentication.SignIn(ApplicationOAuthProvider.CreateProperties(user.UserName), oAuthIdentity, cookieIdentity);
            }
            else
            {
                // An unlinked login signs in only an ExternalBearer identity rebuilt from the
                // external claims. The token made from it is what AddExternalLogin accepts.
                Authentication.SignIn(new ClaimsIdentity(externalLogin.GetClaims(), DefaultAuthenticationTypes.ExternalBearer));
            }

            // No body is written here; the outcome is carried by the sign-in or sign-out calls
            // above.
            return Ok();
        }

        // GET api/Account/ExternalLogins?returnUrl=%2F&generateState=true
        [AllowAnonymous]
        [Route("ExternalLogins")]
        public IEnumerable<ExternalLoginViewModel> GetExternalLogins(string returnUrl, bool generateState = false)
        {
            List<ExternalLoginViewModel> logins = new List<ExternalLoginViewModel>();
            // One state value is shared by every provider link in this response; it is null unless
            // generateState is true.
            string state = generateState ? RandomState() : null;
            foreach (AuthenticationDescription description in Authentication.GetExternalAuthenticationTypes())
            {
                logins.Add(new ExternalLoginViewModel
                {
                    Name = description.Caption,
                    Url = Url.Route("ExternalLogin", new
                    {
                        provider = description.AuthenticationType,
                        response_type = "token",
                        client_id = Startup.PublicClientId,
                        redirect_uri = new Uri(Request.RequestUri, returnUrl).AbsoluteUri,
                        state = state
                    }),
                    State = state
                });
            }
            return logins;
        }

        /// <summary>
        /// Success gives 200. Otherwise each error is added to ModelState under the empty key and
        /// the result is a 400 carrying them.
        /// </summary>
        private IHttpActionResult GetErrorResult(IdentityResult result)
        {
            if (result.Succeeded)
            {
                return Ok();
            }
            foreach (string error in result.Errors)
            {
                ModelState.AddModelError("", error);
            }
            return BadRequest(ModelState);
        }

        private static string RandomState()
        {
            // Encodes 32 random bytes. UrlTokenEncode gives URL-safe base64 with the padding
            // replaced by a count digit: 44 base64 chars with one "=" become 43 chars plus "1".
            byte[] data = new byte[32];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(data);
            }
            return HttpServerUtility.UrlTokenEncode(data);
        }

        /// <summary>
        /// An external login as its identity carries it: the name-identifier claim's issuer is the
        /// provider and its value the provider's key; local claims are not external.
        /// </summary>
        private class ExternalLoginData
        {
            public string LoginProvider { get; set; }
            public string ProviderKey { get; set; }
            public string UserName { get; set; }

            /// <summary>
            /// Puts the provider into each claim's issuer, so FromIdentity on an identity built
            /// from these claims returns the same provider and key.
            /// </summary>
            public IList<Claim> GetClaims()
            {
                IList<Claim> claims = new List<Claim>();
                claims.Add(new Claim(ClaimTypes.NameIdentifier, ProviderKey, null, LoginProvider));
                if (UserName != null)
                {
                    claims.Add(new Claim(ClaimTypes.Name, UserName, null, LoginProvider));
                }
                return claims;
            }

            public static ExternalLoginData FromIdentity(ClaimsIdentity identity)
            {
                Claim providerKeyClaim = identity == null ? null : identity.FindFirst(ClaimTypes.NameIdentifier);
                // Claims created without an issuer get ClaimsIdentity.DefaultIssuer, as local
                // account identities do, so those count as not external.
                if (providerKeyClaim == null || string.IsNullOrEmpty(providerKeyClaim.Issuer) || string.IsNullOrEmpty(providerKeyClaim.Value)
                    || providerKeyClaim.Issuer == ClaimsIdentity.DefaultIssuer)
                {
                    return null;
                }
                // The name claim is optional; UserName stays null without it.
                Claim name = identity.FindFirst(ClaimTypes.Name);
                return new ExternalLoginData
                {
                    LoginProvider = providerKeyClaim.Issuer,
                    ProviderKey = providerKeyClaim.Value,
                    UserName = name == null ? null : name.Value
                };
            }
        }
    }
}
