using System;
using System.Threading.Tasks;
using callerio.biOnyx.Shared.Models.DTO.User;

namespace callerio.biOnyx.Mobile.FormsServices.Restore
{
    /// <summary>
    /// Recovery of the system key through an administrator: the request, the administrator's
    /// answer, completing and cancelling it, and sharing the recovery password.
    /// </summary>
    public interface IKeyRecoveryHandlingService
    {
        Task<Guid> HandleNewRequestAsync(UserOverviewDTO requestedAdmin);

        Task<string> HandleResponseToRecoveryRequestAsync(Guid requestId, Guid requestedSystem, Guid systemAdmin);

        Task HandleCompleteRequestAsync(Guid requestId, string password);

        Task CancelRequestAsync(Guid requestId);

        Task ShareSheetAsync(string password, string userDisplayName);
    }
}
