// Stands in for Prism.Forms' IPageLifecycleAware: a page's view model told when the page appears
// and disappears.
namespace Prism.AppModel
{
    /// <summary>Told when its page appears and disappears.</summary>
    public interface IPageLifecycleAware
    {
        void OnAppearing();

        void OnDisappearing();
    }
}
