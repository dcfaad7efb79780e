// Stand-in for Silverlight's System.Windows.Threading: one UI thread with a dispatcher that the host pumps.
// DispatcherTimer runs on the dispatcher's clock, which moves only when the host waits, as that time really passes.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace System.Windows.Threading
{
    public class DispatcherOperation
    {
    }

    public class Dispatcher
    {
        readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        readonly SemaphoreSlim signal = new SemaphoreSlim(0);
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();
        internal TimeSpan Now;
        internal int Outstanding;
        long busyUntil;
        Thread uiThread;

        public bool CheckAccess()
        {
            return Thread.CurrentThread == uiThread;
        }

        public DispatcherOperation BeginInvoke(Action a)
        {
            queue.Enqueue(a);
            signal.Release();
            return new DispatcherOperation();
        }

        /// <summary>
        /// Makes the calling thread the UI thread, with a synchronization context that brings completions back to it.
        /// </summary>
        internal void Attach()
        {
            uiThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
        }

        /// <summary>
        /// Runs an action on the UI thread as the phone does: an exception goes to Application.UnhandledException,
        /// and one that is left unhandled ends the app.
        /// </summary>
        internal void Run(Action a)
        {
            try
            {
                a();
            }
            catch (Exception ex)
            {
                if (ex is Reflection.TargetInvocationException && ex.InnerException != null)
                    ex = ex.InnerException;
                if (Application.Current == null || !Application.Current.RaiseUnhandledException(ex))
                {
                    PhoneDevice.Print("Unhandled exception: " + ex);
                    Environment.Exit(1);
                }
            }
        }

        /// <summary>
        /// Network work that no operation counts: the host waits a little after each request and answer.
        /// </summary>
        internal void KeepBusy()
        {
            Interlocked.Exchange(ref busyUntil, DateTime.UtcNow.AddMilliseconds(300).Ticks);
        }

        bool Busy
        {
            get { return Volatile.Read(ref Outstanding) > 0 || DateTime.UtcNow.Ticks < Interlocked.Read(ref busyUntil); }
        }

        /// <summary>
        /// Runs what is queued until nothing is queued and no background operation is under way.
        /// </summary>
        internal void Settle()
        {
            var deadline = DateTime.UtcNow.AddSeconds(60);
            var quiet = 0;
            while (quiet < 3 && DateTime.UtcNow < deadline)
            {
                if (RunNext())
                {
                    quiet = 0;
                }
                else if (!signal.Wait(Busy ? 50 : 20))
                {
                    quiet = Busy ? 0 : quiet + 1;
                }
            }
        }

        /// <summary>
        /// Moves the clock on as the time really passes, ticking each timer at its moment in both.
        /// </summary>
        internal void Advance(TimeSpan span)
        {
            var origin = DateTime.UtcNow - Now;
            var end = Now + span;
            while (true)
            {
                Settle();
                var next = Timers.Where(t => t.IsEnabled).OrderBy(t => t.Due).FirstOrDefault();
                if (next == null || next.Due > end)
                    break;
                RunUntil(origin + next.Due);
                Now = next.Due;
                next.Due = Now + (next.Interval > TimeSpan.Zero ? next.Interval : TimeSpan.FromMilliseconds(1));
                Run(next.RaiseTick);
            }
            RunUntil(origin + end);
            Now = end;
        }

        void RunUntil(DateTime moment)
        {
            while (DateTime.UtcNow < moment)
                if (!RunNext())
                    signal.Wait(TimeSpan.FromTicks(Math.Max(0, (moment - DateTime.UtcNow).Ticks)));
        }

        /// <summary>
        /// Runs the first queued action, if any.
        /// </summary>
        bool RunNext()
        {
            Action a;
            if (!queue.TryDequeue(out a))
                return false;
            signal.Wait(0);
            Run(a);
            return true;
        }
    }

    internal class DispatcherSynchronizationContext : SynchronizationContext
    {
        readonly Dispatcher dispatcher;

        public DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            dispatcher.BeginInvoke(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (dispatcher.CheckAccess())
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                dispatcher.BeginInvoke(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }

        public override void OperationStarted()
        {
            Interlocked.Increment(ref dispatcher.Outstanding);
        }

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref dispatcher.Outstanding);
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }

    public class DispatcherTimer
    {
        internal TimeSpan Due;

        public event EventHandler Tick;

        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }

        public void Start()
        {
            var dispatcher = Deployment.Current.Dispatcher;
            Due = dispatcher.Now + (Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1));
            IsEnabled = true;
            if (!dispatcher.Timers.Contains(this))
                dispatcher.Timers.Add(this);
        }

        public void Stop()
        {
            IsEnabled = false;
            Deployment.Current.Dispatcher.Timers.Remove(this);
        }

        internal void RaiseTick()
        {
            if (Tick != null)
                Tick(this, EventArgs.Empty);
        }
    }
}
