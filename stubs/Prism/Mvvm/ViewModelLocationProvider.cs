// Stands in for Prism.Core's ViewModelLocationProvider: finds and builds the view model of a view,
// from a registration or from Prism's naming convention.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Prism.Mvvm
{
    /// <summary>Finds the view model of a view and sets it as the view's data context.</summary>
    public static class ViewModelLocationProvider
    {
        private static readonly Dictionary<string, Type> typeFactories = new Dictionary<string, Type>();

        private static Func<object, Type, object> defaultViewModelFactory = (view, type) => Activator.CreateInstance(type);

        /// <summary>Builds the view model of the view (given for its navigation service).</summary>
        public static void SetDefaultViewModelFactory(Func<object, Type, object> viewModelFactory)
            => defaultViewModelFactory = viewModelFactory;

        /// <summary>
        /// Finds the view's view model (registered, or by convention: "X.Views.NamePage" gives
        /// "X.ViewModels.NamePageViewModel", a name ending in "View" gets "Model", in the view's
        /// assembly), builds it and hands it to <paramref name="setDataContextCallback"/>.
        /// </summary>
        public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContextCallback)
        {
            var viewType = view.GetType();
            Type viewModelType;
            lock (typeFactories)
            {
                typeFactories.TryGetValue(viewType.ToString(), out viewModelType);
            }

            if (viewModelType == null)
            {
                var viewName = viewType.FullName.Replace(".Views.", ".ViewModels.");
                var suffix = viewName.EndsWith("View", StringComparison.Ordinal) ? "Model" : "ViewModel";
                viewModelType = Type.GetType(string.Format(CultureInfo.InvariantCulture, "{0}{1}, {2}", viewName, suffix, viewType.GetTypeInfo().Assembly.FullName));
            }

            if (viewModelType == null)
            {
                return;
            }

            setDataContextCallback(view, defaultViewModelFactory(view, viewModelType));
        }

        public static void Register<T, VM>() => Register(typeof(T).ToString(), typeof(VM));

        public static void Register(string viewTypeName, Type viewModelType)
        {
            lock (typeFactories)
            {
                typeFactories[viewTypeName] = viewModelType;
            }
        }
    }
}
