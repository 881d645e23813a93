/*
 * Runs delegates in one of two ways: blocking on the default task factory, or fire-and-forget on
 * the scheduler captured when an instance is created. The static NewTaskAndWait overloads start
 * the work and block until it finishes, including any task the delegate returns. The instance Call
 * overloads queue work through tf onto the captured context and return at once. CallDelay first
 * sleeps on a pool thread and then goes through Call.
 */
namespace RenroLor
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Async Call from Backgroung Thread Processed in Invoke Mode
    /// </summary>
    public class TaskCaller
    {
        private TaskScheduler ts_main;
        private TaskFactory tf;

        public static bool DISABLE_CURRENT_SYNC_CONTEXT = false; // musi to byc false lub pomieszaja sie sekwencje wywolan i caly task nie dziala (bo task oczekuje zwrotu a nie dostaje)

        /// <summary>
        /// TaskCaller
        /// </summary>
        /// <param name="disableCurrentSyncContext"></param>
        public TaskCaller(bool disableCurrentSyncContext = false)
        {
            // A plain SynchronizationContext makes the captured scheduler post to the thread pool
            // instead of back to the creating thread. Without it, the constructor needs a thread
            // that has a context, such as a WinForms UI thread; otherwise
            // FromCurrentSynchronizationContext throws.
            if (disableCurrentSyncContext || DISABLE_CURRENT_SYNC_CONTEXT)
                SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());

            ts_main = TaskScheduler.FromCurrentSynchronizationContext();
            tf = new TaskFactory(CancellationToken.None, TaskCreationOptions.None, TaskContinuationOptions.None, ts_main);
        }

        private static void newTaskAndWait(Task task)
        {
            if (task == null) return;
            task.Wait();
        }

        public static void NewTaskAndWait(Func<Task> func)
        {
            // Unwrap makes the wait cover the task the delegate returns and not only the delegate
            // call. Wait blocks the caller and rethrows failures wrapped in an AggregateException.
            newTaskAndWait(Task.Factory.StartNew(func).Unwrap());
        }

        public static void NewTaskAndWait<T>(Func<Task<T>> func)
        {
            newTaskAndWait(Task.Factory.StartNew(func).Unwrap());
        }

        public static void NewTaskAndWait<T>(Func<T> func)
        {
            newTaskAndWait(Task.Factory.StartNew(func));
        }

        public static void NewTaskAndWait(Action func)
        {
            newTaskAndWait(Task.Factory.StartNew(func));
        }

        public void Call(Func<Task> func)
        {
            // The returned task is discarded, so the caller neither waits for it nor sees its
            // exceptions.
            tf.StartNew(func).Unwrap();

        }

        public void Call<T>(Func<Task<T>> func)
        {
            tf.StartNew(func).Unwrap<T>();

        }

        public void Call<T>(Func<T> func)
        {
            tf.StartNew(func);
        }

        public void Call(Action func)
        {
            tf.StartNew(func);
        }

        public void CallDelay(Func<Task> func, int sleepMs)
        {
            Task.Run(() =>
            {
                // The delay holds a pool thread for sleepMs, for example 500 ms, before the
                // delegate is queued on the captured scheduler.
                Thread.Sleep(sleepMs);
                this.Call(func);
            });
        }

        public void CallDelay<T>(Func<Task<T>> func, int sleepMs)
        {
            Task.Run(() =>
            {
                Thread.Sleep(sleepMs);
                this.Call<T>(func);
            });
        }

        public void CallDelay(Action func, int sleepMs)
        {
            Task.Run(() =>
            {
                Thread.Sleep(sleepMs);
                this.Call(func);
            });
        }

        public void CallDelay<T>(Func<T> func, int sleepMs)
        {
            Task.Run(() =>
            {
                Thread.Sleep(sleepMs);
                this.Call<T>(func);
            });
        }
    }
}
