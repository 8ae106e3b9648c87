/*
 * Posts SKU lists to api/SkuQoh for seeded locations. The tests check quantities, latest movement
 * times, the missing-SKU list, status codes, and the FenmedorQohApiAudit row left in the store
 * database. Failures are forced by renaming one store table for a single request and renaming it
 * back in a finally block. A failed audit write is looked for in a log file under the source
 * folder.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace BrateVex.Tests
{
    public class SkuQohTests
    {
        private static object Request(string loc, params int[] skus)
        {
            // Each SKU becomes an object with a single skuid field, the shape the endpoint reads.
            return new { LocationCode = loc, SkuIdList = skus.Select(s => new { skuid = s }).ToArray() };
        }

        [Fact]
        public async Task ItemsWithMovementsGetQohAndLatestTimeOthersAreMissing()
        {
            string loc = Site.AddLocation();
            // 7103 gets a SkuMaster row but no movement rows, so it is expected under missingskus
            // rather than SkuLists.
            Site.Query(Site.Store, "INSERT INTO SkuMaster VALUES ('7101', 12), ('7102', 4.5), ('7103', 9)");
            Site.Query(Site.Store, "INSERT INTO grntran VALUES ('G7101', '7101'); INSERT INTO grnMastLink VALUES ('G7101', '2026-11-01 10:00:00')");
            // 7101 has both a grn movement and a later GON movement; its expected timestamp is the
            // later GON one.
            Site.Query(Site.Store, "INSERT INTO GONTran VALUES ('N7101', '7101'); INSERT INTO GONMastLink VALUES ('N7101', '2026-11-03 08:15:00')");
            Site.Query(Site.Store, "INSERT INTO LoctrinTran VALUES ('I7102', '7102'); INSERT INTO LocTrInmastLink VALUES ('I7102', '2026-11-02 17:30:00')");

            // The audit row records this Date value as RequestDate and counts all 3 requested
            // SKUs, including the missing one.
            Reply reply = await Site.Post("api/SkuQoh?Date=2026-12-14", Request(loc, 7101, 7102, 7103));

            Assert.Equal(100, (int)reply.Json["Status"]);
            Assert.Equal(loc, (string)reply.Json["LocationCode"]);
            // Sorted here because the test does not rely on the order of the reply.
            var items = reply.Json["SkuLists"].OrderBy(s => (int)s["skucode"]).ToList();
            Assert.Equal(new[] { 7101, 7102 }, items.Select(s => (int)s["skucode"]));
            Assert.Equal(new[] { 12m, 4.5m }, items.Select(s => (decimal)s["qoh"]));
            Assert.Equal(new[] { "2026-11-03 08:15:00", "2026-11-02 17:30:00" }, items.Select(s => (string)s["qohlastupdatedtimestamp"]));
            Assert.Equal(new[] { 7103 }, reply.Json["missingskus"].Select(s => (int)s["skucode"]));
            var audit = Site.Query(Site.Store, "SELECT SkuCount, RequestDate, Status, Message FROM FenmedorQohApiAudit WHERE LocationCode = @p0", loc);
            Assert.Equal(new object[] { 3, "2026-12-14", 100, "success" }, Assert.Single(audit));
        }

        [Fact]
        public async Task RequestsAtTheSameMomentForOneStoreAllAnswer()
        {
            string loc = Site.AddLocation();

            for (int round = 0; round < 3; round++)
            {
                // 20 posts for the same location run at once, in each of three rounds; every reply
                // must be 200.
                Reply[] replies = await Task.WhenAll(Enumerable.Range(0, 20).Select(i => Site.Post("api/SkuQoh", Request(loc, 1))));

                Assert.All(replies, r => Assert.Equal(HttpStatusCode.OK, r.Status));
            }
        }

        [Fact]
        public async Task UnknownStoresAndEmptyListsAre103()
        {
            Reply unknown = await Site.Post("api/SkuQoh", Request(Site.Unique("NOLOC"), 1));
            // Unknown codes and codes absent from POSMAIN both give 103, with messages that differ
            // only in capitalization.
            Reply notInPosMain = await Site.Post("api/SkuQoh", Request(Site.AddLocation(inPosMain: false), 1));
            // A request with no SKUs is also 103.
            Reply empty = await Site.Post("api/SkuQoh", Request(Site.AddLocation()));

            Assert.Equal(103, (int)unknown.Json["Status"]);
            Assert.Equal("LocCode not Found", (string)unknown.Json["Message"]);
            Assert.Equal(103, (int)notInPosMain.Json["Status"]);
            Assert.Equal("LocCode Not Found", (string)notInPosMain.Json["Message"]);
            Assert.Equal(103, (int)empty.Json["Status"]);
        }

        private static async Task<Reply> PostWithTableAway(string table, string loc)
        {
            Site.Query(Site.Store, "ALTER TABLE " + table + " RENAME TO " + table + "_AWAY");
            try
            {
                return await Site.Post("api/SkuQoh", Request(loc, 1));
            }
            finally
            {
                Site.Query(Site.Store, "ALTER TABLE " + table + "_AWAY RENAME TO " + table);
            }
        }

        [Fact]
        public async Task FailedStoreLookupIs102AndStillAudited()
        {
            string loc = Site.AddLocation();

            Reply reply = await PostWithTableAway("POSMAIN", loc);

            Assert.Equal(102, (int)reply.Json["Status"]);
            var audit = Site.Query(Site.Store, "SELECT Status, Message FROM FenmedorQohApiAudit WHERE LocationCode = @p0", loc);
            // Exactly one audit row, with status 102 and an empty message.
            Assert.Equal(new object[] { 102, "" }, Assert.Single(audit));
        }

        [Fact]
        public async Task FailedAuditIsLoggedInsideTheSite()
        {
            string loc = Site.AddLocation();

            Reply reply = await PostWithTableAway("FenmedorQohApiAudit", loc);

            // The reply is still 100 when the audit table cannot be written.
            Assert.Equal(100, (int)reply.Json["Status"]);
            // The error goes to a folder named after the location with "_PostSkuQohErrorLog".
            // Single requires exactly one file in it.
            string log = Directory.GetFiles(Path.Combine(Site.SourceFolder, loc + "_PostSkuQohErrorLog")).Single();
            Assert.Contains("Error Posting Data in FenmedorQohAudit", File.ReadAllText(log));
        }
    }
}
