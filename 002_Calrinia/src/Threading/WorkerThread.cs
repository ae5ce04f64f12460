/*
 * Starts a fixed number of background threads that share one job queue. AddJob enqueues a job and
 * signals; each thread empties the queue, then waits for the next signal.
 */
using System;
using System.Threading;

namespace Ixrero.Threading
{
    /// <summary>
    /// Runs queued jobs, in the order they were added, on background threads.
    /// </summary>
    public class WorkerThread
    {
        LFQueue<IJob> m_jobs = new LFQueue<IJob>();
        AutoResetEvent m_jobAdded = new AutoResetEvent(false);

        public WorkerThread(int threadCount)
        {
            for (int i = 0; i < threadCount; ++i)
            {
                Thread thread = new Thread(Run);
                // Background threads do not keep the process alive.
                thread.IsBackground = true;
                thread.Start();
            }
        }

        public void AddJob(IJob job)
        {
            m_jobs.Enqueue(job);
            m_jobAdded.Set();
        }

        void Run()
        {
            while (true)
            {
                IJob job;
                // Draining the queue before waiting picks up jobs added while the thread was busy,
                // and an unconsumed Set lets the next WaitOne return at once.
                while (m_jobs.Dequeue(out job))
                {
                    try
                    {
                        job.Start();
                    }
                    catch (Exception e)
                    {
                        // A throwing job is written to the console, and the thread goes on to the
                        // next job.
                        Console.WriteLine(e);
                    }
                }
                m_jobAdded.WaitOne();
            }
        }
    }
}
