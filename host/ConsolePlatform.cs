/*
 * Lets the Xamarin.Forms app run in a console without a UI. MainLoop is the single thread that all
 * main-thread work, timers and ticker frames are queued to. ConsolePlatformServices routes Forms'
 * invoke, timer and ticker requests into that loop and answers the rest with fixed values.
 * ConsoleInput blocks a reader until the host supplies a line. The host must call MainLoop.Run on
 * the thread meant as main thread; work enqueued before that waits in the queue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace callerio.biOnyx.Host
{
    using Device = Xamarin.Forms.Device;

    /// <summary>
    /// The console's main thread: a queue of work run one item after another on the thread that calls <see cref="Run"/>.
    /// </summary>
    public sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        Thread thread;
        /// <summary>
        /// Set on every enqueue and after every finished action; WaitIdle measures quiet time from
        /// it.
        /// </summary>
        long lastActivity = Environment.TickCount64;

        public bool IsMainThread => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        /// <summary>
        /// Runs inline on the loop thread itself, since waiting there for the queued item would
        /// block the only thread that can run it.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            // The finally releases the caller even when the callback throws; the exception is then
            // reported by Run, not rethrown to the caller.
            Enqueue(() => { try { d(state); } finally { done.Set(); } });
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        public void Enqueue(Action action)
        {
            Interlocked.Exchange(ref lastActivity, Environment.TickCount64);
            queue.Add(action);
        }

        /// <summary>Waits until no work has come for the given quiet time (or the limit has passed).</summary>
        public void WaitIdle(int quietMs = 400, int limitMs = 15000)
        {
            // Polls every 50 ms and returns once the queue is empty and nothing has been enqueued
            // or finished for quietMs. For example, with defaults, it returns after 400 ms of
            // quiet, or in any case after 15 s.
            var start = Environment.TickCount64;
            while (Environment.TickCount64 - start < limitMs)
            {
                Thread.Sleep(50);
                if (queue.Count == 0 && Environment.TickCount64 - Interlocked.Read(ref lastActivity) > quietMs)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// After this, Run drains the items already queued and returns, and further Enqueue calls
        /// throw from BlockingCollection.
        /// </summary>
        public void Stop() => queue.CompleteAdding();

        public void Run()
        {
            thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            // Blocks while the queue is empty. A throwing action is logged and the loop goes on
            // with the next one.
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Unhandled: " + ex);
                }
                Interlocked.Exchange(ref lastActivity, Environment.TickCount64);
            }
        }
    }

    /// <summary>The console's input as the app reads it: the lines the host hands on while something reads there.</summary>
    public sealed class ConsoleInput : TextReader
    {
        readonly object gate = new object();
        bool asking;
        string answer;

        public bool Asking
        {
            get
            {
                lock (gate)
                {
                    return asking;
                }
            }
        }

        public void Answer(string line)
        {
            lock (gate)
            {
                answer = line;
                asking = false;
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>
        /// Blocks the reading thread until Answer is called. The loop re-checks asking, so a
        /// wake-up without an answer keeps waiting. An Answer given while nobody reads is
        /// overwritten, because ReadLine waits for a fresh one.
        /// </summary>
        public override string ReadLine()
        {
            lock (gate)
            {
                asking = true;
                while (asking)
                {
                    Monitor.Wait(gate);
                }
                return answer;
            }
        }
    }

    /// <summary>
    /// Forms' platform services for the console: the main thread is <see cref="MainLoop"/>; there is no renderer.
    /// </summary>
    public sealed class ConsolePlatformServices : IPlatformServices
    {
        readonly MainLoop loop;

        public ConsolePlatformServices(MainLoop loop) => this.loop = loop;

        /// <summary>
        /// Before Run has recorded the thread, every caller counts as off the main thread.
        /// </summary>
        public bool IsInvokeRequired => !loop.IsMainThread;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>
        /// Reports Android, so Forms' platform-dependent values take their Android variants.
        /// </summary>
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => loop.Enqueue(action);

        public Ticker CreateTicker() => new ConsoleTicker(loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Fixed font sizes, since there is no native toolkit to ask; unknown sizes get 14.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 12,
            NamedSize.Large => 18,
            NamedSize.Title => 22,
            NamedSize.Header => 14,
            NamedSize.Subtitle => 16,
            NamedSize.Caption => 12,
            _ => 14,
        };

        /// <summary>
        /// No renderer measures views, so every native size is zero.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using var client = new HttpClient();
            // The whole body is read into memory so the client can be disposed before the caller
            // reads the stream.
            return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken).ConfigureAwait(false));
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new UserStore(IsolatedStorageFile.GetUserStoreForApplication());

        public void OpenUriAction(Uri uri) => Console.WriteLine("(open " + uri + ")");

        public void QuitApplication() => loop.Stop();

        /// <summary>
        /// The thread-pool timer only queues the callback; it runs on the main loop, and returning
        /// false disposes the timer.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.Enqueue(() =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }), null, interval, interval);
        }

        sealed class ConsoleTicker : Ticker
        {
            readonly MainLoop loop;
            Timer timer;

            public ConsoleTicker(MainLoop loop) => this.loop = loop;

            /// <summary>
            /// Fires about every 16 ms, roughly 60 frames a second, and runs each animation frame
            /// on the main loop.
            /// </summary>
            protected override void EnableTimer() => timer = new Timer(_ => loop.Enqueue(() => SendSignals()), null, 16, 16);

            protected override void DisableTimer() => timer?.Dispose();
        }
    }

    /// <summary>The application's isolated storage, as Forms' platforms hand it on (e.g. the image cache of UriImageSource).</summary>
    sealed class UserStore : IIsolatedStorageFile
    {
        readonly IsolatedStorageFile store;

        public UserStore(IsolatedStorageFile store) => this.store = store;

        /// <summary>
        /// The synchronous isolated-storage calls are wrapped in completed tasks to fit Forms'
        /// asynchronous interface.
        /// </summary>
        public Task CreateDirectoryAsync(string path)
        {
            store.CreateDirectory(path);
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(store.DirectoryExists(path));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(store.FileExists(path));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(store.GetLastWriteTime(path));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(store.OpenFile(path, mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(store.OpenFile(path, mode, access, share));
    }

    /// <summary>The system styles Forms asks its platform for.</summary>
    public sealed class ConsoleSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var dictionary = new ResourceDictionary();
            foreach (var key in new[] { Device.Styles.BodyStyleKey, Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
            {
                // Each standard style key gets an empty Label style, so lookups of Device.Styles
                // resolve to a value.
                dictionary[key] = new Style(typeof(Label));
            }
            return dictionary;
        }
    }
}
