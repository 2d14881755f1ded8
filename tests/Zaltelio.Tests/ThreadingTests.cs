using System.Threading;
using Zaltelio.Core.Threading;
using Xunit;

namespace Zaltelio.Tests
{
    public class ThreadingTests
    {
        [Fact]
        public void ZaltelioThreadRunsItsWorkAndSurvivesItsException()
        {
            ThreadSafeInt lRan = new ThreadSafeInt();
            ZaltelioThread lThread = new ZaltelioThread("Test", delegate()
            {
                lRan.Value = 1;
                throw new System.InvalidOperationException("end of work");
            });

            lThread.Start();
            lThread.Join();

            Assert.Equal(1, lRan.Value);
        }
    }
}
