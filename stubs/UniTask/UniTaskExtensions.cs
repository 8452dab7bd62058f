// Stand-in for Cysharp.Threading.Tasks.UniTaskExtensions (UniTask plug-in): Forget.
using System;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskExtensions
    {
        /// <summary>
        /// Lets the task run unobserved. If it fails with anything but OperationCanceledException,
        /// the exception is logged with Debug.LogException when it happens.
        /// </summary>
        public static void Forget(this UniTask task)
        {
            UniTask.Awaiter awaiter = task.GetAwaiter();
            if (awaiter.IsCompleted)
                Observe(awaiter);
            else
                awaiter.UnsafeOnCompleted(() => Observe(awaiter));
        }

        static void Observe(UniTask.Awaiter awaiter)
        {
            try
            {
                awaiter.GetResult();
            }
            catch (Exception e)
            {
                Unobserved.Report(e);
            }
        }
    }
}
