// Stand-in for the UniTask plug-in's async method builders (Cysharp.Threading.Tasks.CompilerServices):
// an async UniTask / UniTask<T> / UniTaskVoid method runs synchronously up to its first pending await.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace Cysharp.Threading.Tasks.CompilerServices
{
    /// <summary>
    /// Keeps a boxed copy of the compiler's state machine once the method first waits, so the awaited
    /// task can resume it.
    /// </summary>
    internal sealed class StateMachineRunner<TStateMachine> where TStateMachine : IAsyncStateMachine
    {
        public TStateMachine StateMachine;
        public readonly Action MoveNext;

        public StateMachineRunner()
        {
            MoveNext = () => StateMachine.MoveNext();
        }

        /// <summary>
        /// Boxes <paramref name="stateMachine"/> once. <paramref name="moveNext"/> is the builder's field
        /// inside that same state machine, so it is set before the copy is taken and the boxed copy
        /// (whose builder completes the task later) shares it and the builder's promise.
        /// </summary>
        public static void Box(ref TStateMachine stateMachine, ref Action moveNext)
        {
            // A new runner is allocated for each method that first waits, and it is never reused
            // here. UniTask instead takes its runner from a pool and returns it to the pool once
            // the task's result has been read.
            var runner = new StateMachineRunner<TStateMachine>();
            moveNext = runner.MoveNext;
            runner.StateMachine = stateMachine;
        }
    }

    /// <summary>Builder of <c>async UniTask</c> methods.</summary>
    public struct AsyncUniTaskMethodBuilder
    {
        UniTaskPromise _promise;
        Action _moveNext;
        ExceptionDispatchInfo _syncError;

        public static AsyncUniTaskMethodBuilder Create() => default;

        /// <summary>Completed, faulted or pending, as the method stands when it first returns.</summary>
        public UniTask Task
        {
            get
            {
                if (_promise != null)
                    return new UniTask(_promise);
                if (_syncError != null)
                    return new UniTask(UniTaskPromise.Faulted(_syncError));
                return UniTask.CompletedTask;
            }
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult()
        {
            _promise?.TrySetResult();
        }

        public void SetException(Exception exception)
        {
            ExceptionDispatchInfo error = ExceptionDispatchInfo.Capture(exception);
            if (_promise != null)
                _promise.TrySetError(error);
            else
                _syncError = error;
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            Prepare(ref stateMachine);
            awaiter.OnCompleted(_moveNext);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            Prepare(ref stateMachine);
            awaiter.UnsafeOnCompleted(_moveNext);
        }

        void Prepare<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            if (_moveNext != null)
                return;
            _promise ??= new UniTaskPromise();
            StateMachineRunner<TStateMachine>.Box(ref stateMachine, ref _moveNext);
        }
    }

    /// <summary>Builder of <c>async UniTask&lt;T&gt;</c> methods.</summary>
    public struct AsyncUniTaskMethodBuilder<T>
    {
        UniTaskPromise<T> _promise;
        Action _moveNext;
        ExceptionDispatchInfo _syncError;
        T _syncResult;

        public static AsyncUniTaskMethodBuilder<T> Create() => default;

        /// <summary>Completed, faulted or pending, as the method stands when it first returns.</summary>
        public UniTask<T> Task
        {
            get
            {
                if (_promise != null)
                    return new UniTask<T>(_promise);
                if (_syncError != null)
                    return new UniTask<T>(UniTaskPromise<T>.Faulted(_syncError));
                return new UniTask<T>(_syncResult);
            }
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult(T result)
        {
            if (_promise != null)
                _promise.TrySetResult(result);
            else
                _syncResult = result;
        }

        public void SetException(Exception exception)
        {
            ExceptionDispatchInfo error = ExceptionDispatchInfo.Capture(exception);
            if (_promise != null)
                _promise.TrySetError(error);
            else
                _syncError = error;
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            Prepare(ref stateMachine);
            awaiter.OnCompleted(_moveNext);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            Prepare(ref stateMachine);
            awaiter.UnsafeOnCompleted(_moveNext);
        }

        void Prepare<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            if (_moveNext != null)
                return;
            _promise ??= new UniTaskPromise<T>();
            StateMachineRunner<TStateMachine>.Box(ref stateMachine, ref _moveNext);
        }
    }

    /// <summary>
    /// Builder of <c>async UniTaskVoid</c> methods: nothing awaits them, so an exception other than
    /// OperationCanceledException is logged with Debug.LogException.
    /// </summary>
    public struct AsyncUniTaskVoidMethodBuilder
    {
        Action _moveNext;

        public static AsyncUniTaskVoidMethodBuilder Create() => default;

        public UniTaskVoid Task => default;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult()
        {
        }

        public void SetException(Exception exception)
        {
            Unobserved.Report(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            if (_moveNext == null)
                StateMachineRunner<TStateMachine>.Box(ref stateMachine, ref _moveNext);
            awaiter.OnCompleted(_moveNext);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            if (_moveNext == null)
                StateMachineRunner<TStateMachine>.Box(ref stateMachine, ref _moveNext);
            awaiter.UnsafeOnCompleted(_moveNext);
        }
    }
}
