/*
 * Contract exposing a single hook, HandleForbidden, for forbidden data-access responses.
 */
namespace callerio.biOnyx.Mobile.Core.DataAccess
{
    public interface IDataAccessPostErrorActionService
    {
        void HandleForbidden();
    }
}
