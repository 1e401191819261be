/*
 * Runs an action that reports an optional numeric status, treats 200 to 299 as success, and
 * otherwise queues an error alert on the main thread. The alert text comes from two fixed tables.
 * Negative internal codes are checked first and use their own message template. Standard HTTP
 * codes are checked next, and any other code is shown as the bare number. Alerts are posted
 * without waiting, so the method returns before the alert appears.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.Localization;
using Shiny;
using Xamarin.Essentials.Interfaces;

namespace callerio.biOnyx.Mobile.Core.UserInteraction
{
    public class StatusCodeAlertService : IStatusCodeAlertService
    {
        private readonly IUserInteractionService userInteractionService;
        private readonly IMainThread mainThread;

        /// <summary>
        /// Empty descriptions are allowed; TupleToAlertMessage then shows only the title.
        /// </summary>
        private readonly Dictionary<int, (string, string)> ServerStatusCodeDescriptions = new Dictionary<int, (string, string)>
        {
            { 400, ("Bad Request", "The server cannot or will not process the request") },
            { 401, ("Unauthorized", "The user does not have valid authentication credentials for the target resource.") },
            { 403, ("Forbidden", "The request was valid, but the server is refusing action") },
            { 404, ("Not Found", "The requested resource could not be found") },
            { 405, ("Bad Request", "Method Not Allowed") },
            { 406, ("Not Acceptable", "") },
            { 407, ("Proxy Authentication Required", "") },
            { 408, ("Request Timeout", "The server timed out waiting for the request") },
            { 409, ("Conflict", "This code tell that the current request can not be processed because of that conflict occur in the current state ") },
            { 411, ("Length Required", "In this case request did not specify the length of its content, which is mandatory by the current requested resource ") },
            { 412, ("Precondition Failed", "This indicate the server does not meet one of the precondition ") },
            { 413, ("Payload Too Large", "This indicate the server does not meet one of the precondition ") },
            { 414, ("URI Too Long", "The URI provided was too long for the server to process") },
            { 415, ("Unsupported Media Type", "The client request resource has a media type which is not supported by server") },
            { 417, ("Expectation Failed", "The server cannot meet the requirements") },
            { 423, ("Locked", "The resource that is being accessed is locked") },
            { 424, ("Failed Dependency", "The current request is fail because of that, this current request is depend on another request and that request fail") },
            { 426, ("Upgrade Required", "The client need to moved to a different protocol") },
            { 429, ("Too Many Requests", "This code indicate that user sent too many requests in a given time frame") },
            { 431, ("Request Header Fields Too Large", "") },
            { 500, ("Internal Server Error", "") },
            { 501, ("Not Implemented", "") },
            { 502, ("Bad Gateway", "") },
            { 503, ("Service Unavailable", "") },
            { 504, ("Gateway Timeout", "The server was acting as a gateway or proxy and did not receive a timely response") },
            { 505, ("HTTP Version Not Supported", "The server does not support the HTTP protocol version") },
            { 506, ("Variant Also Negotiates", "") },
            { 507, ("Insufficient Storag", "") },
            { 508, ("Loop Detected", "") },
            { 510, ("Not Extended", "") },
            { 511, ("Network Authentication Required", "The client needs to authenticate to gain network access") }
        };

        /// <summary>
        /// Negative codes are kept apart from the HTTP table so they use the internal template
        /// rather than the HTTP-response one.
        /// </summary>
        private readonly Dictionary<int, (string, string)> InternalStatusCodeDescriptions = new Dictionary<int, (string, string)>
        {
            { -500, ("Internal Client Error", "") },
            { -408, ("Request Timeout in Client", "") }
        };

        public StatusCodeAlertService(IUserInteractionService userInteractionService, IMainThread mainThread)
        {
            this.userInteractionService = userInteractionService;
            this.mainThread = mainThread;
        }

        /// <summary>
        /// Returns false for a missing or non-2xx code, for which an alert is shown.
        /// </summary>
        public async Task<bool> TryExecuteAndShowAlertOnErrorAsync(Func<Task<int?>> action)
        {
            // An exception from the action propagates with no alert; with ConfigureAwait(false)
            // the code below may run off the main thread, which is why each alert is marshalled.
            var statusCode = await action.Invoke().ConfigureAwait(false);

            if (!statusCode.HasValue)
            {
                // A null status means no code came back at all, so a generic failure message is
                // shown instead of a code.
                mainThread.BeginInvokeOnMainThread(async () =>
                {
                    await userInteractionService.DisplayErrorAsync(
                        title: Translations.Error,
                        message: Translations.ExecutionFailed).ConfigureAwait(true);
                });
                return false;
            }
            else if (IsFailureStatus(statusCode.Value))
            {
                // The message is built inside the queued callback, when that callback runs on the
                // main thread.
                mainThread.BeginInvokeOnMainThread(async () =>
                {
                    await userInteractionService.DisplayErrorAsync(
                        title: Translations.ExecutionFailed,
                        message: GetStatusCodeMessage(statusCode.Value)).ConfigureAwait(true);
                });
                return false;
            }
            return true;
        }

        /// <summary>
        /// Any code outside 200 to 299 fails, including 1xx and 3xx: 204 passes, while 304 fails
        /// and, being in neither table, is shown as the bare number.
        /// </summary>
        private bool IsFailureStatus(int statusCode) => !(statusCode >= 200 && statusCode <= 299);

        /// <summary>
        /// For -408 the internal template receives "-408 Request Timeout in Client"; for 404 the
        /// HTTP template receives "404 Not Found. The requested resource could not be found".
        /// </summary>
        private string GetStatusCodeMessage(int statusCode)
        {
            if (InternalStatusCodeDescriptions.TryGetValue(statusCode, out var titleDescription))
            {
                return string.Format(Translations.ServerCouldNotBeReachedInternal, $"{statusCode} {TupleToAlertMessage(titleDescription)}");
            }

            if (ServerStatusCodeDescriptions.TryGetValue(statusCode, out titleDescription))
            {
                return string.Format(Translations.HttpResponseStatusCode, $"{statusCode} {TupleToAlertMessage(titleDescription)}");
            }
            else
            {
                // Codes in neither table, such as 418, show only the number.
                return string.Format(Translations.HttpResponseStatusCode, $"{statusCode}");
            }
        }

        /// <summary>
        /// Joins title and description with ". " when both are present and otherwise uses whichever
        /// is non-empty; 406 gives just "Not Acceptable".
        /// </summary>
        private string TupleToAlertMessage((string title, string description) titleDescription) => titleDescription.title.IsEmpty() ? titleDescription.description : titleDescription.description.IsEmpty() ? titleDescription.title : $"{titleDescription.title}. {titleDescription.description}";
    }
}
