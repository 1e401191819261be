/*
 * Reports the device's UI language to the user service, once per change and per user. It fetches
 * the current user and compares the two-letter UI language with a value kept in Preferences under
 * a per-user key. Only when the two differ does it send the update and then store the new value.
 * The value is stored only after the update call returns, so a failed update leaves the old value
 * and the next call tries again.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Shared;
using callerio.biOnyx.Shared.Models.DTO.User;
using Xamarin.Essentials;
using CryptUtils = callerio.biOnyx.Shared.CryptUtils;

namespace callerio.biOnyx.Mobile.FormsServices.PreferredLanguage;

public class PreferredLanguageService : IPreferredLanguageService
{
    private const string ReportedLanguageKey =  "reportedLanguage";

    private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;

    private IUserServiceClient UserClient => userClientProvider.ServiceClient;

    public PreferredLanguageService(IServiceClientProvider<IUserServiceClient> userClientProvider)
    {
        this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof (userClientProvider));
    }

    public async Task UpdatePerferredLanguageAsync()
    {
        var user = await UserClient.GetCurrentUserAsync().ConfigureAwait(true);
        var currentLangauge = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        // When nothing is saved yet, the empty default never equals a language code, so the first
        // run always reports. Example: UI culture de-DE gives "de"; a saved "en" triggers an
        // update, and "de" is then stored.
        var savedLanguage = Preferences.Get(GetReportedLanguagePrefKey(user.UserId), string.Empty);

        if (currentLangauge != savedLanguage)
        {
            var createUserDTO = new CreateOrUpdateUserDTO { PreferredLanguage = currentLangauge };
            await UserClient.UpdateAdminUserAsync(user.UserId, createUserDTO).ConfigureAwait(true);
            Preferences.Set(GetReportedLanguagePrefKey(user.UserId), currentLangauge);
        }
    }

    /// <summary>
    /// Joins the fixed prefix with the hashed user id string, so the same Guid always maps to the
    /// same entry and users sharing a device keep separate values.
    /// </summary>
    private string GetReportedLanguagePrefKey(Guid userId)
    {
        var computedUserId = CryptUtils.ComputeHash.ComputeSha256Hash(userId.ToString());
        return $"{ReportedLanguageKey}_{computedUserId}";
    }
}
