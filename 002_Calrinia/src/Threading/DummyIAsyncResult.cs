using System;
using System.Threading;

namespace Ixrero.Threading
{
    /// <summary>
    /// Used to create a an AsyncJob-like object to be passed to any function that is passed an object
    /// of type IAsyncResult.
    /// This is so "Begin" and "End" functions can be overriden to act synchronously.
    /// </summary>
    public class DummyIAsyncResult : IAsyncResult
    {
        /// <summary>
        /// Starts unsignalled, so waiting on AsyncWaitHandle blocks until IsCompleted is set true.
        /// </summary>
        private ManualResetEvent completeEvent = new ManualResetEvent(false);
        private bool completed = false;
        #region IAsyncResult Members

        public object AsyncState
        {
            get;
            set;
        }

        public bool CompletedSynchronously
        {
            get;
            set;
        }

        public WaitHandle AsyncWaitHandle
        {
            get { return completeEvent; }
        }

        public bool IsCompleted
        {
            get { return completed; }
            set
            {
                completed = value;

                // Setting true signals the wait handle and false resets it, so waiters on
                // AsyncWaitHandle see the same state as IsCompleted.
                if (value)
                    completeEvent.Set();
                else
                    completeEvent.Reset();
            }
        }

        #endregion
    }

    /// <summary>
    /// Used to create a an AsyncJob-like object to be passed to any function that is passed an object
    /// of type IAsyncResult.
    /// This is so "Begin" and "End" functions can be overriden to act synchronously.
    /// </summary>
    public class DummyIAsyncResult<ReturnValue> : DummyIAsyncResult, IAsyncResult<ReturnValue>
    {
        #region IAsyncResult<ReturnValue> Members

        public ReturnValue Result
        {
            get;
            set;
        }

        #endregion
    }


    public sealed class DummyAsyncJob<ReturnValue> : AsyncJob<ReturnValue>
    {
        private ReturnValue m_result;

        public DummyAsyncJob(ReturnValue result, bool Completed, bool CompletedSynchonously,object asyncState) : base(asyncState)
        {
            m_result = result;

            // When Completed is false nothing is run, so the job is left unstarted.
            if (Completed)
            {
                // CompletedSynchonously picks RunSynchronously over Start.
                if (CompletedSynchonously)
                    RunSynchronously();
                else
                    Start();
            }
        }

        /// <summary>
        /// Returns the value passed to the constructor; no other work is done.
        /// </summary>
        protected override ReturnValue DoWorkAndReturn()
        {
            return m_result;
        }
    }
}
