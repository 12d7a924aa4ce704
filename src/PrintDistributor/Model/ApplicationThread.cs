/*
 * Runs the application's work on a thread started in the constructor: it adds a file log target,
 * logs the configured virtual printer count, then waits until Stop sets the event. Startup errors
 * are logged and handed to OnStopAction.
 */
using System;
using System.Threading;
using Model.Logging;

namespace Model
{
    public class ApplicationThread
    {
        private readonly ManualResetEvent _stopping = new ManualResetEvent(false);
        private readonly Thread _thread;

        public Action OnStopAction { get; set; }

        public ApplicationThread()
        {
            _thread = new Thread(Run);
            _thread.Start();
        }

        public void Stop()
        {
            _stopping.Set();
            // Join is skipped when Stop is called on the worker thread itself, because a thread
            // waiting for its own exit would block forever.
            if (Thread.CurrentThread != _thread) _thread.Join();
            Logger.LogInfo("Application thread stopped");
        }

        private void Run()
        {
            try
            {
                Logger.AddTarget(new FileLogger(Paths.ApplicationLogFile));
                Logger.LogInfo($"Application thread started with {Configuration.Load().VirtualPrinters.Count} virtual printers");
                _stopping.WaitOne();
            }
            catch (Exception e)
            {
                Logger.LogError(e.Message);
                OnStopAction?.Invoke();
            }
        }
    }
}
