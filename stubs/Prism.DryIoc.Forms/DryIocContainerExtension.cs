// Stands in for Prism.DryIoc's DryIocContainerExtension: Prism's container interfaces over a
// DryIoc container.
using System;
using System.Linq;
using DryIoc;
using Prism.Ioc;

namespace Prism.DryIoc
{
    /// <summary>Prism's registry and provider over a DryIoc container.</summary>
    public class DryIocContainerExtension : IContainerExtension<IContainer>
    {
        /// <summary>
        /// This stub builds the container with DryIoc's default rules, unlike Prism, whose
        /// parameterless constructor passes its own rules (among them resolving unregistered
        /// concrete types and letting a later registration of a service replace an earlier one).
        /// </summary>
        public DryIocContainerExtension()
            : this(new Container())
        {
        }

        public DryIocContainerExtension(IContainer container)
        {
            Instance = container ?? throw new ArgumentNullException(nameof(container));
            Instance.RegisterInstance(typeof(IContainerExtension), this);
            Instance.RegisterInstance(typeof(IContainerProvider), this);
            Instance.RegisterInstance(typeof(IContainerRegistry), this);
        }

        /// <summary>The DryIoc container.</summary>
        public IContainer Instance { get; }

        public void FinalizeExtension()
        {
        }

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            Instance.RegisterInstance(type, instance);
            return this;
        }

        public IContainerRegistry RegisterInstance(Type type, object instance, string name)
        {
            Instance.RegisterInstance(type, instance, name);
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            Instance.Register(from, to, Reuse.Singleton);
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to, string name)
        {
            Instance.Register(from, to, Reuse.Singleton, name);
            return this;
        }

        public IContainerRegistry Register(Type from, Type to)
        {
            Instance.Register(from, to, Reuse.Transient);
            return this;
        }

        public IContainerRegistry Register(Type from, Type to, string name)
        {
            Instance.Register(from, to, Reuse.Transient, name);
            return this;
        }

        public IContainerRegistry Register(Type type, Func<IContainerProvider, object> factoryMethod)
        {
            Instance.RegisterDelegate(type, resolver => factoryMethod(this), Reuse.Transient);
            return this;
        }

        public object Resolve(Type type) => Resolve(type, Array.Empty<(Type, object)>());

        public object Resolve(Type type, string name)
        {
            try
            {
                return Instance.Resolve(type, name, IfUnresolved.Throw, null);
            }
            catch (Exception e)
            {
                throw new ContainerResolutionException(type, e);
            }
        }

        public object Resolve(Type type, params (Type Type, object Instance)[] parameters)
        {
            try
            {
                var args = parameters?.Select(p => p.Instance).ToArray();
                return Instance.Resolve(type, null, IfUnresolved.Throw, args == null || args.Length == 0 ? null : args);
            }
            catch (Exception e)
            {
                throw new ContainerResolutionException(type, e);
            }
        }
    }
}
