/*
 * Implements a small awaitable task type and matching async method builders, so async methods can
 * return ETTask or ETTask<T>. Start runs the method body synchronously. Each await either
 * continues inline when the task is already complete, or stores MoveNext as a callback that
 * SetResult invokes once. A stored exception is rethrown by GetResult with its original stack. No
 * scheduler is involved: continuations run on whichever thread completes the task.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace ETModel
{
    [AsyncMethodBuilder(typeof(ETAsyncTaskMethodBuilder))]
    public class ETTask : ICriticalNotifyCompletion
    {
        private System.Action callback;
        protected Exception exception;

        public bool IsCompleted { get; protected set; }

        /// <summary>
        /// Each access creates a new completed instance, so callers never share one.
        /// </summary>
        public static ETTask CompletedTask => new ETTask { IsCompleted = true };

        public ETTask GetAwaiter() => this;

        public void GetResult()
        {
            if (exception != null)
                ExceptionDispatchInfo.Throw(exception);
        }

        public void SetResult()
        {
            IsCompleted = true;
            // The callback is detached before it is invoked, so a second completion cannot run the
            // same continuations again.
            var c = callback;
            callback = null;
            c?.Invoke();
        }

        public void SetException(Exception e)
        {
            // The exception is stored before completion so that the resumed continuation's
            // GetResult sees it and rethrows.
            exception = e;
            SetResult();
        }

        public void OnCompleted(System.Action continuation) => UnsafeOnCompleted(continuation);

        /// <summary>
        /// An already completed task runs the continuation at once on the caller's stack. Otherwise
        /// += chains the continuation, so every awaiter is resumed.
        /// </summary>
        public void UnsafeOnCompleted(System.Action continuation)
        {
            if (IsCompleted)
                continuation();
            else
                callback += continuation;
        }
    }

    [AsyncMethodBuilder(typeof(ETAsyncTaskMethodBuilder<>))]
    public class ETTask<T> : ETTask
    {
        private T result;

        /// <summary>
        /// The task is complete at construction, so awaiting it continues synchronously.
        /// </summary>
        public static ETTask<T> FromResult(T value) => new ETTask<T> { result = value, IsCompleted = true };

        public new ETTask<T> GetAwaiter() => this;

        /// <summary>
        /// Hides the base method so that awaiting ETTask&lt;T&gt; yields the value; a stored
        /// exception is rethrown first.
        /// </summary>
        public new T GetResult()
        {
            base.GetResult();
            return result;
        }

        public void SetResult(T value)
        {
            // The value is stored before the continuations run, because they read it through
            // GetResult.
            result = value;
            SetResult();
        }
    }

    public struct ETAsyncTaskMethodBuilder
    {
        public ETTask Task { get; private set; }
        public static ETAsyncTaskMethodBuilder Create() => new ETAsyncTaskMethodBuilder { Task = new ETTask() };
        public void SetResult() => Task.SetResult();
        public void SetException(Exception e) => Task.SetException(e);
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        /// <summary>
        /// Runs the async body synchronously up to its first await on an incomplete task.
        /// </summary>
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => awaiter.OnCompleted(stateMachine.MoveNext);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => awaiter.UnsafeOnCompleted(stateMachine.MoveNext);
    }

    public struct ETAsyncTaskMethodBuilder<T>
    {
        public ETTask<T> Task { get; private set; }
        public static ETAsyncTaskMethodBuilder<T> Create() => new ETAsyncTaskMethodBuilder<T> { Task = new ETTask<T>() };
        public void SetResult(T value) => Task.SetResult(value);
        public void SetException(Exception e) => Task.SetException(e);
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => awaiter.OnCompleted(stateMachine.MoveNext);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => awaiter.UnsafeOnCompleted(stateMachine.MoveNext);
    }
}
