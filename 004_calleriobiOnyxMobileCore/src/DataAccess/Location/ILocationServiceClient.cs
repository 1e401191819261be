/*
 * Contract for saving a location, which returns an int, and for fetching the current system's
 * default location.
 */
using System.Threading.Tasks;
using callerio.biOnyx.Shared.Models.DTO.Location;

namespace callerio.biOnyx.Mobile.Core.DataAccess.Location
{
    public interface ILocationServiceClient
    {
        Task<int> CreateOrUpdateLocationAsync(LocationDTO location);

        Task<LocationDTO> GetDefaultLocationForCurrentSystemAsync();
    }
}
