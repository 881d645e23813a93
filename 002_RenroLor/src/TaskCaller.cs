/*
 * Runs delegates either on the thread pool while blocking until they finish, or fire-and-forget on
 * the synchronization context captured when an instance is built, optionally after a delay. Each
 * instance owns a TaskFactory bound to that context, so Call and CallDelay end up on the same
 * scheduler.
 */
using System;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace RenroLor
{
    /// <summary>
    /// Helps us to Task in another thread
    /// </summary>
    public class TaskCaller
    {

        /// <summary>
        /// Global switch read by every later constructor; when true the constructor replaces the
        /// current thread's context with a plain SynchronizationContext, whose scheduler posts work
        /// to the thread pool.
        /// </summary>
        public static bool DISABLE_CURRENT_SYNC_CONTEXT = false;
        private TaskScheduler ts_main;
        private TaskFactory tf;

        public TaskCaller(bool disableCurrentSyncContext = false)
        {
            if (disableCurrentSyncContext || DISABLE_CURRENT_SYNC_CONTEXT)
                SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());

            // FromCurrentSynchronizationContext throws InvalidOperationException on a thread with
            // no context, so without the switch an instance must be created on a thread that has
            // one, such as a UI thread.
            ts_main = TaskScheduler.FromCurrentSynchronizationContext();
            tf = new TaskFactory(CancellationToken.None, TaskCreationOptions.None,
                TaskContinuationOptions.None, ts_main);
        }

        static void newTaskAndWait(Task task)
        {
            if (task == null) return;
            task.Wait();
        }

        /// <summary>
        /// Task.Factory uses TaskScheduler.Current, which is the thread pool unless this is called
        /// from inside a task running on another scheduler; Wait rethrows failures wrapped in
        /// AggregateException.
        /// </summary>
        public static void NewTaskAndWait(Func<Task> func)
        {
            // Unwrap follows the Task that func returns, so Wait also waits for that inner task.
            newTaskAndWait(Task.Factory.StartNew<Task>(func).Unwrap());
        }

        public static void NewTaskAndWait<T>(Func<Task<T>> func)
        {
            newTaskAndWait(Task.Factory.StartNew<Task<T>>(func).Unwrap());
        }

        public static void NewTaskAndWait<T>(Func<T> func)
        {
            newTaskAndWait(Task.Factory.StartNew<T>(func));
        }

        public static void NewTaskAndWait(Action func)
        {
            newTaskAndWait(Task.Factory.StartNew(func));
        }

        /// <summary>
        /// Returns without waiting and discards the task, so exceptions thrown by func are not
        /// observed here.
        /// </summary>
        public void Call(Func<Task> func)
        {
            tf.StartNew(func).Unwrap();
        }

        public void Call<T>(Func<Task<T>> func)
        {
            tf.StartNew(func).Unwrap();
        }

        public void Call<T>(Func<T> func)
        {
            tf.StartNew(func);
        }

        public void Call(Action func)
        {
            tf.StartNew(func);
        }

        /// <summary>
        /// A pool thread sleeps for sleepMs and then queues func on this instance's context; -1
        /// sleeps forever and other negative values throw inside the task, so func is never called.
        /// </summary>
        public void CallDelay(Func<Task> func, int sleepMs)
        {
            Task.Run(() =>
                {
                    Thread.Sleep(sleepMs);
                    Call(func);
                });

        }

        public void CallDelay<T>(Func<Task<T>> func, int sleepMs)
        {
            Task.Run(() =>
            {
                Thread.Sleep(sleepMs);
                Call(func);
            });

        }

        public void CallDelay(Action func, int sleepMs)
        {
            Task.Run(() =>
                {
                    Thread.Sleep(sleepMs);
                    Call(func);
                });

        }

        public void CallDelay<T>(Func<T> func, int sleepMs)
        {
            Task.Run(() =>
                {
                    Thread.Sleep(sleepMs);
                    Call(func);
                });
        }
    }
}
