/*
 * Runs the app's DataAccess against a local HttpListener so its HTTP behaviour is checked end to
 * end. The constructor finds a free port, starts the listener and its answer loop, and wires
 * DataAccess to a stub sign-in and a counter for Forbidden handling. Each test sets replyStatus or
 * replyBody, makes one call, and then checks either what AnswerAsync recorded or which exception
 * came back. xUnit builds a new instance per test, so every test gets its own port, listener and
 * counter. Dispose closes the listener, which ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.ApiVersioning;
using callerio.biOnyx.Mobile.Core.AsyncEventHandler;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Mobile.Core.DataAccess.Polly;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.HttpClientProvider;
using callerio.biOnyx.Shared.Exceptions;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace callerio.biOnyx.Tests.Core
{
    /// <summary>
    /// DataAccess over the app's HTTP client against a listener on 127.0.0.1 that answers each
    /// request with a set status code and body and records what it received.
    /// </summary>
    public sealed class DataAccessTests : IDisposable
    {
        /// <summary>
        /// SignedInUser.GetUserContext hands this out, and the first test expects it back in the
        /// Authorization header after a Bearer prefix.
        /// </summary>
        private const string AccessToken = "token-of-the-signed-in-user";

        private readonly HttpListener listener = new HttpListener();
        private readonly Uri baseUri;
        private readonly SignedInUser authentication = new SignedInUser();
        /// <summary>
        /// Counts HandleForbidden calls so the tests can tell whether DataAccess ran its post-error
        /// action: once for a 403, not at all for a 500.
        /// </summary>
        private readonly ForbiddenCounter postErrorActions = new ForbiddenCounter();
        private readonly DataAccess dataAccess;

        /// <summary>
        /// AnswerAsync reads these on each request, and a test changes them before its call; the
        /// defaults reply 200 with an empty JSON object.
        /// </summary>
        private HttpStatusCode replyStatus = HttpStatusCode.OK;
        private string replyBody = "{}";
        /// <summary>
        /// AnswerAsync writes these from the last request it served, and the test reads them after
        /// its awaited call returns.
        /// </summary>
        private string receivedAuthorization;
        private Uri receivedUri;

        public DataAccessTests()
        {
            // Binding to port 0 lets the system pick a free port; the probe is stopped at once so
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // The base ends in a slash so a relative path such as System/devices lands under
            // /api/, as the first test checks; the listener prefix is the root, so it answers any
            // path.
            baseUri = new Uri($"http://127.0.0.1:{port}/api/");
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // Not awaited: the loop keeps serving in the background until the listener closes.
            _ = AnswerAsync();

            var httpClientProvider = new HttpClientSingletonProvider(authentication, new ApiVersioningService(), new CertPinningConfiguration { CaCertificateHashes = Array.Empty<string>() });
            // DataAccess gets the counter as its post-error action service, which is how the
            // Forbidden test sees the call.
            dataAccess = new DataAccess(httpClientProvider, new DataAccessConfiguration { ApplicationApiBackendUri = baseUri }, NullLogger<DataAccess>.Instance, postErrorActions, new PolicyService());
        }

        [Fact]
        public async Task GetAddsBearerTokenAndApiVersion()
        {
            replyBody = "{\"Name\":\"Front door\"}";

            var result = await dataAccess.GetAsync<Dictionary<string, string>>("System/devices");

            Assert.Equal("Front door", result["Name"]);
            Assert.Equal("Bearer " + AccessToken, receivedAuthorization);
            Assert.Equal("/api/System/devices", receivedUri.AbsolutePath);
            Assert.Equal("?api-version=6.2", receivedUri.Query);
        }

        [Fact]
        public async Task ForbiddenThrowsForbiddenExceptionAfterThePostErrorAction()
        {
            replyStatus = HttpStatusCode.Forbidden;

            await Assert.ThrowsAsync<ForbiddenException>(() => dataAccess.PostAsync("System/logs", new { Text = "x" }));
            // The single 403 reply led to exactly one HandleForbidden call as well as the
            // exception.
            Assert.Equal(1, postErrorActions.Count);
        }

        [Fact]
        public async Task NotFoundOnGetThrowsNotFoundException()
        {
            replyStatus = HttpStatusCode.NotFound;

            await Assert.ThrowsAsync<NotFoundException>(() => dataAccess.GetAsync<object>("System/unknown"));
        }

        [Fact]
        public async Task OtherFailureThrowsHttpRequestException()
        {
            replyStatus = HttpStatusCode.InternalServerError;

            await Assert.ThrowsAsync<HttpRequestException>(() => dataAccess.DeleteAsync("System/devices/1"));
            // A 500 is not Forbidden, so the counter stays at zero.
            Assert.Equal(0, postErrorActions.Count);
        }

        public void Dispose()
        {
            // Closing makes the pending GetContextAsync throw, which AnswerAsync takes as its
            // signal to stop.
            listener.Close();
        }

        /// <summary>
        /// Serves one request at a time. It records the Authorization header and the full URL, then
        /// answers with the current replyStatus and replyBody as JSON.
        /// </summary>
        private async Task AnswerAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // Any failure to get a request ends the loop quietly instead of faulting the
                    // discarded task, and that includes the failure caused by Close.
                    return;
                }

                receivedAuthorization = context.Request.Headers["Authorization"];
                receivedUri = context.Request.Url;
                // The body is encoded per request, so a body the test sets just before its call is
                // the one sent.
                var body = Encoding.UTF8.GetBytes(replyBody);
                context.Response.StatusCode = (int)replyStatus;
                context.Response.ContentType = "application/json";
                // The status, type and length are set before the first write, because the response
                // headers go out with it.
                context.Response.ContentLength64 = body.Length;
                await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// A stub sign-in that reports a logged-in user holding AccessToken. Its sign-in, sign-up,
        /// sign-out, reset and account methods throw NotSupportedException, so any call to them
        /// fails the test.
        /// </summary>
        private sealed class SignedInUser : IAuthenticationService
        {
            public event EventHandler<UserSignedInEventArgs> UserSignedIn;
            public event AsyncEventHandler<EventArgs> UserSigningOut;
            public event EventHandler UserSignedOut;

            public UserContext GetUserContext() => new UserContext { AccessToken = AccessToken };

            public Task<AuthenticationResultEnum> TrySignInFromCacheAsync() => Task.FromResult(AuthenticationResultEnum.UiRequired);

            public bool IsUserLoggedIn() => true;

            public Task<AuthenticationResultEnum> SignInAsync() => throw new NotSupportedException();

            public Task<AuthenticationResultEnum> SignUpAsync() => throw new NotSupportedException();

            public Task<AuthenticationResultEnum> SignUpSignInAsync() => throw new NotSupportedException();

            public Task SignOutAsync() => throw new NotSupportedException();

            public Task<AuthenticationResultEnum> ResetPasswordAsync() => throw new NotSupportedException();

            public Task<bool> HasAccountsAsync() => throw new NotSupportedException();

            public void BuildPublicClientApplication() => throw new NotSupportedException();
        }

        private sealed class ForbiddenCounter : IDataAccessPostErrorActionService
        {
            public int Count { get; private set; }

            public void HandleForbidden() => Count++;
        }
    }
}
