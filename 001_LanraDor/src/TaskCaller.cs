/*
 * Runs delegates in two ways: on the thread pool while blocking the caller, or queued to the
 * scheduler of the synchronization context that was current when the instance was built. An
 * instance built on a UI thread posts Call work back to that thread. CallDelay sleeps on a pool
 * thread first and then goes through Call.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

namespace LanraDor
{
    public class TaskCaller
    {
        TaskScheduler ts_main;
        TaskFactory tf;
        public static bool DISABLE_CURRENT_SYNC_CONTEXT = false;

        /// <summary>
        /// FromCurrentSynchronizationContext throws InvalidOperationException on a thread with no
        /// context; passing true, or setting the static flag, installs a plain context whose
        /// scheduler runs work on pool threads. That context stays set on the calling thread after
        /// the constructor returns.
        /// </summary>
        public TaskCaller(bool disableCurrentSyncContext = false)
        {
            if(disableCurrentSyncContext || DISABLE_CURRENT_SYNC_CONTEXT)
            {
                SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            }
            ts_main = TaskScheduler.FromCurrentSynchronizationContext();
            tf = new TaskFactory(CancellationToken.None, TaskCreationOptions.None, TaskContinuationOptions.None, ts_main);
        }

        #region Private

        /// <summary>
        /// Blocks until the task ends; a fault surfaces as AggregateException.
        /// </summary>
        private static void newTaskAndWait(Task task)
        {
            if (task == null) { return; }
            task.Wait();
        }
        #endregion

        #region Statics
        public static void NewTaskAndWait(Func<Task> func)
        {
            // Unwrap makes the wait cover the inner task that func returns, not just the call that
            // created it.
            newTaskAndWait(Task.Factory.StartNew(func).Unwrap());
        }

        public static void NewTaskAndWait<T>(Func<Task<T>> func)
        {
            newTaskAndWait(Task.Factory.StartNew(func).Unwrap());
        }

        /// <summary>
        /// The result value is discarded.
        /// </summary>
        public static void NewTaskAndWait<T>(Func<T> func)
        {
            newTaskAndWait( Task.Factory.StartNew(func) );
        }

        public static void NewTaskAndWait(Action func)
        {
            newTaskAndWait(Task.Factory.StartNew(func));
        }
        #endregion

       

        #region Async calls

        /// <summary>
        /// Fire-and-forget: the returned task is dropped, so exceptions from func never reach the
        /// caller.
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

        #region Delayed call

        public void CallDelay(Func<Task> func, int sleepMs)
        {
            // A pool thread is held for sleepMs before the work is queued; a value of 0 still goes
            // through the pool.
            Task.Run(() => { Thread.Sleep(sleepMs); Call(func); });
        }

        public void CallDelay<T>(Func<Task<T>> func, int sleepMs)
        {
            Task.Run(() => { Thread.Sleep(sleepMs); Call(func); });
        }

        public void CallDelay(Action func, int sleepMs)
        {
            Task.Run(() => { Thread.Sleep(sleepMs); Call(func); });
        }

        public void CallDelay<T>(Func<T> func, int sleepMs)
        {
            Task.Run(() => { Thread.Sleep(sleepMs); Call(func); });
        }
        #endregion

        #endregion // Async calls
       
    }
}
