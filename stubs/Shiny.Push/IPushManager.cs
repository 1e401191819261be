// Stands in for Shiny.Push's IPushManager (registration with the push service).
using System.Threading.Tasks;

namespace Shiny.Push
{
    public interface IPushManager
    {
        /// <summary>
        /// Asks for permission and registers with the push service.
        /// </summary>
        Task<PushAccessState> RequestAccess();
    }
}
