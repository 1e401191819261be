using System;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.AsyncEventHandler;
using callerio.biOnyx.Shared;

namespace callerio.biOnyx.Mobile.Core.Authentication
{
    /// <summary>
    /// None is the first member and so the default value.
    /// </summary>
    [TypewriterEnabled]
    public enum AuthenticationResultEnum
    {
        None,
        Cancelled,
        Success,
        UiRequired,
        NoCloudConnection,
    }

    /// <summary>
    /// UserSigningOut uses AsyncEventHandler, so its handlers return tasks that can be awaited
    /// before sign-out goes on. The other two events are synchronous.
    /// </summary>
    public interface IAuthenticationService
    {
        /// <summary>
        /// Occurs after a user was successfully signed in
        /// </summary>
        event EventHandler<UserSignedInEventArgs> UserSignedIn;
        /// <summary>
        /// Occurs before a user will be signed out
        /// </summary>
        event AsyncEventHandler<EventArgs> UserSigningOut;
        /// <summary>
        /// Occurs after a user was signed out
        /// </summary>
        event EventHandler UserSignedOut;

        /// <summary>
        /// Authentication of the user to acquire a token
        /// </summary>
        Task<AuthenticationResultEnum> SignInAsync();

        /// <summary>
        /// Create user before SignIn
        /// </summary>
        Task<AuthenticationResultEnum> SignUpAsync();

        Task<AuthenticationResultEnum> SignUpSignInAsync();

        /// <summary>
        /// Sign out the currently logged in user
        /// </summary>
        Task SignOutAsync();

        /// <summary>
        /// Starting reset password flow
        /// </summary>
        Task<AuthenticationResultEnum> ResetPasswordAsync();
        /// <summary>
        /// Try to signin without showing UI
        /// </summary>
        Task<AuthenticationResultEnum> TrySignInFromCacheAsync();

        UserContext GetUserContext();

        Task<bool> HasAccountsAsync();

        void BuildPublicClientApplication();

        bool IsUserLoggedIn();
    }
}
