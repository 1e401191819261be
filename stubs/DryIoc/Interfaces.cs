// Stands in for DryIoc's container interfaces (IContainer, IResolver, IRegistrator), its reuse
// kinds and the Resolve<T> extensions that Prism and the project call.
using System;

namespace DryIoc
{
    /// <summary>What Resolve does when a service can't be resolved.</summary>
    public enum IfUnresolved
    {
        Throw,
        ReturnDefault,
    }

    /// <summary>How long a resolved service lives.</summary>
    public interface IReuse
    {
    }

    /// <summary>The reuse kinds: a new instance each time, or one for the container.</summary>
    public static class Reuse
    {
        public static readonly IReuse Transient = new ReuseKind(nameof(Transient));

        public static readonly IReuse Singleton = new ReuseKind(nameof(Singleton));

        private sealed class ReuseKind : IReuse
        {
            private readonly string name;

            public ReuseKind(string name)
            {
                this.name = name;
            }

            public override string ToString() => name;
        }
    }

    /// <summary>Resolves services.</summary>
    public interface IResolver : IServiceProvider
    {
        object Resolve(Type serviceType, IfUnresolved ifUnresolved = IfUnresolved.Throw);

        /// <summary>
        /// Resolves the service registered under the key (null: the default one). The args are
        /// used for any constructor parameter of their type, in the service and its dependencies.
        /// </summary>
        object Resolve(Type serviceType, object serviceKey, IfUnresolved ifUnresolved, object[] args);
    }

    /// <summary>Registers services.</summary>
    public interface IRegistrator
    {
        void Register(Type serviceType, Type implementationType, IReuse reuse = null, object serviceKey = null);

        void RegisterInstance(Type serviceType, object instance, object serviceKey = null);

        void RegisterDelegate(Type serviceType, Func<IResolver, object> factory, IReuse reuse = null, object serviceKey = null);
    }

    /// <summary>The container: registers and resolves.</summary>
    public interface IContainer : IRegistrator, IResolver, IDisposable
    {
    }

    /// <summary>Thrown when a service can't be registered or resolved.</summary>
    public class ContainerException : InvalidOperationException
    {
        public ContainerException(string message)
            : base(message)
        {
        }

        public ContainerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>The generic Resolve forms.</summary>
    public static class Resolver
    {
        public static T Resolve<T>(this IResolver resolver, IfUnresolved ifUnresolved = IfUnresolved.Throw)
            => (T)resolver.Resolve(typeof(T), ifUnresolved);

        public static T Resolve<T>(this IResolver resolver, object serviceKey, IfUnresolved ifUnresolved = IfUnresolved.Throw)
            => (T)resolver.Resolve(typeof(T), serviceKey, ifUnresolved, null);
    }
}
