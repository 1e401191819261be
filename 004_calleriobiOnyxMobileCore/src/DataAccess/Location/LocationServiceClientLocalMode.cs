/*
 * Local-mode counterpart of the location client, with the same two operations as the server-backed
 * version but no data source behind them.
 */
using callerio.biOnyx.Shared.Models.DTO.Location;
using System;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.DataAccess.Location
{
    public class LocationServiceClientLocalMode : ILocationServiceClient
    {
        public Task<int> CreateOrUpdateLocationAsync(LocationDTO location)
        {
            throw new NotImplementedException();
        }

        public Task<LocationDTO> GetDefaultLocationForCurrentSystemAsync()
        {
            throw new NotImplementedException();
        }
    }
}
