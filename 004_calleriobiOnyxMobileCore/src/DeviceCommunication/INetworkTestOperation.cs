/*
 * Tests a network connection and reports the outcome as a bool.
 */
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication
{
    public interface INetworkTestOperation
    {
        public Task<bool> TestNetworkConnectionAsync();
    }
}
