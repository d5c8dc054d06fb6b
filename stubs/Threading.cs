// Stands in for the app framework: threading helpers that the scripting module calls.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;

namespace CybeLor.Threading
{
    /// <summary>
    /// Action which runs once after a delay each time it is scheduled.
    /// </summary>
    public class ScheduledAction
    {
        readonly Action action;
        readonly bool runOnUIThread;
        readonly Timer timer;
        int isScheduled;

        /// <summary>
        /// Initialize new <see cref="ScheduledAction"/> instance.
        /// </summary>
        /// <param name="action">Action.</param>
        /// <param name="runOnUIThread">True to run the action on the UI thread.</param>
        public ScheduledAction(Action action, bool runOnUIThread = true)
        {
            this.action = action;
            this.runOnUIThread = runOnUIThread;
            this.timer = new Timer(_ => this.Execute());
        }

        void Execute()
        {
            if (Interlocked.Exchange(ref this.isScheduled, 0) == 0)
                return;
            if (this.runOnUIThread)
                Dispatcher.UIThread.Post(this.action);
            else
                this.action();
        }

        /// <summary>
        /// Schedule the action unless it is already scheduled.
        /// </summary>
        public void Schedule(int delayMillis)
        {
            if (Interlocked.Exchange(ref this.isScheduled, 1) == 0)
                this.timer.Change(Math.Max(0, delayMillis), Timeout.Infinite);
        }

        /// <summary>
        /// Schedule the action again, replacing any pending schedule.
        /// </summary>
        public void Reschedule(int delayMillis)
        {
            Interlocked.Exchange(ref this.isScheduled, 1);
            this.timer.Change(Math.Max(0, delayMillis), Timeout.Infinite);
        }
    }

    /// <summary>
    /// Extensions for <see cref="SynchronizationContext"/>.
    /// </summary>
    public static class SynchronizationContextExtensions
    {
        /// <summary>
        /// Post an action to the context.
        /// </summary>
        public static void Post(this SynchronizationContext context, Action action) =>
            context.Post(_ => action(), null);
    }
}

namespace CybeLor.Threading.Tasks
{
    /// <summary>
    /// <see cref="TaskFactory"/> which runs tasks on at most a fixed number of dedicated threads.
    /// </summary>
    public class FixedThreadsTaskFactory : TaskFactory
    {
        /// <summary>
        /// Initialize new <see cref="FixedThreadsTaskFactory"/> instance.
        /// </summary>
        public FixedThreadsTaskFactory(int maxConcurrencyLevel, bool useBackgroundThreads) : this(null, maxConcurrencyLevel, useBackgroundThreads)
        { }

        /// <summary>
        /// Initialize new <see cref="FixedThreadsTaskFactory"/> instance.
        /// </summary>
        public FixedThreadsTaskFactory(string? name, int maxConcurrencyLevel, bool useBackgroundThreads) : base(new FixedThreadsTaskScheduler(name, maxConcurrencyLevel, useBackgroundThreads))
        { }

        /// <summary>
        /// Number of threads which are running tasks.
        /// </summary>
        public int BusyThreadCount => ((FixedThreadsTaskScheduler)this.Scheduler!).BusyThreadCount;

        /// <summary>
        /// Maximum number of threads.
        /// </summary>
        public int MaximumConcurrencyLevel => this.Scheduler!.MaximumConcurrencyLevel;
    }

    // Scheduler which creates threads on demand, up to a maximum.
    sealed class FixedThreadsTaskScheduler(string? name, int maxConcurrencyLevel, bool useBackgroundThreads) : TaskScheduler
    {
        readonly Queue<Task> tasks = new();
        int busyThreadCount;
        int threadCount;
        int idleThreadCount;

        public int BusyThreadCount => this.busyThreadCount;

        public override int MaximumConcurrencyLevel => maxConcurrencyLevel;

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (this.tasks)
                return this.tasks.ToArray();
        }

        protected override void QueueTask(Task task)
        {
            lock (this.tasks)
            {
                this.tasks.Enqueue(task);
                if (this.idleThreadCount > 0)
                {
                    Monitor.Pulse(this.tasks);
                    return;
                }
                if (this.threadCount >= maxConcurrencyLevel)
                    return;
                ++this.threadCount;
            }
            new Thread(this.ThreadEntry)
            {
                IsBackground = useBackgroundThreads,
                Name = name,
            }.Start();
        }

        void ThreadEntry()
        {
            while (true)
            {
                Task task;
                lock (this.tasks)
                {
                    while (this.tasks.Count == 0)
                    {
                        ++this.idleThreadCount;
                        var signaled = Monitor.Wait(this.tasks, 10000);
                        --this.idleThreadCount;
                        if (!signaled && this.tasks.Count == 0)
                        {
                            --this.threadCount;
                            return;
                        }
                    }
                    task = this.tasks.Dequeue();
                }
                Interlocked.Increment(ref this.busyThreadCount);
                try
                {
                    this.TryExecuteTask(task);
                }
                finally
                {
                    Interlocked.Decrement(ref this.busyThreadCount);
                }
            }
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => false;
    }
}
