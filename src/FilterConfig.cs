/*
 * Adds MVC's HandleErrorAttribute globally, so every controller action gets its exception
 * handling.
 */
using System.Web.Mvc;

namespace BrateVex
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
