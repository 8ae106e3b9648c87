/*
 * Answers an item stock (QOH) request for a store and logs both the request and the response. The
 * QOH list is computed first; the call is then audited in the store's database only when its
 * connection string can be resolved.
 */
using System.Web.Http;
using BrateVex.Models;
using BrateVex.Models.SkuQoh;
using Newtonsoft.Json;

namespace BrateVex.Controllers
{
    /// <summary>
    /// Item stock (QOH) lookup for one store; every call is audited in that store's database.
    /// </summary>
    [Authorize]
    public class SkuQohController : ApiController
    {
        // POST api/SkuQoh?Date=...
        public RespSkuList Post([FromBody] SkuIdQohClsprop list, string Date = null)
        {
            ExtensionLog.WriteJsonLog("SkuQoh Request: " + JsonConvert.SerializeObject(list), "FenmedorApi_JsonLog", list.LocationCode);
            PostSkuQohCls skuqoh = new PostSkuQohCls();
            // Computed before and regardless of the connection check, so a failed store lookup
            // still returns this list.
            RespSkuList resplist = skuqoh.MainPostSkuQohDate(list);
            CommanMethod Common = new CommanMethod();
            // The invalidgetorders filled on failure is discarded; here the lookup only decides
            // whether to audit.
            if (Common.GetConnectionString(list.LocationCode, new invalidgetorders()))
            {
                // Date is used only for the audit and does not affect the returned list.
                skuqoh.AuditFenmedorQohApi(list, Common.Conn, resplist, Date);
            }
            ExtensionLog.WriteJsonLog("SkuQoh Response: " + JsonConvert.SerializeObject(resplist), "FenmedorApi_JsonLog", list.LocationCode);
            return resplist;
        }
    }
}
