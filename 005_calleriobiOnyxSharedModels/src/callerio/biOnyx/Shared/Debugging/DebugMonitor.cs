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
        /// Monitors a method; optionally call Complete with the outcome, and dispose the result when
        /// the method ends.
        /// </summary>
        public static MethodMonitor ForThisMethod([CallerMemberName] string methodName = "")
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
    }

    /// <summary>
    /// Timing of one method; the outcome (if any) is written when it is disposed.
    /// </summary>
    public sealed class MethodMonitor : IDisposable
    {
        private readonly string methodName;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();
        private string outcome;
        private bool disposed;

        internal MethodMonitor(string methodName)
        {
            this.methodName = methodName;
            Trace.WriteLine($"[DebugMonitor] {methodName} started");
        }

        public TimeSpan Elapsed => stopwatch.Elapsed;

        /// <summary>
        /// Records how the method ended (e.g. "Success"); the time is taken here.
        /// </summary>
        public void Complete(string result)
        {
            stopwatch.Stop();
            outcome = result;
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            stopwatch.Stop();
            Trace.WriteLine(outcome == null
                ? $"[DebugMonitor] {methodName} took {stopwatch.ElapsedMilliseconds} ms"
                : $"[DebugMonitor] {methodName} -> {outcome} in {stopwatch.ElapsedMilliseconds} ms");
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
