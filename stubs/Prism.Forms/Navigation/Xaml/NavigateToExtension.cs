// Stands in for Prism.Forms' NavigateTo markup extension: a command that navigates from the page
// it sits on to the page it names ({prism:NavigateTo 'Name'} or {prism:NavigateTo Name=Name}).
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prism.Navigation.Xaml
{
    /// <summary>A command navigating to <see cref="Name"/>; a command parameter that is an INavigationParameters is passed on.</summary>
    [ContentProperty(nameof(Name))]
    public class NavigateToExtension : IMarkupExtension<ICommand>, ICommand
    {
        private Element sourceElement;
        private bool isNavigating;

        public event EventHandler CanExecuteChanged;

        public string Name { get; set; }

        public bool? UseModalNavigation { get; set; }

        public bool Animated { get; set; } = true;

        /// <summary>The page to navigate from, when the extension is built in code rather than provided by XAML.</summary>
        public Page SourcePage { get; set; }

        public ICommand ProvideValue(IServiceProvider serviceProvider)
        {
            var valueTarget = serviceProvider?.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            sourceElement = valueTarget?.TargetObject as Element;
            return this;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);

        public bool CanExecute(object parameter) => !isNavigating;

        public async void Execute(object parameter)
        {
            var navigationService = Navigation.GetNavigationService(SourcePage ?? sourceElement);
            SetIsNavigating(true);
            try
            {
                await navigationService.NavigateAsync(Name, parameter as INavigationParameters ?? new NavigationParameters(), UseModalNavigation, Animated).ConfigureAwait(true);
            }
            finally
            {
                SetIsNavigating(false);
            }
        }

        private void SetIsNavigating(bool value)
        {
            isNavigating = value;
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
