/*
 * Checks a store user's credentials through CommanMethod, passing the caller's IP address and the
 * device and module names. Only when the check gives status 0 and the store's connection resolves
 * does it record the device against the module code. The check's response is logged and returned
 * unchanged either way.
 */
using System.Web;
using System.Web.Http;
using BrateVex.Models;
using BrateVex.Models.Users;
using Newtonsoft.Json;

namespace BrateVex.Controllers
{
    /// <summary>
    /// Store user login check; a valid login records the device's use of the module.
    /// </summary>
    [Authorize]
    public class UserSecurityController : ApiController
    {
        // POST api/UserSecurity
        public invalidgetorders Post([FromBody] UserSecurityProp user)
        {
            ExtensionLog.WriteJsonLog("UserSecurity Request: " + JsonConvert.SerializeObject(user), "FenmedorApi_JsonLog", user.LocCode);
            // Reads the client address from the underlying HttpContextBase, which needs System.Web
            // hosting; the same value fills both address arguments.
            string ipaddress = ((HttpContextBase)Request.Properties["MS_HttpContext"]).Request.UserHostAddress;
            CommanMethod commanmethod = new CommanMethod();
            invalidgetorders invalidresponse = commanmethod.CheckUserSecurity(user.LocCode, user.UserId, user.Pwd, ipaddress, ipaddress, user.Devicename, user.Modulename);
            // Status 0 counts as a successful login. The connection lookup's own response is
            // thrown away and does not change what is returned.
            if (invalidresponse.status == 0 && commanmethod.GetConnectionString(user.LocCode, new invalidgetorders()))
            {
                // The check uses Modulename, but the saved device record uses ModuleCode.
                commanmethod.SaveDeviceData(user.Devicename, user.ModuleCode, user.UserId, user.LocCode, commanmethod.Conn);
            }
            ExtensionLog.WriteJsonLog("UserSecurity Response: " + JsonConvert.SerializeObject(invalidresponse), "FenmedorApi_JsonLog", user.LocCode);
            return invalidresponse;
        }
    }
}
