using System.Web.Http;
using System.Net.Http.Headers;
using Microsoft.Owin;


namespace BrateVex
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Web API configuration and services
            // Configure Web API to use only bearer token authentication.
            config.SuppressDefaultHostAuthentication();

            // Together with SuppressDefaultHostAuthentication above, this makes Web API ignore the
            // application cookie and authenticate only OAuth bearer tokens.
            config.Filters.Add(new HostAuthenticationFilter(Microsoft.Owin.Security.OAuth.OAuthDefaults.AuthenticationType));
            // Web API routes
            config.MapHttpAttributeRoutes();

            // Attribute routes are mapped first, so they are matched before this convention route.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
