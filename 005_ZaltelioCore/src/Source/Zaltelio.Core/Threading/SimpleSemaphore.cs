using System.Threading;

namespace Zaltelio.Core.Threading
{
    /// <summary>
    /// A semaphore that one holder at a time can acquire.
    /// </summary>
    public class SimpleSemaphore
    {
        private SemaphoreSlim iSemaphore = new SemaphoreSlim(1, 1);

        public void WaitUntilAcquired()
        {
            iSemaphore.Wait();
        }

        public bool TryAcquire()
        {
            return iSemaphore.Wait(0);
        }

        public void Release()
        {
            iSemaphore.Release();
        }
    }
}
