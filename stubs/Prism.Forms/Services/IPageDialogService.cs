// Stands in for Prism.Forms' IPageDialogService and PageDialogService: alerts shown through
// Forms' Page.DisplayAlert on the application's main page.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Prism.Services
{
    /// <summary>Shows alerts.</summary>
    public interface IPageDialogService
    {
        /// <summary>Shows an alert with two buttons; true when the accept button was chosen.</summary>
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);

        /// <summary>Shows an alert with one button.</summary>
        Task DisplayAlertAsync(string title, string message, string cancelButton);
    }

    /// <summary>Shows alerts through the main page.</summary>
    public class PageDialogService : IPageDialogService
    {
        public virtual Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
            => Application.Current.MainPage.DisplayAlert(title, message, acceptButton, cancelButton);

        public virtual Task DisplayAlertAsync(string title, string message, string cancelButton)
            => Application.Current.MainPage.DisplayAlert(title, message, cancelButton);
    }
}
