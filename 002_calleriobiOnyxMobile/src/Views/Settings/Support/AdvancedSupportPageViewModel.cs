/*
 * A support-page view model that sets its InfoText from the notification held by its base class
 * when the page is navigated to, and exposes an accept command. The first three notification
 * checks each request the text for the MissingDevice data type. Any other notification is decoded,
 * and the data type of its nested request chooses the text. Base navigation handling runs before
 * Notification is read.
 */
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Support;
using callerio.biOnyx.Mobile.FormsServices.Support;
using callerio.biOnyx.Mobile.Views.Settings.Support.Base;
using callerio.biOnyx.Shared.Models.DTO.Support;
using Prism.Navigation;
using Prism.Services;

namespace callerio.biOnyx.Mobile.Views.Settings.Support
{
    public class AdvancedSupportPageViewModel : BaseSupportPageViewModel 
    {
        private string infoText;

        public string InfoText
        {
            get => infoText;
            set => SetProperty<string>(ref infoText, value);
        }

        /// <summary>
        /// Expression-bodied, so LoadingCommand is called again on every read of AcceptCommand
        /// rather than once at construction.
        /// </summary>
        public ICommand AcceptCommand => LoadingCommand(OnAcceptAsync);

        public AdvancedSupportPageViewModel(      
            ISupportActionService supportActionService,             
            IBaseServices baseServices, 
            IPageDialogService pageDialogService) : base(
            baseServices,
            supportActionService,
            pageDialogService)
        { }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Called first so base navigation handling completes before the checks below read
            // Notification.
            base.OnNavigatedTo(parameters);

            if (Notification.IsCollectBiometricDataNotification())
            {
                InfoText = SupportActionService.GetNotificationInfoText(SupportDataType.MissingDevice);
            }
            else if (Notification.IsSensorRotationAndFlipNotification())
            {
                InfoText = SupportActionService.GetNotificationInfoText(SupportDataType.MissingDevice);
            }
            else if (Notification.IsCollectAppLogsNotification())
            {
                InfoText = SupportActionService.GetNotificationInfoText(SupportDataType.MissingDevice);
            }
            else
            {
                // Fallback for all other notifications: the data type is read from the request
                // nested inside the decoded notification.
                InfoText = SupportActionService.GetNotificationInfoText(Notification.DecodeFromNotification().Request.Request.DataType);
            }
        }
    }
}
