using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Downloads.Example
{
    /// <summary>
    /// Runs a job on this thread's dispatcher and posts its awaits back there, as WPF's context does;
    /// Mono's DispatcherSynchronizationContext is not implemented. WebClientWrapper's timer only ticks
    /// on a thread whose dispatcher runs.
    /// </summary>
    public class DispatcherLoop : SynchronizationContext
    {
        private readonly Dispatcher _dispatcher;

        private DispatcherLoop(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback callback, object state)
        {
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => callback(state)));
        }

        /// <summary>
        /// Returns when the job has ended, and throws what the job threw.
        /// </summary>
        public static void Run(Func<Task> job)
        {
            var dispatcher = Dispatcher.CurrentDispatcher;
            var frame = new DispatcherFrame();
            ExceptionDispatchInfo error = null;
            SetSynchronizationContext(new DispatcherLoop(dispatcher));
            dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
            {
                try
                {
                    await job();
                }
                catch (Exception ex)
                {
                    error = ExceptionDispatchInfo.Capture(ex);
                }
                frame.Continue = false;
            }));
            Dispatcher.PushFrame(frame);
            error?.Throw();
        }
    }
}
