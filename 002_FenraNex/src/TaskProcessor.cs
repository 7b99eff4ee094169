/*
 * Runs string-identified tasks on a bounded pool of worker threads fed from a shared FIFO list,
 * and reports each state change through the Progress event. EnqueueTask adds an id to m_Tasks,
 * creates a new background Worker when every existing one is busy and the pool is below its limit,
 * and signals an auto-reset event. Each background worker loops: it dequeues under the m_Tasks
 * lock, holds the id in m_ProcessingTasks while the derived processTask runs, and blocks on the
 * event when nothing can be taken. RunTask instead runs one task synchronously on the caller's
 * thread. Derived classes supply createWorker and override the Worker hooks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using log4net;
using System.Security.Permissions;
using System.Runtime.Remoting.Lifetime;
using Commons;

namespace FenraNex
{
    [SecurityPermissionAttribute(SecurityAction.Demand)]
    public class TaskProcessor : MarshalByRefObject
    {
        /// <summary>
        /// The order matters: InProcess relies on Enqueued and Processing being the two lowest
        /// values.
        /// </summary>
        public enum TaskState
        {
            Enqueued = 0,
            Processing,
            Finished,
            Cancelled,
            Failed,
            LoggedOut
        }

        public class TaskProgressEventArgs : EventArgs
        {
            public string TaskId;
            public int Percentage;
            public TaskState State;
            public string StateInfo;

            /// <summary>
            /// Failed and LoggedOut count neither as completed nor as in process.
            /// </summary>
            public bool Completed() { return State == TaskState.Finished || State == TaskState.Cancelled; }
            public bool InProcess() { return State <= TaskState.Processing; }
        }
        /// <summary>
        /// Starting with an empty handler means the event can be raised without a null check even
        /// when nobody has subscribed.
        /// </summary>
        public event EventHandler<TaskProgressEventArgs> Progress = delegate (object sender, TaskProgressEventArgs e) { };

        /// <summary>
        /// Wraps one thread of task execution, and derived workers override processTask, cancelTask
        /// and postProcessTask. A background worker keeps pulling ids from the processor's queue
        /// until cancelled. A foreground worker processes the single id passed to Execute and then
        /// leaves its loop.
        /// </summary>
        protected class Worker
        {
            public Worker(TaskProcessor processor, bool isBackgroundTask)
            {
                m_Processor = processor;
                m_IsBackgroundTask = isBackgroundTask;
            }

            /// <summary>
            /// Runs the task on the calling thread and returns true only if the last emitted state
            /// is Finished. Exceptions that escape run are logged and rethrown.
            /// </summary>
            public bool Execute(string taskId)
            {
                try
                {
                    m_TaskId = taskId;
                    m_Thread = Thread.CurrentThread;

                    run();

                    return State == TaskState.Finished;
                }
                catch (Exception ex)
                {
                    m_Logger.Error("Execute() failed.", ex);
                    throw;
                }
            }
            public void Start()
            {
                m_Thread = new Thread(run);
                m_Thread.Start();
            }

            /// <summary>
            /// A worker counts as busy exactly while it holds a task id, and this is what
            /// EnqueueTask and GetProcessingTasksCount rely on.
            /// </summary>
            public bool IsWorking()
            {
                return m_TaskId != null;
            }

            public string GetTaskId()
            {
                return m_TaskId;
            }

            public void Cancel()
            {
                // Does nothing before the worker has a thread, and does nothing when called from
                // the worker's own thread, where a Join would wait on itself.
                if (m_Thread != null && Thread.CurrentThread.ManagedThreadId != m_Thread.ManagedThreadId)
                {
                    if (m_Logger != null) m_Logger.Info("Cancel task " + m_TaskId);

                    m_Cancelled = true;

                    if (m_TaskId != null)
                    {
                        // Emitting Cancelled first sets m_Cancelled's companion State, so an
                        // exception raised by the interrupted processTask is not reported as
                        // Failed. The worker then gets one second to finish after cancelTask
                        // before its thread is aborted.
                        this.emitProgressEvent(TaskState.Cancelled);
                        cancelTask();
                        if (!m_Thread.Join(1000))
                        {
                            m_Logger.Info("Abort task " + m_TaskId);
                            m_Thread.Abort();
                        }
                    }
                    else
                    {
                        m_Logger.Info("Abort empty worker");
                        // Sets the shared event so that a worker blocked waiting for work wakes
                        // and sees m_Cancelled. The thread is then aborted.
                        m_Processor.m_TaskEnqeued.Set();
                        m_Thread.Abort();
                    }
                }
            }

            protected TaskProcessor Processor { get { return m_Processor; } }
            protected TAppContext Context { get { return m_Processor.Context; } }
            protected TaskState State { get; private set; }

            protected virtual void cancelTask() { }
            protected virtual void processTask() { }
            protected virtual void postProcessTask() { }

            /// <summary>
            /// Records the state locally, which Execute reads afterwards, and raises the
            /// processor's Progress event with the current task id.
            /// </summary>
            protected void emitProgressEvent(TaskState state, int percent = 0, string info = null)
            {
                State = state;

                m_Processor.Progress(m_Processor, new TaskProgressEventArgs() { TaskId = m_TaskId, State = state, Percentage = percent, StateInfo = info });
            }

            private void run()
            {
                try
                {
                    m_Logger.Info("Run");

                    while (!m_Cancelled)
                    {
                        // m_TaskId is cleared before each dequeue so that IsWorking reports idle
                        // while the worker waits. No id is taken while the processor is suspended.
                        if (m_IsBackgroundTask)
                        {
                            m_TaskId = null;

                            lock (m_Processor.m_Tasks) 
                            {
                                if (m_Processor.m_Tasks.Count > 0 && !m_Processor.m_IsSuspended)
                                    m_TaskId = m_Processor.dequeueItem();
                            }

                            if (m_TaskId == null)
                            {
                                m_Logger.Info("Wait for task");
                                // When woken, the worker loops back to check m_Cancelled and then
                                // tries to dequeue again. A wake-up with an empty queue simply
                                // leads to another wait.
                                m_Processor.m_TaskEnqeued.WaitOne();
                                m_Logger.Info("New task signaled");
                                continue;
                            }

                            lock (m_Processor.m_ProcessingTasks)
                            {
                                m_Processor.m_ProcessingTasks.Add(m_TaskId);
                            }
                        }

                        m_Logger.Info("Process task " + m_TaskId);

                        emitProgressEvent(TaskState.Processing);

                        bool completed = false;

                        try
                        {
                            try
                            {
                                processTask();
                                completed = true;
                            }
                            catch (ThreadAbortException)
                            {
                                throw;
                            }
                            catch (TaskException terr)
                            {
                                emitProgressEvent(terr.State);
                            }
                            catch (Exception)
                            {
                                if (!m_Cancelled)
                                    emitProgressEvent(TaskState.Failed);
                            }
                        }
                        finally
                        {
                            // Errors from postProcessTask are only logged. The id is then removed
                            // from the processing list, and Finished with 100% is emitted only
                            // after cleanup.
                            try { postProcessTask(); }
                            catch (Exception ex)
                            {
                                if (m_Logger != null) m_Logger.Error("postProcessTask() failed", ex);
                            }

                            if (m_IsBackgroundTask)
                            {
                                lock (m_Processor.m_ProcessingTasks)
                                {
                                    m_Processor.m_ProcessingTasks.Remove(m_TaskId);
                                }
                            }

                            if (completed)
                                emitProgressEvent(TaskState.Finished, 100);

                            m_Logger.Info(m_TaskId + " processed " + completed);

                            m_TaskId = null;
                        }

                        if (!m_IsBackgroundTask)
                            break;
                    }
                }
                catch (ThreadAbortException)
                {
                    if (!m_Cancelled)
                    {
                        if (m_Logger != null) m_Logger.Error("run() failed");
                        emitProgressEvent(TaskState.Failed);
                    }
                    else
                    {
                        if (m_Logger != null) m_Logger.Error("run() cancelled");
                    }
                }
                catch (Exception ex)
                {
                    if (m_Logger != null) m_Logger.Error("run() failed", ex);
                    if (!m_Cancelled)
                        emitProgressEvent(TaskState.Failed);
                }
                finally
                {
                    m_Logger.Info("Task ended");

                    // A non-null id here means the thread was aborted before the inner finally
                    // cleared it. Cleanup and removal from the processing list are repeated for
                    // that case.
                    if (m_TaskId != null)
                    {
                        postProcessTask();

                        if (m_IsBackgroundTask)
                        {
                            lock (m_Processor.m_ProcessingTasks)
                            {
                                m_Processor.m_ProcessingTasks.Remove(m_TaskId);
                            }
                        }

                        m_TaskId = null;
                    }
                }
            }

            /// <summary>
            /// Thrown from processTask to stop a task with the given state, which defaults to
            /// Failed.
            /// </summary>
            protected class TaskException : Exception
            {
                public TaskException(TaskState state = TaskState.Failed)
                {
                    State = state;
                }

                public TaskState State { get; private set; }
            }

            protected ILog m_Logger;
            protected string m_TaskId;
            protected bool m_Cancelled;
            protected bool m_IsBackgroundTask = true;

            private TaskProcessor m_Processor;
            private Thread m_Thread;
        }

        public TaskProcessor(TAppContext context)
        {
            Context = context;
            // Caps background workers at five unless a derived class changes m_MaxWorkersCount.
            m_MaxWorkersCount = 5;
        }

        public TAppContext Context { get; private set; }

        /// <summary>
        /// Checks the queued and processing lists under separate locks, so the result is a
        /// momentary view.
        /// </summary>
        public bool AllDone()
        {
            lock (m_Tasks)
            {
                if (m_Tasks.Count > 0) return false;
            }
            lock (m_ProcessingTasks)
            {
                if (m_ProcessingTasks.Count > 0) return false;
            }
            return true;
        }

        /// <summary>
        /// Running tasks continue; workers only stop taking new ids from the queue.
        /// </summary>
        public void Suspend()
        {
            m_IsSuspended = true;
        }

        public bool IsSuspended()
        {
            return m_IsSuspended;
        }

        public void Resume()
        {
            m_IsSuspended = false;

            // The event was not signalled while suspended, so waiting workers would stay blocked
            // on a non-empty queue without this.
            if (m_Tasks.Count > 0)
                m_TaskEnqeued.Set();
        }

        /// <summary>
        /// Returns queued ids first, followed by ids currently being processed.
        /// </summary>
        public List<string> GetTasks()
        {
            List<string> allTasks = new List<string>();
            lock (m_Tasks)
            {
                allTasks.AddRange(m_Tasks);
            }
            lock (m_ProcessingTasks)
            {
                allTasks.AddRange(m_ProcessingTasks);
            }
            return allTasks;
        }

        public virtual void StartUp()
        {
        }

        /// <summary>
        /// Cancels and drops every worker, then sets the list to null. After this EnqueueTask
        /// returns false and GetProcessingTasksCount returns 0.
        /// </summary>
        public virtual void ShutDown()
        {
            lock (m_Workers)
            {
                m_Workers.ForEach(w => { w.Cancel(); });
                m_Workers.Clear();
                m_Workers = null;
            }
        }

        public virtual bool EnqueueTask(string taskId)
        {
            m_Logger.Info("Enqueue " + taskId);

            if (m_Workers != null)
            {
                Worker newWorker = null;
                lock (m_Workers)
                {
                    // TrueForAll is true on an empty list, so the first enqueue creates the first
                    // worker. With five busy workers the id just waits in the queue. The thread is
                    // started outside the lock.
                    if (m_Workers.TrueForAll(w => w.IsWorking()) && m_Workers.Count < m_MaxWorkersCount)
                    {
                        m_Logger.Info("Create new worker");
                        newWorker = createWorker(true);
                        m_Workers.Add(newWorker);
                    }
                }
                if (newWorker != null)
                {
                    newWorker.Start();
                    m_Logger.Info("Worker started");
                }

                lock (m_Tasks)
                {
                    enqueueItem(taskId);
                }

                // If the new worker is already waiting, it is woken by this signal even though it
                // was started before the id was added.
                if (!m_IsSuspended)
                {
                    m_Logger.Info("Signal task added");
                    m_TaskEnqeued.Set();
                }

                Progress(this, new TaskProgressEventArgs() { TaskId = taskId, State = TaskState.Enqueued, Percentage = 0, StateInfo = "Enqueued" });

                m_Logger.Info("Enqueued " + taskId);

                return true;
            }
            m_Logger.Info("No workers");
            return false;
        }

        /// <summary>
        /// Uses a foreground worker that is never added to m_Workers, m_Tasks or m_ProcessingTasks,
        /// so queue queries and cancellation methods do not see it.
        /// </summary>
        public bool RunTask(string taskId)
        {
            try
            {
                Worker proc = createWorker(false);
                return proc.Execute(taskId);
            }
            catch (Exception ex)
            {
                m_Logger.Error("RunTask() failed.", ex);
                throw;
            }
        }

        public bool IsTaskProcessing(string taskId)
        {
            lock (m_ProcessingTasks)
            {
                if (m_ProcessingTasks.Contains(taskId)) return true;
            }
            return false;
        }

        /// <summary>
        /// An id counts as enqueued while it is waiting and also while a background worker is
        /// processing it.
        /// </summary>
        public bool IsTaskEnqueued(string taskId)
        {
            lock (m_Tasks)
            {
                if (m_Tasks.Contains(taskId)) return true;
            }

            if (IsTaskProcessing(taskId)) return true;

            return false;
        }

        /// <summary>
        /// Counts workers that currently hold a task id, not the entries in m_ProcessingTasks.
        /// </summary>
        public int GetProcessingTasksCount()
        {
            if (m_Workers == null)
                return 0;

            lock (m_Workers)
            {
                return m_Workers.FindAll(w => w.IsWorking()).Count;
            }
        }

        /// <summary>
        /// Idle workers are cancelled and dropped as well, so later enqueues start fresh workers.
        /// The Cancelled event carries a null TaskId to mean all tasks.
        /// </summary>
        public virtual void CancelAllTasks()
        {
            lock (m_Tasks)
            {
                m_Tasks.Clear();
            }

            if (m_Workers != null)
            {
                lock (m_Workers)
                {
                    m_Workers.ForEach(w => { w.Cancel(); });
                    m_Workers.Clear();
                }

                Progress(this, new TaskProgressEventArgs() { TaskId = null, State = TaskState.Cancelled, Percentage = 0 });
            }
        }

        public virtual void CancelTasks(Predicate<string> match, bool enqueuedOnly = false)
        {
            lock (m_Tasks)
            {
                m_Tasks.RemoveAll(match);
            }

            if (!enqueuedOnly && m_Workers != null)
            {
                lock (m_Workers)
                {
                    // Idle workers hold a null task id, so match must accept null.
                    List<Worker> workers = m_Workers.FindAll(w => match(w.GetTaskId()));
                    if (workers != null)
                    {
                        workers.ForEach(w => { w.Cancel(); m_Workers.Remove(w); });
                    }
                }
            }
        }

        public virtual void CancelTask(string taskId, bool enqueuedOnly = false)
        {
            lock (m_Tasks)
            {
                // An id found in the queue is only removed: no worker is touched and no event is
                // raised.
                if (m_Tasks.Remove(taskId)) return;
            }

            if (!enqueuedOnly && m_Workers != null)
            {
                lock (m_Workers)
                {
                    Worker worker = m_Workers.Find(w => w.GetTaskId() == taskId);
                    if (worker != null)
                    {
                        worker.Cancel();
                        m_Workers.Remove(worker);
                    }
                }
            }
        }

        /// <summary>
        /// Returning null gives the remoting object an infinite lease, so it is not collected while
        /// clients hold proxies.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Derived processors must return their concrete Worker; background is true for pool
        /// workers and false for RunTask.
        /// </summary>
        protected virtual Worker createWorker(bool isBackground)
        {
            return null;
        }

        /// <summary>
        /// Called with the m_Tasks lock held, and the default appends, giving FIFO order.
        /// </summary>
        protected virtual void enqueueItem(string item)
        {
            m_Tasks.Add(item);
        }

        /// <summary>
        /// Callers hold the m_Tasks lock and have checked that the list is non-empty; the oldest id
        /// is taken.
        /// </summary>
        protected virtual string dequeueItem()
        {
            string item = m_Tasks[0];
            m_Tasks.RemoveAt(0);
            return item;
        }

        protected List<string> m_Tasks = new List<string>();
        private List<string> m_ProcessingTasks = new List<string>();
        /// <summary>
        /// Each Set releases one waiting worker, or stays signalled until the next worker waits.
        /// </summary>
        private AutoResetEvent m_TaskEnqeued = new AutoResetEvent(false);
        private List<Worker> m_Workers = new List<Worker>();

        protected ILog m_Logger;
        protected int m_MaxWorkersCount;
        protected bool m_IsSuspended;
    }
}
