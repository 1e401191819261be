using System;
using System.Diagnostics;
using System.Net.Http;
using System.Runtime.CompilerServices;

namespace callerio.biOnyx.Shared.Debugging
{
    /// <summary>
    /// Measures how long a piece of work takes and writes it to the trace listeners (debug output) when
    /// the work ends.
    /// </summary>
    public static class DebugMonitor
    {
        /// <summary>
        /// Monitors a method; dispose the result when the method ends.
        /// </summary>
        public static IDisposable ForThisMethod([CallerMemberName] string methodName = "")
        {
            return new MethodMonitor(methodName);
        }

        /// <summary>
        /// Monitors an HTTP request; call Complete with the response or the error, then dispose.
        /// </summary>
        public static HttpRequestMonitor ForHttpRequest(HttpRequestMessage request)
        {
            return new HttpRequestMonitor(request);
        }

        private sealed class MethodMonitor : IDisposable
        {
            private readonly string methodName;
            private readonly Stopwatch stopwatch = Stopwatch.StartNew();
            private bool disposed;

            public MethodMonitor(string methodName)
            {
                this.methodName = methodName;
                Trace.WriteLine($"[DebugMonitor] {methodName} started");
            }

            public void Dispose()
            {
                if (disposed)
                {
                    return;
                }

                disposed = true;
                stopwatch.Stop();
                Trace.WriteLine($"[DebugMonitor] {methodName} took {stopwatch.ElapsedMilliseconds} ms");
            }
        }
    }

    /// <summary>
    /// Timing of one HTTP request; the outcome is written when it is disposed.
    /// </summary>
    public sealed class HttpRequestMonitor : IDisposable
    {
        private readonly string request;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();
        private string outcome = "not completed";
        private bool disposed;

        internal HttpRequestMonitor(HttpRequestMessage request)
        {
            this.request = request == null ? "<no request>" : $"{request.Method} {request.RequestUri}";
        }

        public TimeSpan Elapsed => stopwatch.Elapsed;

        public void Complete(HttpResponseMessage response)
        {
            stopwatch.Stop();
            outcome = response == null ? "no response" : $"{(int)response.StatusCode} {response.StatusCode}";
        }

        public void Complete(Exception exception)
        {
            stopwatch.Stop();
            outcome = exception == null ? "failed" : $"failed: {exception.GetType().Name}: {exception.Message}";
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            stopwatch.Stop();
            Trace.WriteLine($"[DebugMonitor] {request} -> {outcome} in {stopwatch.ElapsedMilliseconds} ms");
        }
    }
}
