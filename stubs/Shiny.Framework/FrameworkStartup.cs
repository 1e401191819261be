// Stands in for Shiny.Framework's FrameworkStartup: the Shiny startup of a Prism app. Its services
// go into the DryIoc container that Prism then uses, so that the Shiny host and Prism resolve from
// one container: what the service collection holds resolves from Prism, and what Prism registers
// resolves through ShinyHost.
using System;
using System.Threading.Tasks;
using DryIoc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Prism.DryIoc;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;

namespace Shiny
{
    /// <summary>The startup of a Shiny and Prism app.</summary>
    public abstract class FrameworkStartup : ShinyStartup
    {
        /// <summary>The startup the host was started with; the application takes its registrations and first navigation from it.</summary>
        internal static FrameworkStartup Current { get; private set; }

        /// <summary>Registers the services and logging of the Shiny host.</summary>
        public abstract void Configure(ILoggingBuilder builder, IServiceCollection services);

        /// <summary>Registers the app's types with Prism, once the application is made.</summary>
        public abstract void ConfigureApp(Application app, IContainerRegistry containerRegistry);

        /// <summary>Navigates to the first page.</summary>
        public abstract Task RunApp(INavigationService navigator);

        public override void ConfigureServices(IServiceCollection services)
            => services.AddLogging(builder => Configure(builder, services));

        /// <summary>
        /// Puts the services into a new DryIoc container, makes it Prism's container, and returns it
        /// as the host's service provider.
        /// </summary>
        public override IServiceProvider CreateServiceProvider(IServiceCollection services)
        {
            Current = this;
            var extension = new DryIocContainerExtension();
            Populate(extension.Instance, services);
            ContainerLocator.ResetContainer();
            ContainerLocator.SetContainerExtension(() => extension);
            _ = ContainerLocator.Current;
            return extension.Instance;
        }

        /// <summary>
        /// Registers each service descriptor with the container: scoped services become
        /// singletons (there are no scopes here); a scope factory hands out the container itself.
        /// </summary>
        private static void Populate(IContainer container, IServiceCollection services)
        {
            container.RegisterInstance(typeof(IServiceScopeFactory), new ContainerScopeFactory(container));
            foreach (var descriptor in services)
            {
                var reuse = descriptor.Lifetime == ServiceLifetime.Transient ? Reuse.Transient : Reuse.Singleton;
                var key = descriptor.IsKeyedService ? descriptor.ServiceKey : null;
                var instance = descriptor.IsKeyedService ? descriptor.KeyedImplementationInstance : descriptor.ImplementationInstance;
                var type = descriptor.IsKeyedService ? descriptor.KeyedImplementationType : descriptor.ImplementationType;
                if (instance != null)
                {
                    container.RegisterInstance(descriptor.ServiceType, instance, key);
                }
                else if (type != null)
                {
                    container.Register(descriptor.ServiceType, type, reuse, key);
                }
                else if (descriptor.IsKeyedService)
                {
                    var factory = descriptor.KeyedImplementationFactory;
                    container.RegisterDelegate(descriptor.ServiceType, resolver => factory(resolver, key), reuse, key);
                }
                else
                {
                    var factory = descriptor.ImplementationFactory;
                    container.RegisterDelegate(descriptor.ServiceType, resolver => factory(resolver), reuse);
                }
            }
        }

        private sealed class ContainerScopeFactory : IServiceScopeFactory, IServiceScope
        {
            public ContainerScopeFactory(IContainer container)
            {
                ServiceProvider = container;
            }

            public IServiceProvider ServiceProvider { get; }

            public IServiceScope CreateScope() => this;

            public void Dispose()
            {
            }
        }
    }
}
