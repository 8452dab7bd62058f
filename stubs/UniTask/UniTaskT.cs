// Stand-in for Cysharp.Threading.Tasks.UniTask<T> (UniTask plug-in): the awaitable struct with a result.
using System;
using System.Runtime.CompilerServices;
using Cysharp.Threading.Tasks.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    /// <summary>An awaitable with a result: either already known or kept by a pending source.</summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        readonly UniTaskPromise<T> _source;
        readonly T _result;

        internal UniTask(T result)
        {
            _source = null;
            _result = result;
        }

        internal UniTask(UniTaskPromise<T> source)
        {
            _source = source;
            _result = default;
        }

        public Awaiter GetAwaiter() => new Awaiter(this);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTask<T> _task;

            internal Awaiter(UniTask<T> task)
            {
                _task = task;
            }

            public bool IsCompleted => _task._source == null || _task._source.IsCompleted;

            /// <summary>The result, or the task's exception rethrown (OperationCanceledException if cancelled).</summary>
            public T GetResult() => _task._source == null ? _task._result : _task._source.GetResult();

            public void OnCompleted(Action continuation) => UnsafeOnCompleted(continuation);

            public void UnsafeOnCompleted(Action continuation)
            {
                if (_task._source == null)
                    continuation();
                else
                    _task._source.OnCompleted(continuation);
            }
        }
    }
}
