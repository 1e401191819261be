using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.FormsServices.PreferredLanguage;

/// <summary>
/// Keeps the user's preferred language on the backend in step with the phone's language.
/// </summary>
public interface IPreferredLanguageService
{
    Task UpdatePerferredLanguageAsync();
}
