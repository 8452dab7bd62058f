// Stand-in for Cysharp.Threading.Tasks.UniTaskVoid (UniTask plug-in): the fire-and-forget async
// return type; its exceptions are logged, not thrown.
using System.Runtime.CompilerServices;
using Cysharp.Threading.Tasks.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        /// <summary>Does nothing: an async UniTaskVoid method already runs on its own.</summary>
        public void Forget()
        {
        }
    }
}
