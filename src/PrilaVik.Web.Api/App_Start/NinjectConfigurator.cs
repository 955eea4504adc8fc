using System.Web.Http;
using Ninject;
using PrilaVik.Web.Api.Context;
using PrilaVik.Web.Common.Security;
using PrilaVik.Web.Common;

namespace PrilaVik.Web.Api.App_Start
{
    /// <summary>
    /// Configures DI mods in given IKernel
    /// </summary>
    public class NinjectConfigurator
    {
        /// <summary>
        /// Configures given kernel
        /// </summary>
        /// <param name="container"></param>
        public void Configure(IKernel container)
        {
            // Bindings are added before the resolver is installed, so every type is registered
            // before Web API starts resolving controllers.
            AddBindings(container);
            NinjectDependencyResolver resolver = new NinjectDependencyResolver(container);
            // Replaces only Web API's resolver; MVC's own DependencyResolver stays unchanged.
            GlobalConfiguration.Configuration.DependencyResolver = resolver;
        }
        /// <summary>
        /// Adds dependency bindings in given ikernel(DI Container).
        /// </summary>
        /// <param name="container">given ioc container</param> 
        public void AddBindings(IKernel container)
        {
            container.Bind<IPasswordHash>().To<HashProvider>();
            // No scope is given, so Ninject's default transient scope builds a new DataContext on
            // every resolution.
            container.Bind<DataContext>().ToSelf();
            container.Bind<IUserManager>().To<UserManager>();
            container.Bind<IUploadManager>().To<UploadManager>();
        }
    }
}
