/*
 * Serves the delivery-route request for one store. It logs the request, resolves the store's
 * connection through CommanMethod, and, only if that succeeds, asks OrderDeliveryRouteService for
 * the route info using the same CommanMethod instance. It then logs and returns either that result
 * or the invalidgetorders that was filled during the connection lookup.
 */
using System.Threading.Tasks;
using System.Web.Http;
using BrateVex.Models;
using BrateVex.Service;
using Newtonsoft.Json;

namespace BrateVex.Controllers
{
    /// <summary>
    /// Crates of each order's picks for the delivery route; an unknown or inactive store answers
    /// status -1 with its message.
    /// </summary>
    [Authorize]
    public class OrderDeliveryRouteController : ApiController
    {
        // POST api/OrderDeliveryRoute
        public async Task<object> Post([FromBody] RouteOrderDeliveryModel OrderDeliveryObj)
        {
            // Dereferences the body's LocCode before any check, so a missing body throws here.
            ExtensionLog.WriteJsonLog("OrderDeliveryRoute Request: " + JsonConvert.SerializeObject(OrderDeliveryObj), "FenmedorApi_JsonLog", OrderDeliveryObj.LocCode);
            invalidgetorders invalidresponse = new invalidgetorders();
            CommanMethod obj = new CommanMethod();
            object response = invalidresponse;
            // When this returns false, the same invalidgetorders that was passed in is returned,
            // with whatever the lookup wrote into it.
            if (obj.GetConnectionString(OrderDeliveryObj.LocCode, invalidresponse))
            {
                response = await new OrderDeliveryRouteService().GetOrderDeliveryRouteInfo(OrderDeliveryObj, obj);
            }
            ExtensionLog.WriteJsonLog("OrderDeliveryRoute Response: " + JsonConvert.SerializeObject(response), "FenmedorApi_JsonLog", OrderDeliveryObj.LocCode);
            return response;
        }
    }
}
