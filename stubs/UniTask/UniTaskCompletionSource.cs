// Stand-in for Cysharp.Threading.Tasks.UniTaskCompletionSource (UniTask plug-in): a UniTask completed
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
}
