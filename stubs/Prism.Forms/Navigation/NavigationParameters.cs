// Stands in for Prism.Forms' navigation parameters (INavigationParameters, NavigationParameters),
// the navigation mode Prism adds to them, and GetNavigationMode.
using System;
using Prism.Common;

namespace Prism.Navigation
{
    /// <summary>The parameters handed to the pages of a navigation.</summary>
    public interface INavigationParameters : System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>>
    {
        object this[string key] { get; }

        void Add(string key, object value);

        bool ContainsKey(string key);

        T GetValue<T>(string key);

        bool TryGetValue<T>(string key, out T value);
    }

    /// <summary>The values that the navigation service adds for itself (the navigation mode).</summary>
    public interface INavigationParametersInternal
    {
        void Add(string key, object value);

        bool ContainsKey(string key);

        T GetValue<T>(string key);
    }

    /// <summary>How a page was reached.</summary>
    public enum NavigationMode
    {
        Back,
        New,
        Forward,
        Refresh,
    }

    /// <summary>Navigation parameters, from code or from the query of a navigation URI.</summary>
    public class NavigationParameters : ParametersBase, INavigationParameters, INavigationParametersInternal
    {
        private readonly System.Collections.Generic.Dictionary<string, object> internalParameters = new System.Collections.Generic.Dictionary<string, object>();

        public NavigationParameters()
        {
        }

        public NavigationParameters(string query)
            : base(query)
        {
        }

        void INavigationParametersInternal.Add(string key, object value) => internalParameters[key] = value;

        bool INavigationParametersInternal.ContainsKey(string key) => internalParameters.ContainsKey(key);

        T INavigationParametersInternal.GetValue<T>(string key) => internalParameters.TryGetValue(key, out var value) ? (T)value : default;
    }

    /// <summary>Reads what the navigation service added to the parameters.</summary>
    public static class INavigationParametersExtensions
    {
        internal const string NavigationModeKey = "__NavigationMode";

        /// <summary>How the page receiving the parameters was reached.</summary>
        public static NavigationMode GetNavigationMode(this INavigationParameters parameters)
        {
            if (parameters is INavigationParametersInternal internalParameters && internalParameters.ContainsKey(NavigationModeKey))
            {
                return internalParameters.GetValue<NavigationMode>(NavigationModeKey);
            }

            throw new ArgumentNullException(nameof(parameters), "The navigation mode is not available on these parameters.");
        }
    }
}
