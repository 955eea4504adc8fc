/*
 * Hands Web API's service lookups to a single Ninject kernel that every request shares.
 */
using System;
using System.Collections.Generic;
using System.Web.Http.Dependencies;
using Ninject;

namespace PrilaVik.Web.Common
{
    /// <summary>
    /// Lets Web API build controllers and their dependencies through the Ninject kernel.
    /// </summary>
    public class NinjectDependencyResolver : IDependencyResolver
    {
        private readonly IKernel _kernel;

        public NinjectDependencyResolver(IKernel kernel)
        {
            _kernel = kernel;
        }

        /// <summary>
        /// Every scope is this resolver itself, and Dispose does nothing, so objects are not
        /// released at the end of a request.
        /// </summary>
        public IDependencyScope BeginScope()
        {
            return this;
        }

        public object GetService(Type serviceType)
        {
            // TryGet gives null for types the kernel can't build, which lets Web API fall back to
            // its defaults.
            return _kernel.TryGet(serviceType);
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            return _kernel.GetAll(serviceType);
        }

        public void Dispose()
        {
        }
    }
}
