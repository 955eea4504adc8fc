/*
 * Wires Ninject into the application through the WebActivatorEx attributes below, which run Start
 * before the application starts and Stop when it shuts down. Start registers the per-request and
 * Ninject HTTP modules, then hands CreateKernel to the shared static bootstrapper. CreateKernel
 * adds the framework bindings, and RegisterServices lets NinjectConfigurator add the application
 * bindings and install the Web API dependency resolver. It then adds ApiUsageLogger as a handler
 * for every route and maps the protected API route through its own pipeline. In that pipeline,
 * TokenAuthenticationMessageHandler runs before the controller dispatcher.
 */
using System;
using System.Web;
using System.Web.Http;
using Microsoft.Web.Infrastructure.DynamicModuleHelper;
using Ninject;
using Ninject.Web.Common;
using Ninject.Activation;
using System.Net.Http;
using System.Web.Http.Dispatcher;
using PrilaVik.Web.Api.App_Start;
using PrilaVik.Web.Api.MessageHandlers;

[assembly: WebActivatorEx.PreApplicationStartMethod(typeof(NinjectWebCommon), "Start")]
[assembly: WebActivatorEx.ApplicationShutdownMethodAttribute(typeof(NinjectWebCommon), "Stop")]

namespace PrilaVik.Web.Api.App_Start
{
    public static class NinjectWebCommon 
    {
        /// <summary>
        /// Start and Stop share this one instance, so Stop shuts down the kernel that Start built.
        /// </summary>
        private static readonly Bootstrapper bootstrapper = new Bootstrapper();

        /// <summary>
        /// Starts the application
        /// </summary>
        public static void Start() 
        {
            DynamicModuleUtility.RegisterModule(typeof(OnePerRequestHttpModule));
            DynamicModuleUtility.RegisterModule(typeof(NinjectHttpModule));
            // Passed as a factory, so the bootstrapper calls CreateKernel itself and keeps the
            // kernel it returns.
            bootstrapper.Initialize(CreateKernel);
        }
        
        /// <summary>
        /// Stops the application.
        /// </summary>
        public static void Stop()
        {
            bootstrapper.ShutDown();
        }
        
        /// <summary>
        /// Creates the kernel that will manage your application.
        /// </summary>
        /// <returns>The created kernel.</returns>
        public static IKernel CreateKernel()
        {
            var kernel = new StandardKernel();
            try
            {
                kernel.Bind<Func<IKernel>>().ToMethod(ctx => () => new Bootstrapper().Kernel);
                kernel.Bind<IHttpModule>().To<HttpApplicationInitializationHttpModule>();

                RegisterServices(kernel);
                return kernel;
            }
            catch
            {
                // A half-configured kernel is disposed so it does not leak, and the bare throw
                // rethrows the exception with its original stack trace.
                kernel.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Register services for dependency injection
        /// </summary>
        /// <param name="kernel">Kernel instance to manage IOC</param>
        private static void RegisterServices(IKernel kernel)
        {
            // pattern bindings applied in Configurator object
            NinjectConfigurator conf = new NinjectConfigurator();
            // Runs before the Get calls below, so the application bindings are in the kernel when
            // the handlers are resolved from it.
            conf.Configure(kernel);
            // A global message handler sees every request, including the public login and Uploads
            // routes mapped in WebApiConfig.
            System.Web.Http.GlobalConfiguration.Configuration.MessageHandlers.Add(kernel.Get<ApiUsageLogger>());
            // The token handler sits only in this route's pipeline, so routes mapped without that
            // pipeline never pass through it.
            DelegatingHandler[] handlers = new DelegatingHandler[] { kernel.Get<TokenAuthenticationMessageHandler>()};
            var routes = System.Web.Http.GlobalConfiguration.Configuration.Routes;
            var pipeline = HttpClientFactory.CreatePipeline(
                new HttpControllerDispatcher(System.Web.Http.GlobalConfiguration.Configuration), handlers);
            // Because id is optional, both api/protected/users and api/protected/users/5 match
            // this route.
            routes.MapHttpRoute("DefaultApi", "api/protected/{controller}/{id}", 
                new { id = System.Web.Http.RouteParameter.Optional }, null, pipeline);
        }        
    }
}
