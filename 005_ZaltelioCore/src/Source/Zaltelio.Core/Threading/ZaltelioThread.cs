using System;
using System.Threading;
using Zaltelio.Debug;

namespace Zaltelio.Core.Threading
{
    /// <summary>
    /// A named background thread; an exception that ends its work is logged (once logging is started).
    /// </summary>
    public class ZaltelioThread
    {
        private static DebugLogger iLogger;

        private Thread iThread;
        private ThreadStart iWork;

        public ZaltelioThread(string aName, ThreadStart aWork)
        {
            iWork = aWork;
            iThread = new Thread(Run);
            iThread.Name = aName;
            iThread.IsBackground = true;
        }

        public ThreadPriority Priority
        {
            get { return iThread.Priority; }
            set { iThread.Priority = value; }
        }

        /// <summary>
        /// Starts logging the exceptions of all threads; call once the file system is available.
        /// </summary>
        public static void StartLogging()
        {
            if (iLogger == null)
            {
                DebugLogger lLogger = new DebugLogger();
                lLogger.ForceOpen("\\Threads.log", false);
                iLogger = lLogger;
            }
        }

        public void Start()
        {
            iThread.Start();
        }

        /// <summary>
        /// Waits for the thread's work to end; a thread never started has none, so this returns at once.
        /// </summary>
        public void Join()
        {
            if ((iThread.ThreadState & ThreadState.Unstarted) == 0)
            {
                iThread.Join();
            }
        }

        private void Run()
        {
            try
            {
                iWork();
            }
            catch (Exception lException)
            {
                DebugLogger lLogger = iLogger;
                if (lLogger != null)
                {
                    lLogger.LogException("Thread " + iThread.Name, lException);
                }
            }
        }
    }
}
