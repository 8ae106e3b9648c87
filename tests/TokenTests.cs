/*
 * Checks the password grant at /Token: the fields of a successful reply, the error for a wrong
 * password and for any client_id, and that an API call is refused without a token or with a bogus
 * one.
 */
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace BrateVex.Tests
{
    public class TokenTests
    {
        [Fact]
        public async Task PasswordGrantGivesBearerTokenWithUserName()
        {
            string name = Site.Unique("api");
            Site.AddAccount(name, "Secret@1");

            Reply reply = await Site.Token(name, "Secret@1");

            Assert.Equal(HttpStatusCode.OK, reply.Status);
            Assert.False(string.IsNullOrEmpty((string)reply.Json["access_token"]));
            Assert.Equal("bearer", (string)reply.Json["token_type"]);
            // 14 days in seconds, 1209600.
            Assert.Equal(14 * 24 * 3600, (int)reply.Json["expires_in"]);
            Assert.Equal(name, (string)reply.Json["userName"]);
        }

        [Fact]
        public async Task WrongPasswordIsInvalidGrant()
        {
            string name = Site.Unique("api");
            Site.AddAccount(name, "Secret@1");

            Reply reply = await Site.Token(name, "Secret@2");

            Assert.Equal(HttpStatusCode.BadRequest, reply.Status);
            Assert.Equal("invalid_grant", (string)reply.Json["error"]);
            Assert.Equal("The user name or password is incorrect.", (string)reply.Json["error_description"]);
        }

        [Fact]
        public async Task RequestWithClientIdIsInvalidClient()
        {
            // The account does not exist; the client_id alone gives invalid_client.
            Reply reply = await Site.Token("anyone", "anything", "someclient");

            Assert.Equal(HttpStatusCode.BadRequest, reply.Status);
            Assert.Equal("invalid_client", (string)reply.Json["error"]);
        }

        [Fact]
        public async Task ApiNeedsAValidBearerToken()
        {
            object body = new { LocCode = "none", OrderId = new string[0] };

            // A null bearer sends no header, and "made-up" is sent as is; both are 401. The
            // default then uses the shared token and gets 200 even for location "none" with no
            // orders.
            Assert.Equal(HttpStatusCode.Unauthorized, (await Site.Post("api/OrderDeliveryRoute", body, null)).Status);
            Assert.Equal(HttpStatusCode.Unauthorized, (await Site.Post("api/OrderDeliveryRoute", body, "made-up")).Status);
            Assert.Equal(HttpStatusCode.OK, (await Site.Post("api/OrderDeliveryRoute", body)).Status);
        }
    }
}
