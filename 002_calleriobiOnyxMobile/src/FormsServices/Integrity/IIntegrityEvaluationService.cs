/*
 * Integrity evaluation contract: asynchronous checks run locally or against a backend, with
 * synchronous queries for overall state and rerun need. It also carries a settable next page URL
 * and Prism navigation parameters.
 */
using System.Threading.Tasks;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.FormsServices.Integrity
{
    public interface IIntegrityEvaluationService
    {
        string NextPageUrl { get; set; }

        INavigationParameters NextPageNavigationParameters { get; set; }

        Task<bool> DoIntegrityCheckAsync();
        Task<bool> GetIntegrityFromBackendAsync();
        bool GetCurrentOverAllState();
        bool NeedRerunIntegrityCheck();
        bool NeedShortlyRerunIntegrityCheck();
        Task IgnoreIntegrityResultAsync();
        string GetIntegrityWarningPagePath();
    }
}
