// Stands in for Prism.Forms' PageNavigationRegistry: the page type behind each navigation name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Navigation
{
    internal static class PageNavigationRegistry
    {
        private static readonly Dictionary<string, Type> pages = new Dictionary<string, Type>(StringComparer.Ordinal);

        public static void Register(string name, Type pageType)
        {
            lock (pages)
            {
                pages[name] = pageType;
            }
        }

        public static Type GetPageType(string name)
        {
            lock (pages)
            {
                return pages.TryGetValue(name, out var type) ? type : null;
            }
        }

        /// <summary>The name the page type was registered under (the last one), or its type name.</summary>
        public static string GetName(Type pageType)
        {
            lock (pages)
            {
                return pages.LastOrDefault(p => p.Value == pageType).Key ?? pageType.Name;
            }
        }
    }
}
