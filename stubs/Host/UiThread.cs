// Stand-in for the phone's UI thread: one thread with a message loop, its SynchronizationContext and
// the MAUI dispatcher over it.
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;

namespace Host;

public sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new();
    readonly Thread thread;
    long lastWork = Environment.TickCount64;

    public UiThread()
    {
        _ = HttpWatch.Pending;
        thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
        thread.Start();
    }

    void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var (callback, state) in queue.GetConsumingEnumerable())
        {
            try
            {
                lastWork = Environment.TickCount64;
                callback(state);
            }
            catch (Exception ex)
            {
                // A platform reports an unhandled UI exception; the app's async void handlers end here.
                Console.WriteLine($"[error] {ex.GetType().Name}: {ex.Message}");
            }
        }
    }

    public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

    public override void Send(SendOrPostCallback d, object state)
    {
        if (!IsDispatchRequired)
        {
            d(state);
            return;
        }
        ExceptionDispatchInfo error = null;
        using var done = new ManualResetEventSlim();
        Post(_ =>
        {
            try { d(state); }
            catch (Exception ex) { error = ExceptionDispatchInfo.Capture(ex); }
            finally { done.Set(); }
        }, null);
        done.Wait();
        error?.Throw();
    }

    public override SynchronizationContext CreateCopy() => this;

    /// <summary>
    /// Waits until no HTTP request of the app is under way and the UI thread has had nothing to do for
    /// a moment (at most ten seconds), so that the app's answer to an action is on screen.
    /// </summary>
    public async Task Settle()
    {
        var end = Environment.TickCount64 + 10000;
        await Task.Delay(200);
        while ((HttpWatch.Pending > 0 || Environment.TickCount64 - lastWork < 300) && Environment.TickCount64 < end)
            await Task.Delay(100);
    }

    /// <summary>
    /// Counts the HTTP requests under way, from the events HttpClient reports.
    /// </summary>
    sealed class HttpWatch : IObserver<System.Diagnostics.DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        public static int Pending;

        static HttpWatch() => System.Diagnostics.DiagnosticListener.AllListeners.Subscribe(new HttpWatch());

        public void OnNext(System.Diagnostics.DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut"));
        }

        public void OnNext(KeyValuePair<string, object> value)
        {
            if (value.Key.EndsWith(".Start"))
                Interlocked.Increment(ref Pending);
            else if (value.Key.EndsWith(".Stop"))
                Interlocked.Decrement(ref Pending);
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }

    /// <summary>
    /// Runs the work on the UI thread and hands back its result.
    /// </summary>
    public Task<T> InvokeAsync<T>(Func<Task<T>> work)
    {
        var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(async _ =>
        {
            try { result.SetResult(await work()); }
            catch (Exception ex) { result.SetException(ex); }
        }, null);
        return result.Task;
    }

    public Task InvokeAsync(Func<Task> work) => InvokeAsync(async () => { await work(); return true; });

    public Task<T> InvokeAsync<T>(Func<T> work) => InvokeAsync(() => Task.FromResult(work()));

    public Task InvokeAsync(Action work) => InvokeAsync(() => { work(); return true; });

    public bool IsDispatchRequired => Thread.CurrentThread != thread;

    public bool Dispatch(Action action)
    {
        Post(_ => action(), null);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new DispatcherTimer(this);

    public IDispatcher GetForCurrentThread() => this;

    sealed class DispatcherTimer(UiThread ui) : IDispatcherTimer
    {
        Timer timer;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            timer = new Timer(_ => ui.Dispatch(() =>
            {
                if (!IsRepeating)
                    Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
