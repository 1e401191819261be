// Stands in for Prism.Forms' PrismApplication(Base): the Forms application that builds the
// container, registers Prism's services and the app's types, wires view models to views with a
// navigation service bound to each page, and hands application and system-back events to pages.
using System;
using System.Collections.Generic;
using Prism.AppModel;
using Prism.Common;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Prism
{
    /// <summary>The base of a Prism application.</summary>
    public abstract class PrismApplication : Application
    {
        /// <summary>The name the navigation service is registered under.</summary>
        public const string NavigationServiceName = "PageNavigationService";

        protected PrismApplication()
        {
            ModalPopping += OnModalPopping;
            ModalPopped += OnModalPopped;
            ConfigureViewModelLocator();
            Initialize();
            OnInitialized();
        }

        /// <summary>The application's container.</summary>
        public IContainerProvider Container => ContainerLocator.Container;

        /// <summary>The application's navigation service, bound to no page.</summary>
        protected INavigationService NavigationService { get; set; }

        /// <summary>Builds view models through the container; a page's view model gets a navigation service bound to that page.</summary>
        protected virtual void ConfigureViewModelLocator()
        {
            ViewModelLocationProvider.SetDefaultViewModelFactory((view, type) =>
            {
                var overrides = new List<(Type, object)>();
                if (view is Page page)
                {
                    overrides.Add((typeof(INavigationService), CreateNavigationService(page)));
                }

                return Container.Resolve(type, overrides.ToArray());
            });
        }

        /// <summary>Builds the container, registers Prism's services and the app's types.</summary>
        protected virtual void Initialize()
        {
            ContainerLocator.SetContainerExtension(CreateContainerExtension);
            var container = ContainerLocator.Current;
            RegisterRequiredTypes(container);
            RegisterTypes(container);
            container.FinalizeExtension();
            NavigationService = container.Resolve<INavigationService>(NavigationServiceName);
        }

        protected abstract IContainerExtension CreateContainerExtension();

        protected virtual void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IEventAggregator, EventAggregator>();
            containerRegistry.RegisterSingleton<IPageDialogService, PageDialogService>();
            containerRegistry.Register<INavigationService, PageNavigationService>();
            containerRegistry.Register<INavigationService, PageNavigationService>(NavigationServiceName);
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        /// <summary>Called when the container is ready; the app navigates to its first page here.</summary>
        protected abstract void OnInitialized();

        protected override void OnResume()
        {
            base.OnResume();
            PageUtilities.InvokeViewAndViewModelAction<IApplicationLifecycleAware>(PageUtilities.GetCurrentPage(MainPage), aware => aware.OnResume());
        }

        protected override void OnSleep()
        {
            base.OnSleep();
            PageUtilities.InvokeViewAndViewModelAction<IApplicationLifecycleAware>(PageUtilities.GetCurrentPage(MainPage), aware => aware.OnSleep());
        }

        private INavigationService CreateNavigationService(Page page)
        {
            var navigationService = Container.Resolve<INavigationService>(NavigationServiceName);
            if (navigationService is IPageAware pageAware)
            {
                pageAware.Page = page;
            }

            Prism.Navigation.Xaml.Navigation.SetNavigationService(page, navigationService);
            return navigationService;
        }

        /// <summary>A modal page closed by the system (back button), not by the navigation service, may be kept by IConfirmNavigation.</summary>
        private void OnModalPopping(object sender, ModalPoppingEventArgs e)
        {
            if (PageNavigationService.NavigationSource == PageNavigationSource.Device)
            {
                var parameters = PageNavigationService.CreateSegmentParameters(null, null, NavigationMode.Back);
                var canNavigate = true;
                PageUtilities.InvokeViewAndViewModelAction<IConfirmNavigation>(PageUtilities.GetOnNavigatedToTargetFromChild(e.Modal), v => canNavigate &= v.CanNavigate(parameters));
                e.Cancel = !canNavigate;
            }
        }

        /// <summary>A modal page closed by the system gets the same calls as a GoBack of the navigation service.</summary>
        private void OnModalPopped(object sender, ModalPoppedEventArgs e)
        {
            if (PageNavigationService.NavigationSource == PageNavigationSource.Device)
            {
                var parameters = PageNavigationService.CreateSegmentParameters(null, null, NavigationMode.Back);
                PageUtilities.OnNavigatedFrom(e.Modal, parameters);
                PageUtilities.OnNavigatedTo(PageUtilities.GetCurrentPage(MainPage), parameters);
                PageUtilities.DestroyPage(e.Modal);
            }
        }
    }
}
