// Stands in for Prism.Forms' INavigationService, the page-aware platform navigation service
// interface, and the INavigationService extension methods (NavigateAsync / GoBackAsync with
// modal and animation options, GoBackToRootAsync).
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>Navigates between pages by registered name.</summary>
    public interface INavigationService
    {
        Task<INavigationResult> GoBackAsync();

        Task<INavigationResult> GoBackAsync(INavigationParameters parameters);

        Task<INavigationResult> NavigateAsync(Uri uri);

        Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters);

        Task<INavigationResult> NavigateAsync(string name);

        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);
    }

    /// <summary>The navigation service's full forms, with modal and animation options.</summary>
    public interface IPlatformNavigationService : INavigationService
    {
        Task<INavigationResult> GoBackAsync(INavigationParameters parameters, bool? useModalNavigation, bool animated);

        Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters);

        Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters, bool? useModalNavigation, bool animated);

        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated);
    }

    /// <summary>An object bound to the page it belongs to.</summary>
    public interface IPageAware
    {
        Page Page { get; set; }
    }

    /// <summary>The navigation forms with modal and animation options.</summary>
    public static class INavigationServiceExtensions
    {
        public static Task<INavigationResult> GoBackAsync(this INavigationService navigationService, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
            => AsPlatform(navigationService).GoBackAsync(parameters, useModalNavigation, animated);

        public static Task<INavigationResult> GoBackToRootAsync(this INavigationService navigationService, INavigationParameters parameters = null)
            => AsPlatform(navigationService).GoBackToRootAsync(parameters);

        public static Task<INavigationResult> NavigateAsync(this INavigationService navigationService, string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
            => AsPlatform(navigationService).NavigateAsync(name, parameters, useModalNavigation, animated);

        public static Task<INavigationResult> NavigateAsync(this INavigationService navigationService, Uri uri, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
            => AsPlatform(navigationService).NavigateAsync(uri, parameters, useModalNavigation, animated);

        /// <summary>
        /// A service that is not an IPlatformNavigationService throws NotSupportedException in this
        /// stub; Prism casts the service directly, so there the same call fails with an
        /// InvalidCastException.
        /// </summary>
        private static IPlatformNavigationService AsPlatform(INavigationService navigationService)
            => navigationService as IPlatformNavigationService
                ?? throw new NotSupportedException($"{navigationService?.GetType()} does not support these navigation options.");
    }
}
