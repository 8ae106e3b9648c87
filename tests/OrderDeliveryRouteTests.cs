/*
 * Seeds PICKORDERMAST rows (order, position, crate type) and PICKCRATEINFO rows (order, position,
 * label, crate count, cart) in the store database. It then posts location and order ids to
 * api/OrderDeliveryRoute. The tests check how orders nest their per-type groups, crate totals and
 * crate labels, and which status a failing store lookup or a bad crate row gives.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BrateVex.Tests
{
    public class OrderDeliveryRouteTests
    {
        [Fact]
        public async Task OrdersGetCratesPerPositionAndTotalsPerSubTypeAndOrder()
        {
            string loc = Site.AddLocation();
            string first = Site.Unique("O"), second = Site.Unique("O");
            // The first order has a Dry position PA and a Frozen position PB, and the second order
            // has one Dry position PC.
            Site.Query(Site.Store, "INSERT INTO PICKORDERMAST VALUES (@p0, 'PA', 'Dry'), (@p0, 'PB', 'Frozen'), (@p1, 'PC', 'Dry')", first, second);
            Site.Query(Site.Store, "INSERT INTO PICKCRATEINFO VALUES (@p0, 'PA', 'A1', 3, 'C1'), (@p0, 'PA', 'A2', 2, 'C2'), (@p0, 'PB', 'F1', 4, 'C3'), (@p1, 'PC', 'B1', 1, 'C4')", first, second);

            Reply reply = await Site.Post("api/OrderDeliveryRoute", new { LocCode = loc, OrderId = new[] { first, second } });

            Assert.Equal(100, (int)reply.Json["Status"]);
            var orders = reply.Json["orders"];
            // Orders come back in the order their ids were posted.
            Assert.Equal(new[] { first, second }, orders.Select(o => (string)o["order_id"]));
            // 9 is 3 + 2 + 4 over all crate rows of the first order; the second has one row of 1.
            Assert.Equal(9, (int)orders[0]["packed_info"]["total_crates"]);
            Assert.Equal(1, (int)orders[1]["packed_info"]["total_crates"]);
            var dry = orders[0]["packed_info"]["sub_types"][0];
            Assert.Equal("Dry", (string)dry["crate_type"]);
            Assert.Equal("Dry_Items", (string)dry["crate_type_label"]);
            // The expected cart is C2 from the A2 row, not C1 from A1, so one cart label stands
            // for the whole group.
            Assert.Equal("C2", (string)dry["cart_label"]);
            // The Dry subtotal is 3 + 2 = 5; the Frozen group at index 1 has its single row of 4.
            Assert.Equal(5, (int)dry["total"]);
            Assert.Equal(new[] { "A1:3", "A2:2" }, dry["crate_info"].Select(c => (string)c["label"] + ":" + (int)c["crate_count"]));
            Assert.Equal(4, (int)orders[0]["packed_info"]["sub_types"][1]["total"]);
        }

        [Fact]
        public async Task UnknownOrInactiveStoreIsMinusOneAndBadCrateRowIs103()
        {
            Reply unknown = await Site.Post("api/OrderDeliveryRoute", new { LocCode = Site.Unique("NOLOC"), OrderId = new[] { "X" } });
            Reply inactive = await Site.Post("api/OrderDeliveryRoute", new { LocCode = Site.AddLocation(inactive: true), OrderId = new[] { "X" } });
            string loc = Site.AddLocation(), order = Site.Unique("O");
            // A crate row with a NULL crate count makes the whole reply status 103.
            Site.Query(Site.Store, "INSERT INTO PICKORDERMAST VALUES (@p0, 'PN', 'Dry'); INSERT INTO PICKCRATEINFO VALUES (@p0, 'PN', 'N1', NULL, 'C9')", order);
            Reply badCrate = await Site.Post("api/OrderDeliveryRoute", new { LocCode = loc, OrderId = new[] { order } });

            // The location errors use lower-case "status" and "message" keys, while the success
            // and 103 replies use "Status".
            Assert.Equal(-1, (int)unknown.Json["status"]);
            Assert.Equal("Invalid Location Code...!!!", (string)unknown.Json["message"]);
            Assert.Equal(-1, (int)inactive.Json["status"]);
            Assert.Equal("Connection is Inactive...!!!", (string)inactive.Json["message"]);
            Assert.Equal(103, (int)badCrate.Json["Status"]);
        }
    }
}
