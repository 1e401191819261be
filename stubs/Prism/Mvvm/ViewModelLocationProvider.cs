// Stands in for Prism.Core's ViewModelLocationProvider: finds and builds the view model of a view,
// from a registration or from the naming convention.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Prism.Mvvm
{
    /// <summary>Finds the view model of a view and sets it as the view's data context.</summary>
    public static class ViewModelLocationProvider
    {
        private static readonly Dictionary<string, Func<object>> factories = new Dictionary<string, Func<object>>();
        private static readonly Dictionary<string, Type> typeFactories = new Dictionary<string, Type>();

        private static Func<object, Type, object> defaultViewModelFactoryWithViewParameter;
        private static Func<Type, object> defaultViewModelFactory = Activator.CreateInstance;

        /// <summary>
        /// Prism's naming convention: "X.Views.NamePage" gives "X.ViewModels.NamePageViewModel"
        /// (a name ending in "View" gets "Model"), in the view's assembly.
        /// </summary>
        private static Func<Type, Type> defaultViewTypeToViewModelTypeResolver = viewType =>
        {
            var viewName = viewType.FullName.Replace(".Views.", ".ViewModels.");
            var suffix = viewName.EndsWith("View", StringComparison.Ordinal) ? "Model" : "ViewModel";
            var viewModelName = string.Format(CultureInfo.InvariantCulture, "{0}{1}, {2}", viewName, suffix, viewType.GetTypeInfo().Assembly.FullName);
            return Type.GetType(viewModelName);
        };

        public static void SetDefaultViewModelFactory(Func<Type, object> viewModelFactory)
            => defaultViewModelFactory = viewModelFactory;

        public static void SetDefaultViewModelFactory(Func<object, Type, object> viewModelFactory)
            => defaultViewModelFactoryWithViewParameter = viewModelFactory;

        public static void SetDefaultViewTypeToViewModelTypeResolver(Func<Type, Type> viewTypeToViewModelTypeResolver)
            => defaultViewTypeToViewModelTypeResolver = viewTypeToViewModelTypeResolver;

        /// <summary>Finds the view's view model, builds it and hands it to <paramref name="setDataContextCallback"/>.</summary>
        public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContextCallback)
        {
            var viewType = view.GetType();
            object viewModel = null;

            if (TryGet(factories, viewType.ToString(), out var factory))
            {
                viewModel = factory();
            }
            else
            {
                if (!TryGet(typeFactories, viewType.ToString(), out var viewModelType))
                {
                    viewModelType = defaultViewTypeToViewModelTypeResolver(viewType);
                }

                if (viewModelType == null)
                {
                    return;
                }

                viewModel = defaultViewModelFactoryWithViewParameter != null
                    ? defaultViewModelFactoryWithViewParameter(view, viewModelType)
                    : defaultViewModelFactory(viewModelType);
            }

            setDataContextCallback(view, viewModel);
        }

        public static void Register<T>(Func<object> factory) => Register(typeof(T).ToString(), factory);

        public static void Register(string viewTypeName, Func<object> factory)
        {
            lock (factories)
            {
                factories[viewTypeName] = factory;
            }
        }

        public static void Register<T, VM>() => Register(typeof(T).ToString(), typeof(VM));

        public static void Register(string viewTypeName, Type viewModelType)
        {
            lock (typeFactories)
            {
                typeFactories[viewTypeName] = viewModelType;
            }
        }

        private static bool TryGet<T>(Dictionary<string, T> map, string key, out T value)
        {
            lock (map)
            {
                return map.TryGetValue(key, out value);
            }
        }
    }
}
