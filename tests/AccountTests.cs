/*
 * Tests the account-management endpoints against the running site. Each account test makes a fresh
 * user with a password and one extra AspNetUserLogins row under provider "Contoso", then gets a
 * bearer token through the password grant. It then calls ManageInfo, AddExternalLogin or
 * RemoveLogin as that user. Logins flattens the ManageInfo login list to "provider:key" strings,
 * so whole lists can be compared in order before and after a removal.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace BrateVex.Tests
{
    public class AccountTests
    {
        /// <summary>
        /// Returns the user name and its access token. The external login key is "key-" plus the
        /// user name, so tests can rebuild it from Item1 alone.
        /// </summary>
        private static async Task<Tuple<string, string>> Account()
        {
            string name = Site.Unique("acct");
            string id = Site.AddAccount(name, "Secret@1");
            // The login row is inserted before the token is requested, so the account already has
            // both logins when the token is issued.
            Site.Query(Site.Identity, "INSERT INTO AspNetUserLogins VALUES ('Contoso', @p0, @p1)", "key-" + name, id);
            return Tuple.Create(name, (string)(await Site.Token(name, "Secret@1")).Json["access_token"]);
        }

        private static async Task<string[]> Logins(string token)
        {
            Reply reply = await Site.Get("api/Account/ManageInfo?returnUrl=%2F", token);
            return reply.Json["Logins"].Select(l => (string)l["LoginProvider"] + ":" + (string)l["ProviderKey"]).ToArray();
        }

        [Fact]
        public async Task ManageInfoListsExternalAndLocalLogins()
        {
            var account = await Account();

            Reply reply = await Site.Get("api/Account/ManageInfo?returnUrl=%2F&generateState=true", account.Item2);

            Assert.Equal("Local", (string)reply.Json["LocalLoginProvider"]);
            Assert.Equal(account.Item1, (string)reply.Json["Email"]);
            // The comparison is ordered: the external login is expected first, then the local one,
            // whose key is the user name.
            Assert.Equal(new[] { "Contoso:key-" + account.Item1, "Local:" + account.Item1 }, await Logins(account.Item2));
            // No external providers are registered in the pipeline, so this list is expected
            // empty, as the next test also checks.
            Assert.Empty(reply.Json["ExternalLoginProviders"]);
        }

        [Fact]
        public async Task ExternalLoginsAreThoseThePipelineRegisters()
        {
            // A null bearer sends no Authorization header, so the call is anonymous. Leaving the
            // default "" would send the shared test token instead.
            Reply reply = await Site.Get("api/Account/ExternalLogins?returnUrl=%2F&generateState=true", null);

            Assert.Equal(HttpStatusCode.OK, reply.Status);
            Assert.Empty(reply.Json);
        }

        [Fact]
        public async Task AuthorizeEndpointChecksRedirectThenChallenges()
        {
            // redirect_uri is the last parameter, so each call below appends its own escaped
            // value, and the error case adds one more parameter after it.
            string path = "api/Account/ExternalLogin?provider=Contoso&response_type=token&client_id=self&redirect_uri=";

            Reply foreign = await Site.Get(path + Uri.EscapeDataString("http://elsewhere.invalid/"), null);
            Reply own = await Site.Get(path + Uri.EscapeDataString(Site.Root), null);
            Reply error = await Site.Get(path + Uri.EscapeDataString(Site.Root) + "&error=access_denied", null);

            // A redirect outside the site's root is refused with 400 and the OAuth error code
            // invalid_request.
            Assert.Equal(HttpStatusCode.BadRequest, foreign.Status);
            Assert.Equal("invalid_request", (string)foreign.Json["error"]);
            // With the site's own root as redirect and no error, the request is expected to end in
            // a 401 challenge for the provider.
            Assert.Equal(HttpStatusCode.Unauthorized, own.Status);
            Assert.Equal(HttpStatusCode.Found, error.Status);
            // With error=access_denied, the site redirects (302) back to the root with the error
            // in the URL fragment.
            Assert.Equal(Site.Root + "#error=access_denied", error.Location.AbsoluteUri);
        }

        [Fact]
        public async Task AddExternalLoginNeedsAnExternalToken()
        {
            var account = await Account();

            Reply missing = await Site.Post("api/Account/AddExternalLogin", new { }, account.Item2);
            // An ordinary bearer token passed as ExternalAccessToken is still refused with 400, as
            // a request with no token at all is.
            Reply ordinary = await Site.Post("api/Account/AddExternalLogin", new { ExternalAccessToken = account.Item2 }, account.Item2);

            Assert.Equal(HttpStatusCode.BadRequest, missing.Status);
            Assert.Equal(HttpStatusCode.BadRequest, ordinary.Status);
            Assert.Equal("External login failure.", (string)ordinary.Json["Message"]);
        }

        [Fact]
        public async Task RemoveLoginRemovesExternalLoginOrPassword()
        {
            var account = await Account();

            // Without a ProviderKey the request is rejected with 400, and no login is removed.
            Reply incomplete = await Site.Post("api/Account/RemoveLogin", new { LoginProvider = "Contoso" }, account.Item2);
            Reply external = await Site.Post("api/Account/RemoveLogin", new { LoginProvider = "Contoso", ProviderKey = "key-" + account.Item1 }, account.Item2);
            // Read before the local login is removed, so only the Contoso entry should be gone at
            // this point.
            string[] afterExternal = await Logins(account.Item2);
            // Removing the "Local" provider with the user name as key removes the password, so the
            // password grant at the end fails with invalid_grant.
            Reply local = await Site.Post("api/Account/RemoveLogin", new { LoginProvider = "Local", ProviderKey = account.Item1 }, account.Item2);

            Assert.Equal(HttpStatusCode.BadRequest, incomplete.Status);
            Assert.Equal(HttpStatusCode.OK, external.Status);
            Assert.Equal(new[] { "Local:" + account.Item1 }, afterExternal);
            Assert.Equal(HttpStatusCode.OK, local.Status);
            Assert.Equal("invalid_grant", (string)(await Site.Token(account.Item1, "Secret@1")).Json["error"]);
        }
    }
}
