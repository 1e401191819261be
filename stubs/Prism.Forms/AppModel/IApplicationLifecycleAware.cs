// Stands in for Prism.Forms' IApplicationLifecycleAware: the current page and its view model are
// told when the application sleeps and resumes.
namespace Prism.AppModel
{
    /// <summary>Told when the application sleeps and resumes while its page is the current one.</summary>
    public interface IApplicationLifecycleAware
    {
        void OnResume();

        void OnSleep();
    }
}
