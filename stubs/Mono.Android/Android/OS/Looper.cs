// Stand-in for Android.OS.Looper: the UI thread's message queue, which the host runs.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        private static readonly Looper sMainLooper = new Looper();

        private readonly BlockingCollection<Action> iQueue = new BlockingCollection<Action>();
        private Thread iThread;

        private Looper()
        {
        }

        public static Looper MainLooper
        {
            get { return sMainLooper; }
        }

        public bool IsCurrentThread
        {
            get { return iThread == Thread.CurrentThread; }
        }

        // Makes the calling thread the UI thread.
        public static void PrepareMainLooper()
        {
            // Calling this again just moves the UI thread here; Android throws if the main Looper
            // was already prepared.
            sMainLooper.iThread = Thread.CurrentThread;
        }

        public static Looper MyLooper()
        {
            return sMainLooper.IsCurrentThread ? sMainLooper : null;
        }

        // Runs the queued work on the calling (UI) thread.
        public static void Loop()
        {
            Looper looper = MyLooper();
            if (looper == null)
            {
                throw new InvalidOperationException("No Looper; Looper.prepare() wasn't called on this thread.");
            }

            foreach (Action action in looper.iQueue.GetConsumingEnumerable())
            {
                action();
            }
        }

        internal void Post(Action action)
        {
            iQueue.Add(action);
        }
    }
}
