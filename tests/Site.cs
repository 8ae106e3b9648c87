/*
 * Shared helper for all test classes. It uses one HttpClient bound to SITE_URL and reads
 * connection strings from the site's Web.config under the source folder. It offers raw SQL,
 * seeding of locations and API accounts, token requests, and JSON calls whose responses become
 * Reply objects. Its static counter and cached token are shared across classes. Test
 * parallelization is turned off for the assembly, so tests run one at a time, which AddLocation
 * relies on since it empties POSMAIN.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrateVex.Tests
{
    /// <summary>
    /// The running site (SITE_URL) and its databases, found through the site's own Web.config.
    /// </summary>
    public static class Site
    {
        /// <summary>
        /// Falls back to a local address when the environment variable is not set.
        /// </summary>
        public static readonly string Root = Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8071/";
        /// <summary>
        /// The src folder two levels above the test binaries folder, where the tests read
        /// Web.config and the site's error-log folders.
        /// </summary>
        public static readonly string SourceFolder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "src"));
        /// <summary>
        /// Redirects are not followed, so 302 responses and their Location header reach the tests.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(Root) };
        private static readonly XDocument Config = XDocument.Load(Path.Combine(SourceFolder, "Web.config"));
        public static readonly string Central = ConnectionString("ecplapiconn");
        public static readonly string Identity = ConnectionString("DefaultConnection");
        /// <summary>
        /// The central connection string with only the catalog changed to BrateVexStore.
        /// </summary>
        public static readonly string Store = new SqlConnectionStringBuilder(Central) { InitialCatalog = "BrateVexStore" }.ConnectionString;
        private static int counter;

        private static string ConnectionString(string name)
        {
            // First throws InvalidOperationException when no add element has this name.
            return Config.Descendants("add").First(e => (string)e.Attribute("name") == name).Attribute("connectionString").Value;
        }

        public static string Unique(string prefix)
        {
            // Time of day plus a running counter, for example Unique("L") on the third call at
            // 14:05:09 gives "L140509_3". The counter is unique within one run, and the time
            // separates runs on the same day.
            return prefix + DateTime.Now.ToString("HHmmss") + "_" + ++counter;
        }

        public static List<object[]> Query(string connection, string sql, params object[] values)
        {
            using (SqlConnection con = new SqlConnection(connection))
            {
                SqlCommand cmd = new SqlCommand(sql, con);
                for (int i = 0; i < values.Length; i++)
                {
                    // A parameter whose value is null is not sent at all, so null is passed as
                    // DBNull, which becomes SQL NULL.
                    cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                }
                con.Open();
                List<object[]> rows = new List<object[]>();
                // ExecuteReader is used for every statement, so INSERT, DELETE and ALTER return an
                // empty list. Only the first result set is read.
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
                return rows;
            }
        }

        /// <summary>
        /// A location in the central database served by the store database; with a POSMAIN row
        /// unless told otherwise.
        /// </summary>
        public static string AddLocation(bool inactive = false, bool inPosMain = true)
        {
            string loc = Unique("L");
            // The location row points at the store connection string and carries the inactive flag
            // as its last column.
            Query(Central, "INSERT INTO FenmedorApiConnectionInfo VALUES (@p0, @p1, NULL, 1, @p2)", loc, Store, inactive);
            if (inPosMain)
            {
                // POSMAIN is emptied first, so only the newest location is in it. A location made
                // earlier drops out of POSMAIN.
                Query(Store, "DELETE FROM POSMAIN");
                Query(Store, "INSERT INTO POSMAIN VALUES (@p0, '2026-12-14 00:00:00')", loc);
            }
            return loc;
        }

        /// <summary>
        /// An API account with a password hashed as the identity store keeps it; returns its id.
        /// </summary>
        public static string AddAccount(string userName, string password)
        {
            byte[] salt = new byte[16];
            new Random().NextBytes(salt);
            byte[] key = new Rfc2898DeriveBytes(password, salt, 1000).GetBytes(32);
            // The stored hash is the Base64 of 49 bytes: a zero byte, the 16-byte salt, then the
            // 32-byte PBKDF2 key from 1000 iterations.
            string hash = Convert.ToBase64String(new byte[] { 0 }.Concat(salt).Concat(key).ToArray());
            string id = Guid.NewGuid().ToString();
            Query(Identity, "INSERT INTO AspNetUsers VALUES (@p0, @p1, @p2)", id, userName, hash);
            return id;
        }

        public static async Task<Reply> Token(string userName, string password, string clientId = null)
        {
            string form = "grant_type=password&username=" + Uri.EscapeDataString(userName) + "&password=" + Uri.EscapeDataString(password)
                + (clientId == null ? "" : "&client_id=" + clientId);
            // Sent with no bearer header as a form post. client_id is added only when given.
            return await Send(HttpMethod.Post, "Token", null, new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded"));
        }

        /// <summary>
        /// One token per test run, made on the first AccessToken call and reused after that.
        /// </summary>
        private static string token;

        /// <summary>
        /// A bearer token for an API account made for the tests.
        /// </summary>
        public static async Task<string> AccessToken()
        {
            if (token == null)
            {
                string name = Unique("api");
                AddAccount(name, "Tests@123");
                token = (string)(await Token(name, "Tests@123")).Json["access_token"];
            }
            return token;
        }

        public static async Task<Reply> Post(string path, object body, string bearer = "")
        {
            // The default "" means the shared test token; null sends no header; any other string
            // is sent as the bearer value unchanged.
            return await Send(HttpMethod.Post, path, bearer == "" ? await AccessToken() : bearer,
                new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
        }

        public static async Task<Reply> Get(string path, string bearer = "")
        {
            return await Send(HttpMethod.Get, path, bearer == "" ? await AccessToken() : bearer, null);
        }

        private static async Task<Reply> Send(HttpMethod method, string path, string bearer, HttpContent content)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, path) { Content = content };
            if (bearer != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearer);
            }
            HttpResponseMessage response = await Client.SendAsync(request);
            string text = await response.Content.ReadAsStringAsync();
            // Json is null unless the body starts with "{" or "[", for example on an empty 401
            // body. Location is null when the response has no Location header.
            return new Reply { Status = response.StatusCode, Location = response.Headers.Location, Json = text.StartsWith("{") || text.StartsWith("[") ? JToken.Parse(text) : null };
        }
    }

    public class Reply
    {
        public HttpStatusCode Status;
        public Uri Location;
        public JToken Json;
    }
}
