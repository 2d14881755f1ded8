/*
 * Checks that a ZaltelioThread runs its delegate and that an exception escaping that delegate is
 * written to Threads.log in the logs directory, prefixed with the thread's name. Logging is
 * started before the thread starts.
 */
using System.IO;
using Zaltelio.Core.Threading;
using Zaltelio.VirtualFileSystem;
using Xunit;

namespace Zaltelio.Tests
{
    public class ThreadingTests
    {
        [Fact]
        public void ZaltelioThreadRunsItsWorkAndLogsItsException()
        {
            TestAndroid.Start();
            ZaltelioThread.StartLogging();

            ThreadSafeInt lRan = new ThreadSafeInt();
            ZaltelioThread lThread = new ZaltelioThread("TestThread", delegate()
            {
                lRan.Value = 1;
                throw new System.InvalidOperationException("end of work");
            });

            // The assertions come after Join, so the test relies on Join to wait until the
            // delegate has finished, including its throw.
            lThread.Start();
            lThread.Join();

            Assert.Equal(1, lRan.Value);
            // The expected line is "Thread TestThread: end of work": the name given to the
            // constructor, then the exception's message.
            string lLog = File.ReadAllText(Path.Combine(FileSystem.Current.LogsDirectory, "Threads.log"));
            Assert.Contains("Thread TestThread: end of work", lLog);
        }
    }
}
