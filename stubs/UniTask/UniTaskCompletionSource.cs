// Stand-in for Cysharp.Threading.Tasks.UniTaskCompletionSource and UniTaskCompletionSource<T> (UniTask plug-in): a UniTask completed
// by hand; its awaiters resume synchronously inside TrySetResult.
namespace Cysharp.Threading.Tasks
{
    public class UniTaskCompletionSource
    {
        readonly UniTaskPromise _promise = new UniTaskPromise();

        public UniTask Task => new UniTask(_promise);

        /// <summary>Completes the task; false if it had already completed.</summary>
        public bool TrySetResult() => _promise.TrySetResult();
    }

    public class UniTaskCompletionSource<T>
    {
        readonly UniTaskPromise<T> _promise = new UniTaskPromise<T>();

        public UniTask<T> Task => new UniTask<T>(_promise);

        /// <summary>Completes the task with the result; false if it had already completed.</summary>
        public bool TrySetResult(T result) => _promise.TrySetResult(result);
    }
}
