using System;

namespace Ixrero.Threading
{
    /// <summary>
    /// The return value is fully filled when IsCompleted is true.
    /// </summary>
    public interface IAsyncResult<ReturnValue>:IAsyncResult
    {
        /// <value>The result of the function run on another thread.</value>
        ReturnValue Result { get; }
    }
}
