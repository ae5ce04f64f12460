/*
 * Tests FileContainer saving and loading through the storage device and the worker thread,
 * including its failure results and its dirty flag, and checks that a WorkerThread survives a
 * throwing job. Storage is pointed at a fresh temporary folder. Finish pumps GuideHelper so that
 * the storage device selector a save or load asks for gets answered.
 */
using System;
using System.IO;
using Ixrero;
using Ixrero.GamerServices;
using Ixrero.IO;
using Ixrero.Threading;
using Microsoft.Xna.Framework;
using Xunit;

namespace Echoes.Tests
{
    public class CalriniaFileContainerTests
    {
        static CalriniaFileContainerTests()
        {
            // Set only when nothing has named the game yet; the storage device reads the variable
            // each time a container opens, so saves land in a new temporary folder on every run.
            if (IxreroGame.GameName == null)
            {
                Environment.SetEnvironmentVariable("STORAGE_DEVICE_FOLDER", Path.Combine(Path.GetTempPath(), "calrinia-" + Guid.NewGuid().ToString("N")));
                IxreroGame.GameName = "CalriniaTests";
            }
        }

        // The storage device selector answers from GuideHelper.Update, which the game calls every frame.
        static IOResult Finish(IAsyncJob<IOResult> job)
        {
            // Up to 500 waits of 10 ms each, about five seconds in all, with the Guide queue
            // pumped between them.
            for (int i = 0; i < 500 && !job.AsyncWaitHandle.WaitOne(10); i++)
                GuideHelper.Update(new GameTime());
            // Checked first so that a timeout fails here.
            Assert.True(job.IsCompleted);
            return job.Result;
        }

        [Fact]
        public void SavesCompressedOnTheWorkerThreadAndLoadsBack()
        {
            byte[] replay = new byte[60000];
            // Seeded, so the bytes are the same on every run.
            new Random(1).NextBytes(replay);
            FileContainer saved = new FileContainer("HighScores/Test.bin");
            using (StreamWriter writer = new StreamWriter(saved.OpenFile("file", FileMode.Create)))
                writer.Write("<scores>1</scores>");
            saved.OpenFile("Replays/Level1", FileMode.Create).Write(replay, 0, replay.Length);
            Assert.Equal(IOResult.Succeeded, Finish(saved.Save(true, true, false)));

            FileContainer loaded = new FileContainer("HighScores/Test.bin");
            Assert.Equal(IOResult.Succeeded, Finish(loaded.Load(true, false)));
            // Names are matched regardless of case and slash direction, and loaded files come back
            // as MemoryStreams.
            Assert.Equal("<scores>1</scores>", new StreamReader(loaded.OpenFile("FILE", FileMode.Open)).ReadToEnd());
            Assert.Equal(replay, ((MemoryStream)loaded.OpenFile("replays\\level1", FileMode.Open)).ToArray());
        }

        [Fact]
        public void WritingToALoadedFileMarksTheContainerDirty()
        {
            FileContainer saved = new FileContainer("Options.bin");
            saved.OpenFile("file", FileMode.Create).WriteByte(1);
            Assert.Equal(IOResult.Succeeded, Finish(saved.Save(false, true, false)));

            FileContainer loaded = new FileContainer("Options.bin");
            Assert.Equal(IOResult.Succeeded, Finish(loaded.Load(true, false)));
            Assert.False(loaded.IsDirty);
            // Writing to a file after a clean load sets IsDirty.
            loaded.OpenFile("file", FileMode.Open).WriteByte(2);
            Assert.True(loaded.IsDirty);
        }

        [Fact]
        public void LoadingAContainerNeverSavedReportsFileNotFound()
        {
            Assert.Equal(IOResult.Failed_FileNotFound, Finish(new FileContainer("Missing.bin").Load(true, false)));
        }

        [Fact]
        public void LoadingForAPlayerNotSignedInReportsItAndCompletes()
        {
            Assert.Equal(IOResult.Failed_NotSignedIn, Finish(new FileContainer("Player4.bin").Load(PlayerIndex.Four, true, false)));
        }

        sealed class FailingJob : AsyncJob<int>
        {
            public FailingJob() : base(null) { }
            protected override int DoWorkAndReturn() { throw new InvalidOperationException(); }
        }

        [Fact]
        public void AJobThatThrowsStillCompletesAndTheWorkerRunsTheNext()
        {
            // One thread, so the jobs run one after the other.
            WorkerThread worker = new WorkerThread(1);
            FailingJob failing = new FailingJob();
            DummyAsyncJob<int> next = new DummyAsyncJob<int>(7, false, false, null);
            worker.AddJob(failing);
            worker.AddJob(next);
            // The second job finishing shows that the thread outlived the first job's exception.
            Assert.True(next.AsyncWaitHandle.WaitOne(5000));
            Assert.True(failing.IsCompleted);
            Assert.Equal(7, next.Result);
        }
    }
}
