using System;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.FormsServices.TemplateSharing
{
    /// <summary>
    /// Copies the access property templates of the user's own system into another system.
    /// </summary>
    public interface ITemplateSharingService
    {
        Task UpdateAccessPropertyTemplatesAsync(Guid owingSystem, Guid currentSystem);
    }
}
