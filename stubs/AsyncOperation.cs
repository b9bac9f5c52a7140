// Helper of the stand-ins for XNA's GamerServices and Storage (GamerServices.cs, Storage.cs): the IAsyncResult
// their Begin/End calls hand out. It completes with a value, signals its own wait handle (callers Close it after
// End) and then calls the caller's callback, either at once on the caller's thread or on a pool thread.
using System;
using System.Threading;

namespace Stubs
{
    internal sealed class AsyncOperation : IAsyncResult
    {
        private readonly ManualResetEvent done = new ManualResetEvent(false);
        private volatile bool completed;
        private object value;

        private AsyncOperation(object state)
        {
            AsyncState = state;
        }

        public object AsyncState { get; }
        public WaitHandle AsyncWaitHandle => done;
        public bool CompletedSynchronously { get; private set; }
        public bool IsCompleted => completed;

        /// <summary>Completes with value and calls the callback at once; onPoolThread does both on a pool thread.</summary>
        public static IAsyncResult Start(object value, AsyncCallback callback, object state, bool onPoolThread)
        {
            AsyncOperation operation = new AsyncOperation(state);
            if (onPoolThread)
            {
                ThreadPool.QueueUserWorkItem(_ => operation.Complete(value, false, callback));
            }
            else
            {
                operation.Complete(value, true, callback);
            }
            return operation;
        }

        private void Complete(object result, bool synchronously, AsyncCallback callback)
        {
            value = result;
            CompletedSynchronously = synchronously;
            completed = true;
            done.Set();
            callback?.Invoke(this);
        }

        /// <summary>Waits for the operation unless it is done, then gives its value.</summary>
        public static object End(IAsyncResult result)
        {
            AsyncOperation operation = result as AsyncOperation;
            if (operation == null)
            {
                throw new ArgumentException("Not a result of this call.", nameof(result));
            }
            if (!operation.completed)
            {
                operation.done.WaitOne();
            }
            return operation.value;
        }
    }
}
