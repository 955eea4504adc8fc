using System.Web.Http;

namespace PrilaVik.Web.Api
{
    /// <summary>
    /// Provides global and static configuration for WebAPI DI integration
    /// </summary>
    public static class WebApiConfig
    {
        /// <summary>
        /// Register global configurations using configuration
        /// </summary>
        /// <param name="config">HttpConfiguration object instance to configure this application</param>
        public static void Register(HttpConfiguration config)
        {
            // Web API routes
            config.Routes.MapHttpRoute(
                name: "DefaultPublicApi",
                routeTemplate: "api/public/login",
                defaults: new { controller = "login" }
            );

            // Uploads/{name} is routed to the file controller, with {name} bound to an action
            // parameter; the template has no {action} segment, so the HTTP verb picks the action.
            config.Routes.MapHttpRoute(
                name: "FileHandler",
                routeTemplate: "Uploads/{name}",
                defaults: new {controller = "file"}
            );
        }
    }
}
