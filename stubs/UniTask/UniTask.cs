// Stand-in for Cysharp.Threading.Tasks.UniTask (UniTask plug-in): the awaitable struct and its
// factory methods; every wait resumes on the frame loop, on the one game thread.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using Cysharp.Threading.Tasks.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// An awaitable with no result. A default UniTask is already completed, and awaiting a completed
    /// one goes on synchronously.
    /// </summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        public static readonly UniTask CompletedTask = new UniTask();

        readonly UniTaskPromise _source;

        internal UniTask(UniTaskPromise source)
        {
            _source = source;
        }

        public Awaiter GetAwaiter() => new Awaiter(_source);

        /// <summary>
        /// Waits <paramref name="millisecondsDelay"/> of scaled game time (Time.time), or of unscaled
        /// time when <paramref name="ignoreTimeScale"/>. Checked after Update on each later frame; a
        /// cancelled token ends the wait with OperationCanceledException.
        /// </summary>
        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false,
                                    PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
                                    CancellationToken cancellationToken = default)
        {
            if (millisecondsDelay < 0)
                throw new ArgumentOutOfRangeException(nameof(millisecondsDelay), "Delay does not allow minus millisecondsDelay.");
            if (cancellationToken.IsCancellationRequested)
                return new UniTask(UniTaskPromise.Canceled(cancellationToken));

            float seconds = millisecondsDelay / 1000f;
            float start = ignoreTimeScale ? Time.unscaledTime : Time.time;
            var promise = new UniTaskPromise();
            FrameLoop.RunUntil(() =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    promise.TrySetCanceled(cancellationToken);
                    return true;
                }
                float now = ignoreTimeScale ? Time.unscaledTime : Time.time;
                if (now - start < seconds)
                    return false;
                promise.TrySetResult();
                return true;
            });
            return new UniTask(promise);
        }

        /// <summary>Resumes after Update on the next frame.</summary>
        public static UniTask Yield() => Yield(PlayerLoopTiming.Update, CancellationToken.None);

        /// <summary>Resumes after Update on the next frame, or throws if the token is cancelled by then.</summary>
        public static UniTask Yield(PlayerLoopTiming timing, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
                return new UniTask(UniTaskPromise.Canceled(cancellationToken));

            var promise = new UniTaskPromise();
            FrameLoop.RunUntil(() =>
            {
                if (cancellationToken.IsCancellationRequested)
                    promise.TrySetCanceled(cancellationToken);
                else
                    promise.TrySetResult();
                return true;
            });
            return new UniTask(promise);
        }

        /// <summary>
        /// Tests <paramref name="predicate"/> after Update on each later frame and resumes on the first
        /// frame it holds. An exception from the predicate goes to the awaiter.
        /// </summary>
        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update,
                                        CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
                return new UniTask(UniTaskPromise.Canceled(cancellationToken));

            var promise = new UniTaskPromise();
            FrameLoop.RunUntil(() =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    promise.TrySetCanceled(cancellationToken);
                    return true;
                }
                bool holds;
                try
                {
                    holds = predicate();
                }
                catch (Exception e)
                {
                    promise.TrySetError(ExceptionDispatchInfo.Capture(e));
                    return true;
                }
                if (holds)
                    promise.TrySetResult();
                return holds;
            });
            return new UniTask(promise);
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTaskPromise _source;

            internal Awaiter(UniTaskPromise source)
            {
                _source = source;
            }

            public bool IsCompleted => _source == null || _source.IsCompleted;

            /// <summary>Rethrows the exception of a faulted task, OperationCanceledException if cancelled.</summary>
            public void GetResult() => _source?.ThrowIfFailed();

            public void OnCompleted(Action continuation) => UnsafeOnCompleted(continuation);

            public void UnsafeOnCompleted(Action continuation)
            {
                if (_source == null)
                    continuation();
                else
                    _source.OnCompleted(continuation);
            }
        }
    }
}
