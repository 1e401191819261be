/*
 * Contract with one method that initializes a background worker service.
 */
namespace callerio.biOnyx.Mobile.FormsServices.BackgroundWorker
{
    public interface IBackgroundWorkerService
    {
        void InitBackgroundWorkerService();
    }
}
