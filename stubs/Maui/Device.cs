// Stand-in for the phone itself: its main thread, clock, network, GPS fix, camera pick, permissions and what it shows
// (toasts, notifications, emails). The MAUI, Essentials and Android stand-ins read and write this state.
using System.Collections.Concurrent;
using Microsoft.Maui.Controls;

namespace StandIn;

public static class Device
{
    public static string DataDir = "";
    public static DateTime Now = DateTime.UtcNow;
    public static bool Network = true, Landscape;
    public static (double Lat, double Lon)? Gps;
    public static string? NextPhoto;
    public static bool LocationGranted = true;
    public static readonly List<string> Shown = new();
    public static MainLoop Loop = new();
    public static Navigator Nav = new();
    public static readonly List<(DateTime Due, long Seq, Action Run, object Owner)> Timers = new();
    static long _seq;

    public static void Show(string line) { lock (Shown) Shown.Add(line); }

    public static void Reset(string dataDir)
    {
        Loop.Stop();
        Loop = new MainLoop();
        Nav = new Navigator();
        lock (Timers) Timers.Clear();
        lock (Shown) Shown.Clear();
        DataDir = dataDir; Now = DateTime.UtcNow; Network = true; Landscape = false; Gps = null; NextPhoto = null; LocationGranted = true;
    }

    public static void Schedule(TimeSpan delay, Action run, object owner)
    {
        lock (Timers) Timers.Add((Now + delay, ++_seq, run, owner));
    }

    public static void Cancel(object owner)
    {
        lock (Timers) Timers.RemoveAll(t => Equals(t.Owner, owner));
    }

    /// <summary>Moves the clock on, running each timer that falls due on the main thread.</summary>
    public static void Advance(TimeSpan span)
    {
        var end = Now + span;
        while (true)
        {
            (DateTime Due, long Seq, Action Run, object Owner) next;
            lock (Timers)
            {
                var due = Timers.Where(t => t.Due <= end).OrderBy(t => t.Due).ThenBy(t => t.Seq).ToList();
                if (due.Count == 0) break;
                next = due[0];
                Timers.Remove(next);
            }
            if (next.Due > Now) Now = next.Due;
            Loop.Post(next.Run);
            Loop.WaitIdle();
        }
        Now = end;
    }
}

/// <summary>The one main thread: a queue that a single thread works through, with its SynchronizationContext.</summary>
public class MainLoop : SynchronizationContext
{
    readonly BlockingCollection<Action> _queue = new();
    readonly Thread _thread;
    int _busy, _operations;
    public static int HttpActive, HttpRequests;

    static MainLoop()
    {
        var listener = new System.Diagnostics.Metrics.MeterListener
        {
            InstrumentPublished = (i, l) => { if (i.Name == "http.client.active_requests") l.EnableMeasurementEvents(i); }
        };
        listener.SetMeasurementEventCallback<long>((_, v, _, _) => { Interlocked.Add(ref HttpActive, (int)v); Interlocked.Increment(ref HttpRequests); });
        listener.Start();
    }

    public MainLoop()
    {
        _thread = new Thread(() =>
        {
            SetSynchronizationContext(this);
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { Device.Show($"crash: {e.GetType().Name}: {e.Message}"); Console.Error.WriteLine(e); }
                finally { Interlocked.Decrement(ref _busy); }
            }
        }) { IsBackground = true, Name = "main" };
        _thread.Start();
    }

    public bool IsMainThread => Thread.CurrentThread == _thread;

    /// <summary>Queues the action; once the phone is off, nothing more runs.</summary>
    public void Post(Action action)
    {
        if (_queue.IsAddingCompleted) return;
        Interlocked.Increment(ref _busy);
        _queue.Add(action);
    }

    public override void Post(SendOrPostCallback d, object? state) => Post(() => d(state));

    public override void Send(SendOrPostCallback d, object? state)
    {
        if (IsMainThread) { d(state); return; }
        using var done = new ManualResetEventSlim();
        Post(() => { try { d(state); } finally { done.Set(); } });
        done.Wait();
    }

    public override void OperationStarted() => Interlocked.Increment(ref _operations);
    public override void OperationCompleted() => Interlocked.Decrement(ref _operations);
    public override SynchronizationContext CreateCopy() => this;

    public void Stop() => _queue.CompleteAdding();

    /// <summary>
    /// Waits until nothing is queued, no request is out and every handler has ended or waits for an answer;
    /// after network traffic, a longer quiet spell lets background work that follows a response finish too.
    /// </summary>
    public void WaitIdle(int timeoutMs = 30000)
    {
        int quiet = 0, requests = HttpRequests;
        var start = Environment.TickCount64;
        while (quiet < (HttpRequests == requests ? 8 : 30) && Environment.TickCount64 - start < timeoutMs)
        {
            Thread.Sleep(15);
            var idle = _busy == 0 && Volatile.Read(ref HttpActive) <= 0 && (_operations == 0 || Device.Nav.Alert != null);
            quiet = idle ? quiet + 1 : 0;
        }
    }
}
