// Stand-in for XNA's Xbox services: the IAsyncResult that the Guide and storage stand-ins hand out.
using System;
using System.Threading;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// An asynchronous operation that the stand-ins complete themselves, at once or when the
    /// player finishes typing.
    /// </summary>
    internal sealed class StandInAsyncResult : IAsyncResult
    {
        private readonly ManualResetEvent mWaitHandle = new ManualResetEvent(false);
        private readonly AsyncCallback mCallback;

        public StandInAsyncResult(AsyncCallback callback, object state)
        {
            mCallback = callback;
            AsyncState = state;
        }

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return mWaitHandle; } }
        public bool CompletedSynchronously { get; private set; }
        public bool IsCompleted { get; private set; }
        public object Result { get; private set; }

        public void Complete(object result, bool synchronously)
        {
            Result = result;
            CompletedSynchronously = synchronously;
            IsCompleted = true;
            mWaitHandle.Set();
            if (mCallback != null)
            {
                mCallback(this);
            }
        }
    }
}
