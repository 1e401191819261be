/*
 * Lets an implementer react to a back button press.
 */
namespace callerio.biOnyx.Mobile.FormsServices.Navigation
{
    public interface IBackNavigationAware
    {
        void OnBackButtonPressed();
    }
}
