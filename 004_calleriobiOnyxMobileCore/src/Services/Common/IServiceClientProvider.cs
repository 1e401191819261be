/*
 * Exposes a ServiceClient; out makes it covariant in TClientInterface.
 */
namespace callerio.biOnyx.Mobile.Core.Services.Common
{
    public interface IServiceClientProvider<out TClientInterface>
    {
        TClientInterface ServiceClient { get; }
    }
}
