namespace Ixrero.Threading
{
    /// <summary>
    /// Job interface to be run by a thread.
    /// </summary>
    public interface IJob
    {
        /// <summary>
        /// This functions does the work of the job. It will be called on a thread from the thread pool.
        /// </summary>
        void Start();
    }
}
