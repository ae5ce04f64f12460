namespace Ixrero.Threading
{
    /// <summary>
    /// A job that can be waited on like any IAsyncResult.
    /// </summary>
    public interface IAsyncJob : IJob, System.IAsyncResult
    {
    }

    /// <summary>
    /// Adds a typed result on top of the untyped async job.
    /// </summary>
    public interface IAsyncJob<ReturnValue> : IAsyncJob, IAsyncResult<ReturnValue>
    {
    }
}
