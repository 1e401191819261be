// Stands in for DryIoc's Container: a registry of services that builds them through their
// constructors, keeps singletons, and resolves what Prism's DryIoc rules resolve without a
// registration (concrete types, IEnumerable<T>, Func<T>, Lazy<T>).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DryIoc
{
    /// <summary>
    /// The container. Every registration is kept; resolving a service takes the last one
    /// registered for it. Registrations may be added while services are already being resolved.
    /// </summary>
    public class Container : IContainer
    {
        private readonly object sync = new object();
        private readonly Dictionary<(Type, object), List<Registration>> registrations = new Dictionary<(Type, object), List<Registration>>();
        private readonly List<IDisposable> disposables = new List<IDisposable>();
        private bool disposed;

        /// <inheritdoc />
        public void Register(Type serviceType, Type implementationType, IReuse reuse = null, object serviceKey = null)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException(nameof(serviceType));
            }

            implementationType ??= serviceType;
            if (implementationType.IsAbstract && !implementationType.IsGenericTypeDefinition)
            {
                throw new ContainerException($"Unable to register abstract {implementationType} as implementation of {serviceType}.");
            }

            Add(serviceType, serviceKey, new Registration(implementationType, null, reuse ?? Reuse.Transient));
        }

        /// <inheritdoc />
        public void RegisterInstance(Type serviceType, object instance, object serviceKey = null)
        {
            Add(serviceType, serviceKey, new Registration(null, null, Reuse.Singleton) { Instance = instance, HasInstance = true });
        }

        /// <inheritdoc />
        public void RegisterDelegate(Type serviceType, Func<IResolver, object> factory, IReuse reuse = null, object serviceKey = null)
        {
            Add(serviceType, serviceKey, new Registration(null, factory ?? throw new ArgumentNullException(nameof(factory)), reuse ?? Reuse.Transient));
        }

        /// <inheritdoc />
        public object Resolve(Type serviceType, IfUnresolved ifUnresolved = IfUnresolved.Throw)
            => Resolve(serviceType, null, ifUnresolved, null);

        /// <inheritdoc />
        public object Resolve(Type serviceType, object serviceKey, IfUnresolved ifUnresolved, object[] args)
        {
            var context = new ResolveContext(args);
            if (TryResolve(serviceType, serviceKey, context, out var service))
            {
                return service;
            }

            if (ifUnresolved == IfUnresolved.Throw)
            {
                var key = serviceKey == null ? string.Empty : $" with key {serviceKey}";
                throw new ContainerException($"Unable to resolve {serviceType}{key}: {context.Failure ?? "no registration and no way to build it"}.");
            }

            return null;
        }

        /// <summary>
        /// Returns the service, or null when it can't be resolved (IServiceProvider's contract).
        /// </summary>
        public object GetService(Type serviceType) => Resolve(serviceType, null, IfUnresolved.ReturnDefault, null);

        /// <inheritdoc />
        public void Dispose()
        {
            List<IDisposable> toDispose;
            lock (sync)
            {
                if (disposed)
                {
                    return;
                }

                // The flag only turns a second Dispose into a no-op. Register and Resolve don't
                // check it here, unlike DryIoc, whose disposed container throws a
                // ContainerException on them.
                disposed = true;
                toDispose = disposables.ToList();
                disposables.Clear();
            }

            toDispose.Reverse();
            foreach (var disposable in toDispose)
            {
                disposable.Dispose();
            }
        }

        private void Add(Type serviceType, object serviceKey, Registration registration)
        {
            lock (sync)
            {
                if (!registrations.TryGetValue((serviceType, serviceKey), out var list))
                {
                    list = new List<Registration>();
                    registrations[(serviceType, serviceKey)] = list;
                }

                list.Add(registration);
            }
        }

        private Registration LastRegistration(Type serviceType, object serviceKey)
        {
            lock (sync)
            {
                return registrations.TryGetValue((serviceType, serviceKey), out var list) ? list[list.Count - 1] : null;
            }
        }

        private List<Registration> AllRegistrations(Type serviceType)
        {
            lock (sync)
            {
                return registrations.TryGetValue((serviceType, null), out var list) ? list.ToList() : new List<Registration>();
            }
        }

        private bool TryResolve(Type serviceType, object serviceKey, ResolveContext context, out object service)
        {
            service = null;

            if (serviceKey == null && context.TryGetArg(serviceType, out service))
            {
                return true;
            }

            var registration = LastRegistration(serviceType, serviceKey);
            if (registration != null)
            {
                return TryGetOrCreate(registration, serviceType, serviceType, context, out service);
            }

            if (serviceKey != null)
            {
                return false;
            }

            if (serviceType == typeof(IServiceProvider) || serviceType == typeof(IResolver) || serviceType == typeof(IContainer)
                || serviceType == typeof(IRegistrator) || serviceType == typeof(Container))
            {
                service = this;
                return true;
            }

            if (serviceType.IsGenericType)
            {
                var definition = serviceType.GetGenericTypeDefinition();
                var argument = serviceType.GetGenericArguments()[0];

                // IEnumerable<T> is the only collection built here, and only from the unkeyed
                // registrations of the item type. A requested array (T[]) is not resolved in this
                // stub: IsConcrete rejects arrays, so it ends unresolved. DryIoc fills T[] and its
                // other collection wrappers with the registered services.
                if (definition == typeof(IEnumerable<>))
                {
                    service = ResolveAll(argument, context);
                    return true;
                }

                // Only Func<T> with no parameters is matched here. Func<A, T> and longer forms
                // don't count as concrete delegates, so they end unresolved in this stub. DryIoc
                // resolves them too, passing the values given to the delegate as dependencies of
                // T.
                if (definition == typeof(Func<>))
                {
                    var resolve = typeof(Container).GetMethod(nameof(CreateFunc), BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(argument);
                    service = resolve.Invoke(this, new object[] { context.Args });
                    return true;
                }

                if (definition == typeof(Lazy<>))
                {
                    var resolve = typeof(Container).GetMethod(nameof(CreateLazy), BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(argument);
                    service = resolve.Invoke(this, new object[] { context.Args });
                    return true;
                }

                var openRegistration = LastRegistration(definition, null);
                if (openRegistration != null)
                {
                    return TryGetOrCreateClosed(openRegistration, serviceType, context, out service);
                }
            }

            if (IsConcrete(serviceType))
            {
                return TryConstruct(serviceType, context, out service);
            }

            return false;
        }

        private Func<T> CreateFunc<T>(object[] args) => () => (T)Resolve(typeof(T), null, IfUnresolved.Throw, args);

        private Lazy<T> CreateLazy<T>(object[] args) => new Lazy<T>(() => (T)Resolve(typeof(T), null, IfUnresolved.Throw, args));

        private object ResolveAll(Type itemType, ResolveContext context)
        {
            var items = new List<object>();
            foreach (var registration in AllRegistrations(itemType))
            {
                if (TryGetOrCreate(registration, itemType, itemType, context, out var item))
                {
                    items.Add(item);
                }
            }

            if (itemType.IsGenericType)
            {
                var definition = itemType.GetGenericTypeDefinition();
                foreach (var registration in AllRegistrations(definition))
                {
                    if (TryGetOrCreateClosed(registration, itemType, context, out var item))
                    {
                        items.Add(item);
                    }
                }
            }

            var array = Array.CreateInstance(itemType, items.Count);
            for (var i = 0; i < items.Count; i++)
            {
                array.SetValue(items[i], i);
            }

            return array;
        }

        private bool TryGetOrCreateClosed(Registration openRegistration, Type serviceType, ResolveContext context, out object service)
        {
            service = null;
            if (openRegistration.ImplementationType == null || !openRegistration.ImplementationType.IsGenericTypeDefinition)
            {
                return TryGetOrCreate(openRegistration, serviceType, serviceType, context, out service);
            }

            Type closedType;
            try
            {
                closedType = openRegistration.ImplementationType.MakeGenericType(serviceType.GetGenericArguments());
            }
            catch (ArgumentException)
            {
                return false;
            }

            var closed = openRegistration.GetClosed(closedType);
            return TryGetOrCreate(closed, serviceType, closedType, context, out service);
        }

        private bool TryGetOrCreate(Registration registration, Type serviceType, Type implementationType, ResolveContext context, out object service)
        {
            if (registration.HasInstance)
            {
                service = registration.Instance;
                return true;
            }

            if (registration.Reuse == Reuse.Singleton)
            {
                lock (registration)
                {
                    if (registration.HasInstance)
                    {
                        service = registration.Instance;
                        return true;
                    }

                    if (!TryCreate(registration, implementationType, context, out service))
                    {
                        return false;
                    }

                    registration.Instance = service;
                    registration.HasInstance = true;
                    if (service is IDisposable disposable && service != this)
                    {
                        lock (sync)
                        {
                            disposables.Add(disposable);
                        }
                    }

                    return true;
                }
            }

            return TryCreate(registration, implementationType, context, out service);
        }

        private bool TryCreate(Registration registration, Type implementationType, ResolveContext context, out object service)
        {
            if (registration.Factory != null)
            {
                service = registration.Factory(new ArgsResolver(this, context.Args));
                return true;
            }

            return TryConstruct(registration.ImplementationType ?? implementationType, context, out service);
        }

        private bool TryConstruct(Type implementationType, ResolveContext context, out object service)
        {
            service = null;
            if (!context.Enter(implementationType))
            {
                context.Failure = $"a dependency cycle through {implementationType}";
                return false;
            }

            try
            {
                var constructors = implementationType.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                    .OrderByDescending(c => c.GetParameters().Length)
                    .ToList();
                if (constructors.Count == 0)
                {
                    context.Failure = $"{implementationType} has no public constructor";
                    return false;
                }

                var constructor = constructors.FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p, context))) ?? constructors[constructors.Count - 1];
                var parameters = constructor.GetParameters();
                var values = new object[parameters.Length];
                for (var i = 0; i < parameters.Length; i++)
                {
                    var parameter = parameters[i];
                    if (TryResolve(parameter.ParameterType, null, context, out var value))
                    {
                        values[i] = value;
                    }
                    else if (parameter.HasDefaultValue)
                    {
                        values[i] = parameter.DefaultValue;
                    }
                    else
                    {
                        context.Failure ??= $"parameter '{parameter.Name}' of type {parameter.ParameterType} of {implementationType} can't be resolved";
                        return false;
                    }
                }

                try
                {
                    service = constructor.Invoke(values);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    throw new ContainerException($"Creating {implementationType} failed: {e.InnerException.Message}", e.InnerException);
                }

                return true;
            }
            finally
            {
                context.Leave(implementationType);
            }
        }

        private bool CanResolve(ParameterInfo parameter, ResolveContext context)
        {
            var type = parameter.ParameterType;
            if (parameter.HasDefaultValue || context.HasArg(type) || LastRegistration(type, null) != null)
            {
                return true;
            }

            if (type == typeof(IServiceProvider) || type == typeof(IResolver) || type == typeof(IContainer) || type == typeof(IRegistrator))
            {
                return true;
            }

            if (type.IsGenericType)
            {
                var definition = type.GetGenericTypeDefinition();
                if (definition == typeof(IEnumerable<>) || definition == typeof(Func<>) || definition == typeof(Lazy<>)
                    || LastRegistration(definition, null) != null)
                {
                    return true;
                }
            }

            return IsConcrete(type) && !context.IsEntered(type);
        }

        private static bool IsConcrete(Type type)
            => type.IsClass && !type.IsAbstract && !type.IsGenericTypeDefinition && type != typeof(string)
                && !typeof(Delegate).IsAssignableFrom(type) && !type.IsArray
                && type.GetConstructors(BindingFlags.Public | BindingFlags.Instance).Length > 0;

        private sealed class Registration
        {
            private readonly Dictionary<Type, Registration> closed = new Dictionary<Type, Registration>();

            public Registration(Type implementationType, Func<IResolver, object> factory, IReuse reuse)
            {
                ImplementationType = implementationType;
                Factory = factory;
                Reuse = reuse;
            }

            public Type ImplementationType { get; }

            public Func<IResolver, object> Factory { get; }

            public IReuse Reuse { get; }

            public object Instance { get; set; }

            public bool HasInstance { get; set; }

            /// <summary>
            /// The registration of one closed form of an open generic implementation, kept so that
            /// a singleton stays one instance per closed type.
            /// </summary>
            public Registration GetClosed(Type closedType)
            {
                lock (closed)
                {
                    if (!closed.TryGetValue(closedType, out var registration))
                    {
                        registration = new Registration(closedType, null, Reuse);
                        closed[closedType] = registration;
                    }

                    return registration;
                }
            }
        }

        /// <summary>
        /// One call of Resolve: the arguments given to it (used for the service and all its
        /// dependencies) and the types being built, to stop on a dependency cycle.
        /// </summary>
        private sealed class ResolveContext
        {
            private readonly HashSet<Type> building = new HashSet<Type>();

            public ResolveContext(object[] args)
            {
                Args = args;
            }

            public object[] Args { get; }

            public string Failure { get; set; }

            public bool Enter(Type type) => building.Add(type);

            public void Leave(Type type) => building.Remove(type);

            public bool IsEntered(Type type) => building.Contains(type);

            public bool HasArg(Type type) => TryGetArg(type, out _);

            public bool TryGetArg(Type type, out object value)
            {
                value = null;
                if (Args == null)
                {
                    return false;
                }

                foreach (var arg in Args)
                {
                    if (arg != null && arg.GetType() == type)
                    {
                        value = arg;
                        return true;
                    }
                }

                foreach (var arg in Args)
                {
                    if (arg != null && type != typeof(object) && type.IsInstanceOfType(arg))
                    {
                        value = arg;
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// The resolver handed to a factory delegate: it carries the arguments of the resolve call
        /// in progress on to what the delegate resolves.
        /// </summary>
        private sealed class ArgsResolver : IResolver
        {
            private readonly Container container;
            private readonly object[] args;

            public ArgsResolver(Container container, object[] args)
            {
                this.container = container;
                this.args = args;
            }

            public object GetService(Type serviceType) => container.Resolve(serviceType, null, IfUnresolved.ReturnDefault, args);

            public object Resolve(Type serviceType, IfUnresolved ifUnresolved = IfUnresolved.Throw)
                => container.Resolve(serviceType, null, ifUnresolved, args);

            public object Resolve(Type serviceType, object serviceKey, IfUnresolved ifUnresolved, object[] resolveArgs)
                => container.Resolve(serviceType, serviceKey, ifUnresolved, resolveArgs ?? args);
        }
    }
}
