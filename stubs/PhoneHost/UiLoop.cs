// Stands in for Android's main thread: one thread with a message loop, its SynchronizationContext,
// and the MAUI dispatcher (with timers) that posts to it.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace PhoneHost;

public sealed class UiLoop : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<(Action run, bool tick)> queue = new();
    readonly Thread thread;
    int pending;
    public long LastWork = Environment.TickCount64;
    public Exception Crash;

    public UiLoop()
    {
        thread = new Thread(() =>
        {
            SetSynchronizationContext(this);
            foreach (var (run, tick) in queue.GetConsumingEnumerable())
            {
                try { run(); }
                catch (Exception e) { Crash ??= e; }
                finally { if (!tick) Done(); }
            }
        }) { IsBackground = true, Name = "main" };
        thread.Start();
    }

    // Work posted and not yet run, and async handlers not yet ended (timer ticks after the first one don't count: a
    // running clock is a still screen).
    public int Pending => Volatile.Read(ref pending);
    public bool OnLoop => Thread.CurrentThread == thread;
    internal void Add() => Interlocked.Increment(ref pending);
    internal void Done() { LastWork = Environment.TickCount64; Interlocked.Decrement(ref pending); }
    internal void Enqueue(Action run, bool tick = false)
    {
        if (!tick) Add();
        try { queue.Add((run, tick)); } catch (InvalidOperationException) { if (!tick) Done(); }
    }
    public void Stop() => queue.CompleteAdding();

    public T Invoke<T>(Func<T> f)
    {
        if (OnLoop) return f();
        var tcs = new TaskCompletionSource<T>();
        Enqueue(() => { try { tcs.SetResult(f()); } catch (Exception e) { tcs.SetException(e); } });
        return tcs.Task.GetAwaiter().GetResult();
    }

    public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));
    public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });
    public override SynchronizationContext CreateCopy() => this;
    // An async void handler (a click, OnAppearing) counts as work until it ends.
    public override void OperationStarted() => Add();
    public override void OperationCompleted() => Done();

    public bool IsDispatchRequired => !OnLoop;
    public bool Dispatch(Action action) { Enqueue(action); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        var t = CreateTimer();
        t.Interval = delay;
        t.IsRepeating = false;
        t.Tick += (s, e) => action();
        t.Start();
        return true;
    }
    public IDispatcherTimer CreateTimer() => new Timer(this);
    public IDispatcher GetForCurrentThread() => this;

    sealed class Timer(UiLoop loop) : IDispatcherTimer
    {
        System.Threading.Timer timer;
        int first; // a short first wait (an animation's end, a delayed hide) is work still to come
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning { get; private set; }
        public event EventHandler Tick;

        public void Start()
        {
            if (IsRunning) return;
            IsRunning = true;
            if (Interval <= TimeSpan.FromMilliseconds(500)) { first = 1; loop.Add(); }
            timer = new System.Threading.Timer(_ => loop.Enqueue(Fire, true), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        void Fire()
        {
            if (!IsRunning) return;
            if (!IsRepeating) Stop();
            try { Tick?.Invoke(this, EventArgs.Empty); }
            finally { First(); }
        }

        public void Stop()
        {
            IsRunning = false;
            timer?.Dispose();
            First();
        }

        void First() { if (Interlocked.Exchange(ref first, 0) == 1) loop.Done(); }
    }
}
