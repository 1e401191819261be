/*
 * Server-backed location client. It reaches the Location endpoint below the active system's path,
 * for example System/{systemId}/Location, where the system id is read from the app state on every
 * call. POST creates or updates a location and returns its id as text. GET returns the default
 * location of the system.
 */
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Shared.Models.DTO.Location;
using System;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.DataAccess.Location
{
    public class LocationServiceClientBionyxMode : ILocationServiceClient
    {
        private readonly IDataAccess dataAccess;
        private readonly IAppStateService appStateService;
        private const string RestController = "Location";



        public LocationServiceClientBionyxMode(IDataAccess dataAccess, IAppStateService appStateService)
        {
            this.dataAccess = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
        }

        public async Task<int> CreateOrUpdateLocationAsync(LocationDTO location)
        {
            // The POST response is parsed as an integer, so a reply of "42" returns 42. Any other
            // text, including empty text, ends in an ArgumentException.
            if (int.TryParse(await dataAccess.PostWithResultAsync<LocationDTO>($"System/{appStateService.GetCurrentSystemId().ToString()}/{RestController}", location).ConfigureAwait(true), out int locationId))
                return locationId;
            throw new ArgumentException("The received locationID was not a valid integer");
        }

        public async Task<LocationDTO> GetDefaultLocationForCurrentSystemAsync()
        {
            return await dataAccess.GetAsync<LocationDTO>($"System/{appStateService.GetCurrentSystemId().ToString()}/{RestController}").ConfigureAwait(true);
        }
    }
}
