// Stands in for Prism.Forms' SelectTabAsync: selects a tab of the tabbed page that holds the
// navigation service's page.
using System;
using System.Threading.Tasks;
using Prism.Common;
using Xamarin.Forms;

namespace Prism.Navigation.TabbedPages
{
    /// <summary>Tab selection through the navigation service.</summary>
    public static class TabbedPageNavigationExtensions
    {
        /// <summary>
        /// Selects the tab registered as <paramref name="name"/> in the tabbed page around the
        /// service's page (or around the current page), calling OnNavigatedFrom on the tab left
        /// and OnNavigatedTo on the tab selected.
        /// </summary>
        public static async Task<INavigationResult> SelectTabAsync(this INavigationService navigationService, string name, INavigationParameters parameters = null)
        {
            try
            {
                var currentPage = (navigationService as PageNavigationService)?.GetCurrentPage()
                    ?? (navigationService as IPageAware)?.Page
                    ?? PageUtilities.GetCurrentPage(Application.Current.MainPage);

                var tabParameters = PageNavigationService.CreateSegmentParameters(name, parameters, NavigationMode.New);
                if (!await PageUtilities.CanNavigateAsync(currentPage, tabParameters).ConfigureAwait(true))
                {
                    throw new NavigationException(NavigationException.IConfirmNavigationReturnedFalse, currentPage);
                }

                var tabbedPage = FindTabbedPage(currentPage)
                    ?? throw new NavigationException("No parent TabbedPage could be found", currentPage);
                var target = PageNavigationService.FindTab(tabbedPage, name)
                    ?? throw new NavigationException($"No tab has been registered for '{name}'", currentPage);

                var leftTab = PageUtilities.GetOnNavigatedToTargetFromChild(tabbedPage.CurrentPage);
                tabbedPage.CurrentPage = target;
                PageUtilities.OnNavigatedFrom(leftTab, tabParameters);
                PageUtilities.OnNavigatedTo(target, tabParameters);
                return new NavigationResult { Success = true };
            }
            catch (Exception e)
            {
                return new NavigationResult { Exception = e };
            }
        }

        private static TabbedPage FindTabbedPage(Element element)
        {
            for (var current = element; current != null; current = current.Parent)
            {
                if (current is TabbedPage tabbedPage)
                {
                    return tabbedPage;
                }
            }

            return null;
        }
    }
}
