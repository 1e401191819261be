// Stands in for Prism.Forms' navigation callbacks (INavigatedAware, INavigationAware, IInitialize,
// IInitializeAsync, IConfirmNavigation, IConfirmNavigationAsync, IDestructible), which the
// navigation service calls on pages and their view models.
using System.Threading.Tasks;

namespace Prism.Navigation
{
    /// <summary>Told when navigation leaves or reaches the page.</summary>
    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);

        void OnNavigatedTo(INavigationParameters parameters);
    }

    /// <summary>Told when navigation leaves or reaches the page.</summary>
    public interface INavigationAware : INavigatedAware
    {
    }

    /// <summary>Called once with the parameters, before the new page is shown.</summary>
    public interface IInitialize
    {
        void Initialize(INavigationParameters parameters);
    }

    /// <summary>Awaited once with the parameters, before the new page is shown.</summary>
    public interface IInitializeAsync
    {
        Task InitializeAsync(INavigationParameters parameters);
    }

    /// <summary>Asked whether navigation may leave the page.</summary>
    public interface IConfirmNavigation
    {
        bool CanNavigate(INavigationParameters parameters);
    }

    /// <summary>Asked whether navigation may leave the page.</summary>
    public interface IConfirmNavigationAsync
    {
        Task<bool> CanNavigateAsync(INavigationParameters parameters);
    }

    /// <summary>Told when its page is removed for good.</summary>
    public interface IDestructible
    {
        void Destroy();
    }
}
