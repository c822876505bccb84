/*
 * Runs calibration tasks in two phases. GetIntance creates a DelegateBase subclass and records the
 * dispatcher of the calling thread so Do can marshal results back; AsyncStart clears the cancel
 * flag, runs Check synchronously and, only if it passes, runs Do then Finish on a thread-pool
 * task. Cancel sets a flag that takes effect only where Do calls CheckCancel.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace ZalmeFen.ManagerService
{
    public interface IRunDelegate
    {
        bool Check(object state);
        void Do(object state);
        void Finish();
        void Cancel();
    }

    /// <summary>
    /// 任务基类
    /// </summary>
    public abstract class DelegateBase : IRunDelegate
    {
        protected internal Dispatcher workerDispatcher;
        internal volatile bool isCancelled;

        public virtual bool Check(object state)
        {
            return true;
        }

        public virtual void Do(object state)
        {
        }

        public virtual void Finish()
        {
        }

        public void Cancel()
        {
            isCancelled = true;
        }

        protected void CheckCancel()
        {
            if (isCancelled)
            {
                throw new OperationCanceledException();
            }
        }
    }

    /// <summary>
    /// 任务管理：Check 在调用线程执行，Do 与 Finish 在工作线程执行
    /// </summary>
    public class TaskManager
    {
        public static TaskManager Instance { get; } = new TaskManager();

        public IRunDelegate GetIntance(Type type)
        {
            // The type must derive from DelegateBase and have a public parameterless constructor,
            // or this throws.
            var task = (DelegateBase)Activator.CreateInstance(type);
            task.workerDispatcher = Dispatcher.CurrentDispatcher;
            return task;
        }

        public Task AsyncStart(IRunDelegate task, object state)
        {
            ((DelegateBase)task).isCancelled = false;
            if (!task.Check(state))
            {
                return Task.CompletedTask;
            }
            return Task.Run(() =>
            {
                try
                {
                    task.Do(state);
                }
                finally
                {
                    // Finish runs even when Do throws, including the OperationCanceledException
                    // from CheckCancel; the exception then faults the returned Task.
                    task.Finish();
                }
            });
        }
    }
}
