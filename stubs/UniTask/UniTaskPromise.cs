// Stand-in for the UniTask plug-in's completion core (Cysharp.Threading.Tasks): the state a pending
// UniTask keeps, completed on the one game thread and resuming its awaiters synchronously.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using StandIn;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// The source behind a pending <see cref="UniTask"/>: completes once (result, exception or
    /// cancellation) and then runs every registered continuation at once, on the caller's stack.
    /// </summary>
    internal class UniTaskPromise
    {
        List<Action> _continuations;
        ExceptionDispatchInfo _error;

        public bool IsCompleted { get; private set; }

        public static UniTaskPromise Canceled(CancellationToken cancellationToken)
        {
            var promise = new UniTaskPromise();
            promise.TrySetCanceled(cancellationToken);
            return promise;
        }

        public static UniTaskPromise Faulted(ExceptionDispatchInfo error)
        {
            var promise = new UniTaskPromise();
            promise.TrySetError(error);
            return promise;
        }

        public bool TrySetResult() => TryComplete(null);

        public bool TrySetCanceled(CancellationToken cancellationToken) =>
            TryComplete(ExceptionDispatchInfo.Capture(new OperationCanceledException(cancellationToken)));

        public bool TrySetError(ExceptionDispatchInfo error) => TryComplete(error);

        /// <summary>Throws the stored exception (cancellation included), if any.</summary>
        public void ThrowIfFailed()
        {
            if (!IsCompleted)
                throw new InvalidOperationException("The UniTask has not completed yet.");
            _error?.Throw();
        }

        public void OnCompleted(Action continuation)
        {
            if (IsCompleted)
            {
                continuation();
                return;
            }
            (_continuations ??= new List<Action>()).Add(continuation);
        }

        protected bool TryComplete(ExceptionDispatchInfo error)
        {
            if (IsCompleted)
                return false;
            _error = error;
            IsCompleted = true;
            List<Action> continuations = _continuations;
            _continuations = null;
            if (continuations != null)
            {
                foreach (Action continuation in continuations)
                    continuation();
            }
            return true;
        }
    }

    /// <summary>The source behind a pending <see cref="UniTask{T}"/>: also keeps the result.</summary>
    internal sealed class UniTaskPromise<T> : UniTaskPromise
    {
        T _result;

        public static new UniTaskPromise<T> Faulted(ExceptionDispatchInfo error)
        {
            var promise = new UniTaskPromise<T>();
            promise.TrySetError(error);
            return promise;
        }

        public bool TrySetResult(T result)
        {
            if (IsCompleted)
                return false;
            _result = result;
            return TryComplete(null);
        }

        public T GetResult()
        {
            ThrowIfFailed();
            return _result;
        }
    }

    /// <summary>
    /// The frame loop side of the waits: a check run after Update on every frame later than the
    /// one it was registered in, until it reports it is done.
    /// </summary>
    internal static class FrameLoop
    {
        /// <summary><paramref name="isDone"/> runs once per later frame until it returns true.</summary>
        public static void RunUntil(Func<bool> isDone)
        {
            int startFrame = Time.frameCount;
            Engine.AddTicker(() => Time.frameCount == startFrame || !isDone());
        }
    }

    /// <summary>Where an exception nobody awaits ends up: logged like the plug-in's default scheduler.</summary>
    internal static class Unobserved
    {
        /// <summary>Cancellation is silent; any other exception goes to Debug.LogException.</summary>
        public static void Report(Exception exception)
        {
            if (!(exception is OperationCanceledException))
                Debug.LogException(exception);
        }
    }
}
