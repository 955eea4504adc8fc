// Stand-in for Ninject and Ninject.Web.Common (not served here): only the members this app calls.
// The kernel builds bound types and unbound concrete classes through their constructors, transient.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Ninject.Activation;

namespace Ninject
{
    public interface IKernel : IDisposable
    {
        IBindingToSyntax<T> Bind<T>();
        object TryGet(Type service);
        IEnumerable<object> GetAll(Type service);
    }

    public interface IBindingToSyntax<T>
    {
        void To<TImplementation>() where TImplementation : T;
        void ToSelf();
        void ToMethod(Func<IContext, T> method);
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message) { }
    }

    public static class ResolutionExtensions
    {
        public static T Get<T>(this IKernel kernel)
        {
            object instance = kernel.TryGet(typeof(T));
            if (instance == null)
                throw new ActivationException("Error activating " + typeof(T).FullName);
            return (T)instance;
        }
    }

    public class StandardKernel : IKernel, IContext
    {
        private readonly Dictionary<Type, Func<IContext, object>> bindings = new Dictionary<Type, Func<IContext, object>>();

        public IKernel Kernel { get { return this; } }

        public IBindingToSyntax<T> Bind<T>()
        {
            return new BindingSyntax<T>(this);
        }

        public object TryGet(Type service)
        {
            Func<IContext, object> binding;
            lock (bindings)
                bindings.TryGetValue(service, out binding);
            if (binding != null)
                return binding(this);
            return service.IsAbstract || service.IsInterface || service.ContainsGenericParameters ? null : Create(service);
        }

        public IEnumerable<object> GetAll(Type service)
        {
            lock (bindings)
                return bindings.ContainsKey(service) ? new[] { bindings[service](this) } : new object[0];
        }

        public void Dispose()
        {
            // Only forgets the bindings, whereas Ninject's kernel also deactivates the instances
            // held in its cache.
            lock (bindings)
                bindings.Clear();
        }

        private object Create(Type type)
        {
            foreach (var constructor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var arguments = constructor.GetParameters().Select(p => TryGet(p.ParameterType)).ToArray();
                if (arguments.All(a => a != null))
                    return constructor.Invoke(arguments);
            }
            return null;
        }

        private class BindingSyntax<T> : IBindingToSyntax<T>
        {
            private readonly StandardKernel kernel;

            public BindingSyntax(StandardKernel kernel)
            {
                this.kernel = kernel;
            }

            public void To<TImplementation>() where TImplementation : T
            {
                ToMethod(context => (T)kernel.Create(typeof(TImplementation)));
            }

            public void ToSelf()
            {
                To<T>();
            }

            public void ToMethod(Func<IContext, T> method)
            {
                lock (kernel.bindings)
                    kernel.bindings[typeof(T)] = context => method(context);
            }
        }
    }
}

namespace Ninject.Activation
{
    public interface IContext
    {
        IKernel Kernel { get; }
    }
}

namespace Ninject.Web.Common
{
    public class Bootstrapper
    {
        private static IKernel kernelInstance;

        public IKernel Kernel { get { return kernelInstance; } }

        public void Initialize(Func<IKernel> createKernelCallback)
        {
            kernelInstance = createKernelCallback();
        }

        public void ShutDown()
        {
            if (kernelInstance != null)
                kernelInstance.Dispose();
            kernelInstance = null;
        }
    }

    /// <summary>Hands each request's application to the IHttpModules bound in the kernel.</summary>
    public class NinjectHttpModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            foreach (IHttpModule module in new Bootstrapper().Kernel.GetAll(typeof(IHttpModule)))
                module.Init(application);
        }

        public void Dispose() { }
    }

    /// <summary>Ninject's request scope; nothing here is bound in it, so there is nothing to release.</summary>
    public class OnePerRequestHttpModule : IHttpModule
    {
        public void Init(HttpApplication application) { }

        public void Dispose() { }
    }

    /// <summary>Ninject injects the application's [Inject] members here; this app has none.</summary>
    public class HttpApplicationInitializationHttpModule : IHttpModule
    {
        public void Init(HttpApplication application) { }

        public void Dispose() { }
    }
}
