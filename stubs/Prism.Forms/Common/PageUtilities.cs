// Stands in for Prism.Forms' PageUtilities: finds the current page, and calls the navigation
// callbacks on a page and its view model (and on the current child of a tabbed or navigation page).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Common
{
    /// <summary>Helpers over pages and their view models.</summary>
    public static class PageUtilities
    {
        /// <summary>
        /// The page the user sees: the top modal page, or the main page, followed down through
        /// the current page of tabbed, carousel, navigation and flyout pages.
        /// </summary>
        public static Page GetCurrentPage(Page mainPage)
        {
            if (mainPage == null)
            {
                return null;
            }

            var page = mainPage.Navigation.ModalStack.LastOrDefault() ?? mainPage;
            return GetOnNavigatedToTargetFromChild(page);
        }

        /// <summary>Follows a container page down to the page that is shown.</summary>
        public static Page GetOnNavigatedToTargetFromChild(Page target)
        {
            Page child = target switch
            {
                FlyoutPage flyout => flyout.Detail,
                TabbedPage tabbed => tabbed.CurrentPage,
                CarouselPage carousel => carousel.CurrentPage,
                NavigationPage navigation => navigation.CurrentPage,
                _ => null,
            };

            return child == null || child == target ? target : GetOnNavigatedToTargetFromChild(child);
        }

        /// <summary>Calls the action on the view if it is a <typeparamref name="T"/>, and on its binding context if that is.</summary>
        public static void InvokeViewAndViewModelAction<T>(object view, Action<T> action) where T : class
        {
            if (view is T viewAsT)
            {
                action(viewAsT);
            }

            if (view is BindableObject bindable && bindable.BindingContext is T viewModel && !ReferenceEquals(viewModel, view))
            {
                action(viewModel);
            }
        }

        /// <summary>Awaits the action on the view and on its binding context.</summary>
        public static async Task InvokeViewAndViewModelActionAsync<T>(object view, Func<T, Task> action) where T : class
        {
            if (view is T viewAsT)
            {
                await action(viewAsT).ConfigureAwait(true);
            }

            if (view is BindableObject bindable && bindable.BindingContext is T viewModel && !ReferenceEquals(viewModel, view))
            {
                await action(viewModel).ConfigureAwait(true);
            }
        }

        /// <summary>Whether navigation may leave the page (IConfirmNavigation(Async) on the page, its view model and its shown child).</summary>
        public static async Task<bool> CanNavigateAsync(object page, INavigationParameters parameters)
        {
            if (page == null)
            {
                return true;
            }

            var canNavigate = true;
            InvokeViewAndViewModelAction<IConfirmNavigation>(page, v => canNavigate &= v.CanNavigate(parameters));
            if (!canNavigate)
            {
                return false;
            }

            await InvokeViewAndViewModelActionAsync<IConfirmNavigationAsync>(page, async v => canNavigate &= await v.CanNavigateAsync(parameters).ConfigureAwait(true)).ConfigureAwait(true);
            if (!canNavigate)
            {
                return false;
            }

            var child = page is Page p ? GetOnNavigatedToTargetFromChild(p) : null;
            return child == null || child == page || await CanNavigateAsync(child, parameters).ConfigureAwait(true);
        }

        /// <summary>IInitialize then IInitializeAsync on the page, its view model and every child of a tabbed or carousel page.</summary>
        public static async Task OnInitializedAsync(Page page, INavigationParameters parameters)
        {
            if (page == null)
            {
                return;
            }

            InvokeViewAndViewModelAction<IInitialize>(page, v => v.Initialize(parameters));
            await InvokeViewAndViewModelActionAsync<IInitializeAsync>(page, v => v.InitializeAsync(parameters)).ConfigureAwait(true);

            foreach (var child in ChildPages(page))
            {
                await OnInitializedAsync(child, parameters).ConfigureAwait(true);
            }
        }

        /// <summary>OnNavigatedFrom on the page, its view model and its shown child.</summary>
        public static void OnNavigatedFrom(object page, INavigationParameters parameters)
        {
            if (page == null)
            {
                return;
            }

            InvokeViewAndViewModelAction<INavigatedAware>(page, v => v.OnNavigatedFrom(parameters));
            var child = page is Page p ? GetOnNavigatedToTargetFromChild(p) : null;
            if (child != null && child != page)
            {
                OnNavigatedFrom(child, parameters);
            }
        }

        /// <summary>OnNavigatedTo on the page, its view model and its shown child.</summary>
        public static void OnNavigatedTo(object page, INavigationParameters parameters)
        {
            if (page == null)
            {
                return;
            }

            InvokeViewAndViewModelAction<INavigatedAware>(page, v => v.OnNavigatedTo(parameters));
            var child = page is Page p ? GetOnNavigatedToTargetFromChild(p) : null;
            if (child != null && child != page)
            {
                OnNavigatedTo(child, parameters);
            }
        }

        /// <summary>Destroys the page: its children first, then IDestructible on page and view model; the binding context is cleared.</summary>
        public static void DestroyPage(Page page)
        {
            if (page == null)
            {
                return;
            }

            foreach (var child in ChildPages(page).Reverse())
            {
                DestroyPage(child);
            }

            InvokeViewAndViewModelAction<IDestructible>(page, v => v.Destroy());
            page.Behaviors?.Clear();
            page.BindingContext = null;
        }

        /// <summary>Destroys the modal pages (top first), then the main page.</summary>
        public static void DestroyWithModalStack(Page mainPage, IList<Page> modalStack)
        {
            foreach (var modal in (modalStack ?? Array.Empty<Page>()).Reverse())
            {
                DestroyPage(modal);
            }

            DestroyPage(mainPage);
        }

        /// <summary>The navigation page the page sits in directly, if any.</summary>
        public static NavigationPage GetNavigationPageParent(Page page)
            => page?.Parent as NavigationPage;

        private static IEnumerable<Page> ChildPages(Page page) => page switch
        {
            TabbedPage tabbed => tabbed.Children.ToList(),
            CarouselPage carousel => carousel.Children.Cast<Page>().ToList(),
            NavigationPage navigation => navigation.Navigation.NavigationStack.ToList(),
            FlyoutPage flyout => new[] { flyout.Flyout, flyout.Detail }.Where(p => p != null).ToList(),
            _ => Enumerable.Empty<Page>(),
        };
    }
}
