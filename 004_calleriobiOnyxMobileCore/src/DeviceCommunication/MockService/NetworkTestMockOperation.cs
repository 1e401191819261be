using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.MockService
{
    public class NetworkTestMockOperation : INetworkTestOperation
    {
        /// <summary>
        /// Per instance: only the first call on each new object fails.
        /// </summary>
        private bool isInitialConnection = true;

        public async Task<bool> TestNetworkConnectionAsync()
        {
            // The delay stands in for a real network round trip, so the UI shows a wait.
            await Task.Delay(1000).ConfigureAwait(true);

            //first cancel this to simulate connection loss due to clicking the connect button
            if(isInitialConnection)
            {
                // Cleared before returning, so every later call returns true.
                isInitialConnection = false;
                return false;
            }

            return true;
        }
    }
}
