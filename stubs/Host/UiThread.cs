// Stand-in for the phone's UI thread: one thread runs the app's work in order, async handlers come back to it,
// and an exception that the app leaves unhandled is reported through Error instead of being swallowed.
// The phone's locale is en-ZA: English texts, ',' as the decimal separator.
using System.Collections.Concurrent;
using System.Globalization;

namespace BuckShot.Host;

public sealed class UiThread : SynchronizationContext
{
    readonly BlockingCollection<Action> queue = new();

    public event Action<Exception> Error;

    public override SynchronizationContext CreateCopy() => this;

    public override void Post(SendOrPostCallback callback, object state)
    {
        if (!queue.IsAddingCompleted)
            queue.Add(() => callback(state));
    }

    // Runs the queue on the calling thread until Stop.
    public void Run()
    {
        SetSynchronizationContext(this);
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("en-ZA");
        foreach (var action in queue.GetConsumingEnumerable())
        {
            // The loop keeps going after an exception, whereas on a phone an exception left
            // unhandled on the UI thread ends the app.
            try { action(); }
            catch (Exception e) { Error?.Invoke(e); }
        }
    }

    public static UiThread StartNew()
    {
        var ui = new UiThread();
        new Thread(ui.Run) { IsBackground = true, Name = "UI" }.Start();
        return ui;
    }

    public void Stop() => queue.CompleteAdding();

    public Task<T> Invoke<T>(Func<T> work)
    {
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(_ =>
        {
            try { done.SetResult(work()); }
            catch (Exception e) { done.SetException(e); }
        }, null);
        return done.Task;
    }

    public Task Invoke(Action work) => Invoke(() => { work(); return true; });
}
