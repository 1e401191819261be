/*
 * Declares one navigation contract over Prism types. Each move is an async call that returns
 * Prism's INavigationResult. Most overloads differ only by a leading animated flag or by an
 * optional parameter set that defaults to null, so callers may pass no parameters at all. Wizard
 * steps pass their WizardNavigationResult as it is instead of unpacking it into a name and
 * parameters.
 */
using System;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.Wizard;
using Prism.Navigation;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.FormsServices.Navigation
{
    /// <summary>
    /// Navigation for the screens: Prism's navigation run on the main thread, wizard results, and
    /// the checks that keep protected pages closed until backup, update or reset are done.
    /// </summary>
    public interface INavigationServiceExt
    {
        bool AnimateNavigation { get; }

        Page CurrentPage { get; }

        Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters = null);

        Task<INavigationResult> GoBackAsync(INavigationParameters parameters = null);

        Task<INavigationResult> GoBackAsync(bool animated, INavigationParameters parameters = null);

        /// <summary>
        /// Here animated is a nullable bool with a default, so a caller can choose modal navigation
        /// and leave the animation unset.
        /// </summary>
        Task<INavigationResult> GoBackAsync(bool useModalNavigation, bool? animated = null, INavigationParameters parameters = null);

        /// <summary>
        /// Takes the target and its parameters together from a wizard step, such as
        /// ChooseFingerPageViewModel's result for "EnrollmentHintPage" carrying the enrollment
        /// data.
        /// </summary>
        Task<INavigationResult> NavigateAsync(WizardNavigationResult navResult);

        Task<INavigationResult> NavigateAsync(bool animated, WizardNavigationResult navResult);

        Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters = null);

        Task<INavigationResult> NavigateAsync(bool animated, Uri uri, INavigationParameters parameters = null);

        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters = null);

        Task<INavigationResult> NavigateAsync(bool animated, string name, INavigationParameters parameters = null);

        Task<INavigationResult> NavigateAndClearStackAsync(string name, INavigationParameters parameters = null);

        Task<INavigationResult> SelectTabAsync(string name, INavigationParameters parameters = null);
    }
}
