/*
 * Drives a support-access confirmation screen whose texts and next step come from navigation
 * parameters. Initialize replaces the default translated title, message and button label with any
 * matching string parameters, and records a follow-up page when a true ShowAdvancedPolicyNext flag
 * is passed. The next command then either accepts directly through the base class or moves on to
 * that page.
 */
namespace callerio.biOnyx.Mobile.Views.Settings.Support
{
    using System.Threading.Tasks;
    using System.Windows.Input;
    using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
    using callerio.biOnyx.Mobile.Core.Localization;
    using callerio.biOnyx.Mobile.FormsServices.Support;
    using callerio.biOnyx.Mobile.Views.Settings.Support.Base;
    using Prism.Services;
    using Shiny;

    public class AcceptSupportPageViewModel : BaseSupportPageViewModel
    {
        /// <summary>
        /// Left unset unless Initialize sees a true advanced flag; OnNextAsync branches on whether
        /// it is empty.
        /// </summary>
        private string nextNavigationPath;

        #region UI Properties

        public string NextText { get; set; } = Translations.Confirm;

        public string InfoText { get; set; } = Translations.SupportAccessMessage;

        public string Title { get; set; } = Translations.SupportAccessTitle;

        #endregion

        public AcceptSupportPageViewModel(
            IBaseServices baseServices,
            ISupportActionService supportActionService,
            IPageDialogService pageDialogService)
            : base(baseServices, supportActionService, pageDialogService)
        {
        }

        #region Method Overrides

        /// <inheritdoc cref="BasePageViewModel.Initialize(INavigationParameters)"/>
        public override void Initialize(Prism.Navigation.INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // These auto-properties raise no change notification on their own, so each override
            // calls RaisePropertyChanged to make bound views pick up the new text.
            if (parameters.TryGetValue("AcceptSupportInfoText", out string supportInfoText))
            {
                InfoText = supportInfoText;
                RaisePropertyChanged(nameof(InfoText));
            }

            if (parameters.TryGetValue("AcceptSupportTitle", out string title))
            {
                Title = title;
                RaisePropertyChanged(nameof(Title));
            }

            if (parameters.TryGetValue("AcceptSupportNextButtonText", out string nextText))
            {
                NextText = nextText;
                RaisePropertyChanged(nameof(NextText));
            }

            // If a true bool is available, show the advanced settings next
            // Otherwise, accept as normal
            if (parameters.TryGetValue("ShowAdvancedPolicyNext", out bool showAdvancedPolicyNext)
                && showAdvancedPolicyNext)
            {
                // A false or missing flag leaves the path unset, so pressing next accepts right
                // away instead of opening this page.
                this.nextNavigationPath = "AdvancedSupportPage";
            }
        }

        #endregion

        #region Commands

        /// <inheritdoc cref="ICommand"/>
        public ICommand NextCommand => LoadingCommand(this.OnNextAsync);

        private async Task OnNextAsync()
        {
            // An empty path means there is no follow-up page; ConfigureAwait(true) keeps each
            // continuation on the captured context.
            if (this.nextNavigationPath.IsEmpty())
            {
                await OnAcceptAsync().ConfigureAwait(true);
            }
            else
            {
                await GoNextWithNotificationAsync(this.nextNavigationPath).ConfigureAwait(true);
            }
        }

        #endregion
    }
}
