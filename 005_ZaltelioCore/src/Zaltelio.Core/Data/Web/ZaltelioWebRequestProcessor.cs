/*
 * Runs web requests, each on its own below-normal-priority thread, through a shared Instance. At
 * most one foreground request is tracked: when a new one starts, the previous one is aborted.
 * Background requests run side by side without tracking. A debug logger is created on the first
 * accepted request and shared by all requests. Setting Stopped rejects new requests but leaves
 * running ones alone.
 */
using System.Threading;
using System.Net;
using System.Diagnostics;
using Zaltelio.Debug;
using Zaltelio.Core.Threading;

namespace Zaltelio.Data.Web
{
    public class ZaltelioWebRequestProcessor
    {
        /// <summary>
        /// Launcher always calls back into this instance, whichever instance enqueued the request.
        /// </summary>
        public static readonly ZaltelioWebRequestProcessor Instance = new ZaltelioWebRequestProcessor();

        private DebugLogger iLogger;
        private ZaltelioWebRequest iForegroundRequest;
        private object iForegroundRequestLock = new object();
        /// <summary>
        /// Volatile, because it may be set on one thread and read by another that is enqueuing.
        /// </summary>
        private volatile bool iStopped = false;

        public bool Stopped
        {
            get { return iStopped; }
            set { iStopped = value; }
        }

        public ZaltelioWebRequestProcessor()
        {
        }

        public void EnqueueRequest(ZaltelioWebRequest aRequest)
        {
            if (!iStopped)
            {
                // The log file is opened only once a request is accepted, so a stopped processor
                // never creates it.
                if (iLogger == null)
                {
                    iLogger = new DebugLogger();
                    iLogger.Open("\\WebRequestProcessor.log");
                }

                // Launchers are left to self destruct
                new Launcher(aRequest);
            }
        }

        /// <summary>
        /// Runs on the request's own thread. Process blocks that thread until the request finishes.
        /// </summary>
        private void RequestCallback(ZaltelioWebRequest aRequest)
        {
            if (aRequest.Foreground)
            {
                lock (iForegroundRequestLock)
                {
                    if (iForegroundRequest != null)
                    {
                        // The earlier foreground request is told to abort while its own thread may
                        // still be processing it.
                        iForegroundRequest.Abort();
                    }

                    iForegroundRequest = aRequest;
                }
            }

            aRequest.Process(iLogger);

            // Clears the slot only if it still holds this request. If a newer foreground request
            // replaced it meanwhile, the newer one stays registered.
            lock (iForegroundRequestLock)
            {
                if (iForegroundRequest == aRequest)
                {
                    iForegroundRequest = null;
                }
            }
        }

        private class Launcher
        {
            private ZaltelioWebRequest iRequest;
            private ZaltelioThread iThread;

            public Launcher(ZaltelioWebRequest aRequest)
            {
                iRequest = aRequest;

                // Low priority threads mean processing will happen once the main thread is idle
                iThread = new ZaltelioThread("WebRequest", new ThreadStart(Launch));
                // Below-normal priority lets these threads run mainly when higher-priority threads
                // are idle.
                iThread.Priority = ThreadPriority.BelowNormal;
                iThread.Start();
            }

            private void Launch()
            {
                // The request is disposed after the callback returns, even if it throws.
                using (iRequest)
                {
                    Instance.RequestCallback(iRequest);
                }
            }
        }
    }
}
