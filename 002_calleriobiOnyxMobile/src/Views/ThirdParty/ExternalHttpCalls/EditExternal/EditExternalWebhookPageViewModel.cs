/*
 * Declares a view model with no members of its own; all its behavior comes from
 * WebhookDetailBaseViewModel, and it only passes the nine services it is built with to that base
 * constructor.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Controls.Customs;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.ThirdParty;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.ThirdParty.ThirdPartyBase;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF.Material.Forms.UI;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.ExternalHttpCalls.EditExternal
{
    /// <summary>
    /// Any state, commands or page logic this view model exposes is inherited, so changes belong in
    /// WebhookDetailBaseViewModel and reach every class deriving from it.
    /// </summary>
    public class EditExternalWebhookPageViewModel : WebhookDetailBaseViewModel
    {
        /// <summary>
        /// The body is empty and the arguments go to the base in their declared order, so a change
        /// to the base constructor's parameters needs a matching change to this list.
        /// </summary>
        public EditExternalWebhookPageViewModel(IBaseServices baseServices, 
                                             IFunctionWebhookServiceClient functionWebhookServiceClient, 
                                             IFunctionServiceClient functionServiceClient, 
                                             ISystemServiceClient systemServiceClient,
                                             IAppStateService appStateService,
                                             IUserInteractionService userInteractionService,
                                             IDeviceServiceClient deviceServiceClient,
                                             IDeviceRulesServiceClient deviceRulesServiceClient,
                                             IStatusCodeAlertService statusCodeAlertService) 
            : base(baseServices, functionWebhookServiceClient, functionServiceClient, systemServiceClient, appStateService, userInteractionService, deviceServiceClient, deviceRulesServiceClient, statusCodeAlertService)
        { }
    }
}
