// Stands in for Prism.Forms' INavigationResult, NavigationResult and NavigationException.
using System;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>The outcome of a navigation.</summary>
    public interface INavigationResult
    {
        bool Success { get; }

        Exception Exception { get; }
    }

    /// <summary>The outcome of a navigation.</summary>
    public class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }

        public Exception Exception { get; set; }
    }

    /// <summary>Why a navigation failed.</summary>
    public class NavigationException : Exception
    {
        public const string CannotPopApplicationMainPage = "Cannot Pop Application MainPage";
        public const string IConfirmNavigationReturnedFalse = "IConfirmNavigation returned false";
        public const string NoPageIsRegistered = "No Page has been registered with the provided key";

        public NavigationException(string message, Page page, Exception innerException = null)
            : base(message, innerException)
        {
            Page = page;
        }

        public Page Page { get; }
    }
}
