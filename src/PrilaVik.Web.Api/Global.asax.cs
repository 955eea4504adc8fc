/*
 * At start-up, Web API configuration is registered first, and the global MVC filters after it.
 */
using System.Web.Http;
using System.Web.Mvc;

namespace PrilaVik.Web.Api
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            WebApiConfig.Register(GlobalConfiguration.Configuration);
            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
        }
    }
}
