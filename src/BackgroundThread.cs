/*
 * Runs queued jobs one at a time, in the order they were queued, on one dedicated worker thread,
 * then reports each job's outcome on the UI thread. Enqueue adds a run/done pair under the lock
 * and pulses the worker. Run waits on that lock, takes the next item, sets IsRunning and gives the
 * job a fresh cancellation token. Afterwards it passes "canceled" and any exception to the job's
 * Done callback through the WPF dispatcher. Cancel signals only the token of the job being run,
 * and IsRunning raises change notifications that UI bindings follow.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Globalization;
using System.Threading;
using Lleap.Simulator.Update.Common;
using System.Linq.Expressions;

namespace ObbeNor
{
  internal class BackgroundThread : NotifyPropertyChangedBase
  {
    /// <summary>
    /// Pairs the work to run on the worker thread with the callback that receives (canceled,
    /// exception) afterwards.
    /// </summary>
    private class WorkerItem
    {
      public Action<CancellationToken> Run { get; set; }
      public Action<bool, Exception> Done { get; set; }
    }

    private static BackgroundThread instance;
    /// <summary>
    /// The first access creates the instance, and its constructor starts the worker thread, so
    /// reading Instance is also what starts the worker.
    /// </summary>
    public static BackgroundThread Instance
    {
      get
      {
        if (instance == null)
          instance = new BackgroundThread();
        return instance;
      }
    }

    public void ShowAsIdle()
    {
      // Clears the busy flag without stopping anything; Run sets it back to true when it takes the
      // next job.
      Instance.IsRunning = false;
    }

    /// <summary>
    /// Guarded by locker; Enqueue adds to it and Run removes from it.
    /// </summary>
    private Queue<WorkerItem> workerItems = new Queue<WorkerItem>();
    private readonly object locker = new object();
    private Thread thread;
    /// <summary>
    /// Replaced before every job, so it always belongs to the job currently running or to the one
    /// that last ran.
    /// </summary>
    private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

    private BackgroundThread()
    {
      Log.Info("Starting background thread");
      thread = new Thread(Run);
      thread.Name = "BackgroundThread";
      thread.IsBackground = true;
      // Jobs run in a single-threaded COM apartment, and IsBackground lets the process exit even
      // though Run's loop never ends.
      thread.SetApartmentState(ApartmentState.STA);
      thread.Start();
    }

    public void Cancel()
    {
      Log.Info("Canceling background thread");
      // A job sees this only if it checks the token or throws OperationCanceledException. A Cancel
      // made while idle hits a source that is replaced before the next job, so it has no effect.
      cancellationTokenSource.Cancel();
    }

    void RunOnUIThread(Action<bool, Exception> action, bool canceled, Exception ex)
    {
      // Invoke blocks the worker until Done returns on the UI thread, so the next job cannot start
      // first; with no current Application, Done is skipped.
      if (System.Windows.Application.Current != null && action != null)
        System.Windows.Application.Current.Dispatcher.Invoke(action, canceled, ex);
    }

    void Run()
    {
      Log.Info("Background thread started");
      // Set the same localization as the one as the ui thread
      Thread.CurrentThread.CurrentUICulture = new CultureInfo(App.SelectedLanguage);

      while (true)
      {
        WorkerItem workerItem = null;
        bool canceled = false;
        Exception ex = null;
        try
        {
          lock (locker)
          {
            // The one-second timeout only re-checks the queue; an empty queue after a wakeup just
            // waits again.
            while (workerItems.Count == 0)
            {
              Monitor.Wait(locker, 1000);
            }
            workerItem = workerItems.Dequeue();
          }

          IsRunning = true;

          // A new source per job keeps a Cancel aimed at an earlier job from cancelling this one.
          cancellationTokenSource = new CancellationTokenSource();
          workerItem.Run(cancellationTokenSource.Token);
        }
        catch (OperationCanceledException)
        {
          canceled = true;
          Log.Info("BackgroundThread.Run() was canceled.");
        }
        catch (Exception exx)
        {
          ex = exx;
          Log.Info(ex, "BackgroundThread.Run() exception in worker function");
        }
        // If we cancel, we still have to do the Done in order to clean up
        try
        {
          // Cleared before Done runs, so bindings already show idle when the UI callback executes.
          IsRunning = false;
          if (workerItem != null && workerItem.Done != null)
          {
            RunOnUIThread(workerItem.Done, canceled, ex);
          }
        }
        catch (Exception done)
        {
          Log.Info(done, "BackgroundThread.Run() exception in done function");
        }
      }
    }

    public void Enqueue(Action<CancellationToken> run, Action<bool, Exception> done)
    {
      if (!thread.IsAlive)
      {
        thread.Start();
      }
      lock (locker)
      {
        workerItems.Enqueue(new WorkerItem { Run = run, Done = done });
        // Wakes the waiting worker at once rather than after its one-second timeout.
        Monitor.Pulse(locker);
      }
    }

    private bool isRunning;

    public bool IsRunning
    {
      get
      {
        return isRunning;
      }
      set
      {
        // Raises a notification only on a real change, so setting the same value twice stays
        // silent.
        if (isRunning == value)
        {
          return;
        }
        isRunning = value;
        NotifyPropertyChanged(() => IsRunning);
      }
    }
  }
}
