using System;
using System.Threading;

namespace Ixrero.Threading
{
    /// <summary>
    /// A single-use job, run on the thread that calls Start, that exposes IAsyncResult-style
    /// completion state.
    /// </summary>
    public abstract class AsyncJob : IAsyncJob
    {
        #region Constructors & Destructors

        protected AsyncJob(object asyncState)
        {
            this.AsyncState = asyncState;
            this.IsCompleted = false;
            this.CompletedSynchronously = false;
        }

        #endregion

        #region IJob, Members

        protected abstract void DoWork();

        protected void RunSynchronously()
        {
            // Set before running, so the flag already reads true while DoWork runs.
            this.CompletedSynchronously = true;
            this.Start();
        }


        /// <summary>
        /// Manual reset keeps the handle signalled, so waiters that arrive before or after
        /// completion are all released.
        /// </summary>
        EventWaitHandle m_waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
        public System.Threading.WaitHandle AsyncWaitHandle
        {
            get { return m_waitHandle; }
        }

        /// <summary>
        /// Gets a user-defined object that qualifies or contains information about an asynchronous operation.
        /// </summary>
        public object AsyncState { get; private set; }

        /// <summary>
        /// Gets a value that indicates whether the asynchronous operation completed synchronously.
        /// </summary>
        public bool CompletedSynchronously { get; protected set; }

        /// <summary>
        /// Gets a value that indicates whether the asynchronous operation has completed.
        /// </summary>
        public bool IsCompleted { get; private set; }

        /// <summary>
        /// Runs the job on the calling thread and signals its wait handle when done.
        /// </summary>
        public void Start()
        {
            // A second Start throws, so each job runs at most once.
            if(!this.IsCompleted)
            {
                try
                {
                    this.DoWork();
                }
                finally
                {
                    // Runs even if DoWork throws: the job is still marked complete and waiters are
                    // released, while the exception still reaches the caller of Start.
                    this.IsCompleted = true;
                    m_waitHandle.Set();
                }
            }
            else
            {
                throw new Exception("Start() can only be called once per FileJob");
            }
        }

        #endregion
    }


    public abstract class AsyncJob<ReturnValue> : AsyncJob, IAsyncJob<ReturnValue>
    {
        #region Constructors & Destructors

        protected AsyncJob(object asyncState)
            : base(asyncState)
        {
        }

        #endregion

        #region IAsyncJob<ReturnValue> Members

        /// <summary>
        /// Read this only after IsCompleted is true or the wait handle is signalled.
        /// </summary>
        public ReturnValue Result
        {
            get;
            private set;
        }

        #endregion

        protected override void DoWork()
        {
            // If DoWorkAndReturn throws, Result keeps its default value.
            Result = DoWorkAndReturn();
        }

        protected abstract ReturnValue DoWorkAndReturn();
    }
}
