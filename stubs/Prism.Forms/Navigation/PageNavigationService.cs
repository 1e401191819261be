// Stands in for Prism.Forms' PageNavigationService: navigation by registered page name over
// Forms' own navigation (MainPage, modal stack, NavigationPage stack), with relative ("A",
// "../A"), absolute ("/A/B") and query ("A?x=1") URIs, and the Prism callbacks on pages and view
// models (IConfirmNavigation, IInitialize(Async), INavigatedAware, IDestructible, IActiveAware,
// IPageLifecycleAware).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.AppModel;
using Prism.Common;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>Who moves between pages right now: the navigation service, or the device (system back).</summary>
    public enum PageNavigationSource
    {
        NavigationService,
        Device,
    }

    /// <summary>
    /// The navigation service. One is made for each page the service creates (and handed to that
    /// page's view model): relative navigation starts from that page. Without a page it starts from
    /// the page on top of the application.
    /// </summary>
    public class PageNavigationService : IPlatformNavigationService, IPageAware
    {
        internal const string SelectedTabKey = "selectedTab";
        private const string RemovePageSegment = "..";

        private readonly IContainerProvider container;

        public PageNavigationService(IContainerProvider container)
        {
            this.container = container ?? throw new ArgumentNullException(nameof(container));
        }

        /// <summary>Device while no navigation of the service is under way.</summary>
        public static PageNavigationSource NavigationSource { get; protected set; } = PageNavigationSource.Device;

        /// <summary>The page this service belongs to; null for the application's service.</summary>
        public Page Page { get; set; }

        public Task<INavigationResult> GoBackAsync() => GoBackAsync(null, null, true);

        public Task<INavigationResult> GoBackAsync(INavigationParameters parameters) => GoBackAsync(parameters, null, true);

        public Task<INavigationResult> NavigateAsync(Uri uri) => NavigateAsync(uri, null, null, true);

        public Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters) => NavigateAsync(uri, parameters, null, true);

        public Task<INavigationResult> NavigateAsync(string name) => NavigateAsync(name, null, null, true);

        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters) => NavigateAsync(name, parameters, null, true);

        public Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            // An absolute URI navigates from the root, whatever its scheme and host.
            var path = uri.IsAbsoluteUri ? uri.PathAndQuery : uri.OriginalString;
            return NavigateAsync(path, parameters, useModalNavigation, animated);
        }

        public async Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            var result = new NavigationResult();
            try
            {
                NavigationSource = PageNavigationSource.NavigationService;
                if (string.IsNullOrWhiteSpace(name))
                {
                    throw new ArgumentNullException(nameof(name));
                }

                var segments = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
                if (name.StartsWith("/", StringComparison.Ordinal))
                {
                    await NavigateFromRootAsync(segments, parameters, useModalNavigation, animated).ConfigureAwait(true);
                }
                else
                {
                    await NavigateFromAsync(GetCurrentPage(), segments, parameters, useModalNavigation, animated).ConfigureAwait(true);
                }

                result.Success = true;
            }
            catch (Exception e)
            {
                Report($"NavigateAsync(\"{name}\")", e);
                result.Exception = e;
            }
            finally
            {
                NavigationSource = PageNavigationSource.Device;
            }

            return result;
        }

        public async Task<INavigationResult> GoBackAsync(INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            var result = new NavigationResult();
            try
            {
                NavigationSource = PageNavigationSource.NavigationService;
                await GoBackInternalAsync(parameters, useModalNavigation, animated).ConfigureAwait(true);
                result.Success = true;
            }
            catch (Exception e)
            {
                Report("GoBackAsync", e);
                result.Exception = e;
            }
            finally
            {
                NavigationSource = PageNavigationSource.Device;
            }

            return result;
        }

        /// <summary>Pops every page above the root: the whole modal stack, or the navigation page's stack.</summary>
        public async Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters)
        {
            var result = new NavigationResult();
            try
            {
                NavigationSource = PageNavigationSource.NavigationService;
                var page = GetCurrentPage();
                var segmentParameters = CreateSegmentParameters(null, parameters, NavigationMode.Back);
                if (!await PageUtilities.CanNavigateAsync(page, segmentParameters).ConfigureAwait(true))
                {
                    throw new NavigationException(NavigationException.IConfirmNavigationReturnedFalse, page);
                }

                var mainPage = Application.Current.MainPage;
                var removed = new List<Page>();
                Page target;
                var navigationPage = page as NavigationPage ?? PageUtilities.GetNavigationPageParent(page);
                if (navigationPage != null && navigationPage.Navigation.NavigationStack.Count > 1)
                {
                    removed.AddRange(navigationPage.Navigation.NavigationStack.Skip(1));
                    await navigationPage.PopToRootAsync(false).ConfigureAwait(true);
                    target = navigationPage.RootPage;
                }
                else
                {
                    // With no navigation stack deeper than one page, this stub pops the whole
                    // modal stack instead; Prism's GoBackToRootAsync only pops the current page's
                    // navigation stack to its root.
                    while (mainPage.Navigation.ModalStack.Count > 0)
                    {
                        removed.Add(await mainPage.Navigation.PopModalAsync(false).ConfigureAwait(true));
                    }

                    target = PageUtilities.GetOnNavigatedToTargetFromChild(mainPage);
                }

                PageUtilities.OnNavigatedFrom(page, segmentParameters);
                PageUtilities.OnNavigatedTo(target, segmentParameters);
                foreach (var removedPage in removed.AsEnumerable().Reverse())
                {
                    PageUtilities.DestroyPage(removedPage);
                }

                result.Success = true;
            }
            catch (Exception e)
            {
                Report("GoBackToRootAsync", e);
                result.Exception = e;
            }
            finally
            {
                NavigationSource = PageNavigationSource.Device;
            }

            return result;
        }

        /// <summary>The page relative navigation starts from.</summary>
        protected internal Page GetCurrentPage() => Page ?? PageUtilities.GetCurrentPage(Application.Current?.MainPage);

        /// <summary>The parameters of one segment: its query, then the given parameters, and the navigation mode.</summary>
        internal static INavigationParameters CreateSegmentParameters(string segment, INavigationParameters parameters, NavigationMode mode)
        {
            var query = segment != null && segment.IndexOf('?') >= 0 ? segment.Substring(segment.IndexOf('?') + 1) : null;
            var segmentParameters = new NavigationParameters(query);
            if (parameters != null)
            {
                foreach (var parameter in parameters)
                {
                    segmentParameters.Add(parameter.Key, parameter.Value);
                }
            }

            ((INavigationParametersInternal)segmentParameters).Add(INavigationParametersExtensions.NavigationModeKey, mode);
            return segmentParameters;
        }

        internal static string GetSegmentName(string segment)
        {
            var query = segment.IndexOf('?');
            return query < 0 ? segment : segment.Substring(0, query);
        }

        /// <summary>Tells the page and its view model whether their view is the active one.</summary>
        internal static void SetIsActive(Page page, bool isActive)
        {
            if (page == null)
            {
                return;
            }

            PageUtilities.InvokeViewAndViewModelAction<IActiveAware>(page, aware => aware.IsActive = isActive);
            if (page is NavigationPage navigationPage && navigationPage.CurrentPage != null)
            {
                SetIsActive(navigationPage.CurrentPage, isActive);
            }
        }

        /// <summary>
        /// This stub writes each failure, with its inner messages, to standard error; Prism itself
        /// only hands the exception back in the result's Exception.
        /// </summary>
        private static void Report(string operation, Exception e)
        {
            var message = e.Message;
            for (var inner = e.InnerException; inner != null; inner = inner.InnerException)
            {
                message += " -> " + inner.Message;
            }

            Console.Error.WriteLine($"Prism: {operation} failed: {message}");
        }

        private async Task GoBackInternalAsync(INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            var page = GetCurrentPage();
            var segmentParameters = CreateSegmentParameters(null, parameters, NavigationMode.Back);
            if (!await PageUtilities.CanNavigateAsync(page, segmentParameters).ConfigureAwait(true))
            {
                throw new NavigationException(NavigationException.IConfirmNavigationReturnedFalse, page);
            }

            var useModal = UseModalGoBack(page, useModalNavigation);
            var previousPage = GetPreviousPage(page, useModal)
                ?? throw new NavigationException(NavigationException.CannotPopApplicationMainPage, page);

            var poppedPage = useModal
                ? await page.Navigation.PopModalAsync(animated).ConfigureAwait(true)
                : await (page as NavigationPage ?? PageUtilities.GetNavigationPageParent(page)).PopAsync(animated).ConfigureAwait(true);

            if (poppedPage == null)
            {
                throw new NavigationException(NavigationException.CannotPopApplicationMainPage, page);
            }

            PageUtilities.OnNavigatedFrom(page, segmentParameters);
            PageUtilities.OnNavigatedTo(previousPage, segmentParameters);
            PageUtilities.DestroyPage(poppedPage);
        }

        private static bool UseModalGoBack(Page page, bool? useModalNavigation)
        {
            if (useModalNavigation.HasValue)
            {
                return useModalNavigation.Value;
            }

            var navigationPage = page as NavigationPage ?? PageUtilities.GetNavigationPageParent(page);
            return navigationPage == null || navigationPage.Navigation.NavigationStack.Count < 2;
        }

        private static Page GetPreviousPage(Page page, bool useModal)
        {
            if (useModal)
            {
                var mainPage = Application.Current.MainPage;
                var modalStack = mainPage.Navigation.ModalStack;
                if (modalStack.Count == 0)
                {
                    return null;
                }

                var below = modalStack.Count > 1 ? modalStack[modalStack.Count - 2] : mainPage;
                return PageUtilities.GetOnNavigatedToTargetFromChild(below);
            }

            var stack = (page as NavigationPage ?? PageUtilities.GetNavigationPageParent(page))?.Navigation.NavigationStack;
            return stack == null || stack.Count < 2 ? null : stack[stack.Count - 2];
        }

        private async Task NavigateFromRootAsync(string[] segments, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            if (segments.Length == 0)
            {
                throw new ArgumentException("The navigation URI names no page.");
            }

            var application = Application.Current;
            var oldMainPage = application.MainPage;
            var oldModalStack = oldMainPage?.Navigation.ModalStack.ToList() ?? new List<Page>();
            var fromPage = PageUtilities.GetCurrentPage(oldMainPage);

            var segmentParameters = CreateSegmentParameters(segments[0], parameters, NavigationMode.New);
            var page = CreatePageFromSegment(segments[0], segmentParameters);
            if (!await PageUtilities.CanNavigateAsync(fromPage, segmentParameters).ConfigureAwait(true))
            {
                throw new NavigationException(NavigationException.IConfirmNavigationReturnedFalse, page);
            }

            await PageUtilities.OnInitializedAsync(page, segmentParameters).ConfigureAwait(true);

            // The old stack goes with the old main page.
            while (oldMainPage != null && oldMainPage.Navigation.ModalStack.Count > 0)
            {
                await oldMainPage.Navigation.PopModalAsync(false).ConfigureAwait(true);
            }

            application.MainPage = page;
            PageUtilities.OnNavigatedFrom(fromPage, segmentParameters);
            PageUtilities.OnNavigatedTo(page, segmentParameters);
            if (oldMainPage != null && oldMainPage != page)
            {
                PageUtilities.DestroyWithModalStack(oldMainPage, oldModalStack);
            }

            if (segments.Length > 1)
            {
                await NavigateFromAsync(PageUtilities.GetOnNavigatedToTargetFromChild(page), segments.Skip(1).ToArray(), parameters, useModalNavigation, animated).ConfigureAwait(true);
            }
        }

        private async Task NavigateFromAsync(Page currentPage, string[] segments, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            var index = 0;
            var removeCount = 0;
            while (index < segments.Length && segments[index] == RemovePageSegment)
            {
                removeCount++;
                index++;
            }

            if (removeCount > 0)
            {
                if (index == segments.Length)
                {
                    // "../" alone goes back, once for each "..".
                    for (var i = 0; i < removeCount; i++)
                    {
                        await GoBackInternalAsync(parameters, useModalNavigation, animated).ConfigureAwait(true);
                    }

                    return;
                }

                currentPage = await RemoveAndPushAsync(currentPage, removeCount, segments[index], parameters, useModalNavigation, animated).ConfigureAwait(true);
                index++;
            }

            for (; index < segments.Length; index++)
            {
                var segment = segments[index];
                var segmentParameters = CreateSegmentParameters(segment, parameters, NavigationMode.New);
                var nextPage = CreatePageFromSegment(segment, segmentParameters);
                if (!await PageUtilities.CanNavigateAsync(currentPage, segmentParameters).ConfigureAwait(true))
                {
                    throw new NavigationException(NavigationException.IConfirmNavigationReturnedFalse, nextPage);
                }

                await PageUtilities.OnInitializedAsync(nextPage, segmentParameters).ConfigureAwait(true);
                await PushAsync(currentPage, nextPage, useModalNavigation, animated).ConfigureAwait(true);
                PageUtilities.OnNavigatedFrom(currentPage, segmentParameters);
                PageUtilities.OnNavigatedTo(nextPage, segmentParameters);
                currentPage = PageUtilities.GetOnNavigatedToTargetFromChild(nextPage);
            }
        }

        /// <summary>"../../A": takes the current page and those below it off the stack, one for each "..", and shows A in their place.</summary>
        private async Task<Page> RemoveAndPushAsync(Page currentPage, int removeCount, string segment, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            var segmentParameters = CreateSegmentParameters(segment, parameters, NavigationMode.New);
            var nextPage = CreatePageFromSegment(segment, segmentParameters);
            if (!await PageUtilities.CanNavigateAsync(currentPage, segmentParameters).ConfigureAwait(true))
            {
                throw new NavigationException(NavigationException.IConfirmNavigationReturnedFalse, nextPage);
            }

            await PageUtilities.OnInitializedAsync(nextPage, segmentParameters).ConfigureAwait(true);

            var removed = new List<Page>();
            var navigationPage = currentPage as NavigationPage ?? PageUtilities.GetNavigationPageParent(currentPage);
            if (navigationPage != null && useModalNavigation != true)
            {
                var stack = navigationPage.Navigation.NavigationStack.ToList();
                if (removeCount >= stack.Count)
                {
                    throw new NavigationException(NavigationException.CannotPopApplicationMainPage, currentPage);
                }

                await navigationPage.PushAsync(nextPage, animated).ConfigureAwait(true);
                removed.AddRange(stack.Skip(stack.Count - removeCount));
                foreach (var page in removed)
                {
                    navigationPage.Navigation.RemovePage(page);
                }
            }
            else
            {
                var mainPage = Application.Current.MainPage;
                if (removeCount > mainPage.Navigation.ModalStack.Count)
                {
                    throw new NavigationException(NavigationException.CannotPopApplicationMainPage, currentPage);
                }

                for (var i = 0; i < removeCount; i++)
                {
                    removed.Add(await mainPage.Navigation.PopModalAsync(false).ConfigureAwait(true));
                }

                await mainPage.Navigation.PushModalAsync(nextPage, animated).ConfigureAwait(true);
            }

            PageUtilities.OnNavigatedFrom(currentPage, segmentParameters);
            PageUtilities.OnNavigatedTo(nextPage, segmentParameters);
            foreach (var page in removed)
            {
                PageUtilities.DestroyPage(page);
            }

            return PageUtilities.GetOnNavigatedToTargetFromChild(nextPage);
        }

        private static async Task PushAsync(Page currentPage, Page page, bool? useModalNavigation, bool animated)
        {
            if (currentPage == null)
            {
                Application.Current.MainPage = page;
                return;
            }

            // Only the argument and the kind of page decide modal or not here; a
            // useModalNavigation entry in a segment's query, which Prism reads, is ignored by this
            // stub.
            var useModal = useModalNavigation
                ?? !(currentPage is NavigationPage || PageUtilities.GetNavigationPageParent(currentPage) != null);
            if (useModal)
            {
                await currentPage.Navigation.PushModalAsync(page, animated).ConfigureAwait(true);
            }
            else if (currentPage is NavigationPage navigationPage)
            {
                await navigationPage.PushAsync(page, animated).ConfigureAwait(true);
            }
            else
            {
                await currentPage.Navigation.PushAsync(page, animated).ConfigureAwait(true);
            }
        }

        /// <summary>Builds the page registered under the segment's name, with its view model (and those of its tabs).</summary>
        private Page CreatePageFromSegment(string segment, INavigationParameters segmentParameters)
        {
            var name = GetSegmentName(segment);
            object view;
            try
            {
                view = container.Resolve(typeof(object), name);
            }
            catch (Exception e)
            {
                throw new NavigationException($"{NavigationException.NoPageIsRegistered}: '{name}'", null, e);
            }

            var page = view as Page ?? throw new NavigationException($"{NavigationException.NoPageIsRegistered}: '{name}' is not a page", null);
            ConfigurePage(page);

            if (page is TabbedPage tabbedPage)
            {
                foreach (var child in tabbedPage.Children)
                {
                    ConfigurePage(child is NavigationPage childNavigation && childNavigation.CurrentPage != null ? childNavigation.CurrentPage : child);
                    if (child is NavigationPage)
                    {
                        ConfigurePage(child);
                    }
                }

                var lastSelected = tabbedPage.CurrentPage;
                tabbedPage.CurrentPageChanged += (sender, args) =>
                {
                    SetIsActive(lastSelected, false);
                    lastSelected = tabbedPage.CurrentPage;
                    SetIsActive(lastSelected, true);
                };

                // This stub reads only selectedTab; Prism also reads createTab entries to add new
                // tabs to the tabbed page, which are ignored here.
                if (segmentParameters.TryGetValue(SelectedTabKey, out string selectedTab) && !string.IsNullOrEmpty(selectedTab))
                {
                    var selected = FindTab(tabbedPage, selectedTab);
                    if (selected != null)
                    {
                        tabbedPage.CurrentPage = selected;
                    }
                }
            }

            return page;
        }

        /// <summary>The tab whose page was registered (or is named) as <paramref name="name"/>.</summary>
        internal static Page FindTab(TabbedPage tabbedPage, string name)
        {
            name = GetSegmentName(name);
            var pageType = PageNavigationRegistry.GetPageType(name);
            return tabbedPage.Children.FirstOrDefault(child =>
            {
                var shown = child is NavigationPage navigationPage && navigationPage.CurrentPage != null ? navigationPage.CurrentPage : child;
                return pageType != null ? shown.GetType() == pageType : shown.GetType().Name == name;
            });
        }

        /// <summary>
        /// Wires the page's view model (unless the page says otherwise); when the page appears or
        /// disappears, page and view model are told (IPageLifecycleAware) and made active or not
        /// (IActiveAware).
        /// </summary>
        private static void ConfigurePage(Page page)
        {
            if (ViewModelLocator.GetAutowireViewModel(page) == null)
            {
                ViewModelLocator.SetAutowireViewModel(page, true);
            }

            page.Appearing += (sender, args) =>
            {
                PageUtilities.InvokeViewAndViewModelAction<IPageLifecycleAware>(page, aware => aware.OnAppearing());
                SetIsActive(page, true);
            };
            page.Disappearing += (sender, args) =>
            {
                PageUtilities.InvokeViewAndViewModelAction<IPageLifecycleAware>(page, aware => aware.OnDisappearing());
                SetIsActive(page, false);
            };
        }
    }
}
