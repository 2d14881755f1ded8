/*
 * Writes timestamped text lines to a DebugLogWriter, either directly under a lock or through a
 * static queue that one background thread empties. Each logger instance owns its writer and its
 * open and async flags. The queue, its lock, the wake-up event, the thread and the Enabled switch
 * are shared by all instances. Entries queued in async mode are written only once StartThread has
 * started the loop. StopThread wakes the loop, lets it write what is queued and waits for it to
 * end.
 */
using System;

using System.Collections;
using System.Collections.Generic;
using System.Threading;

using Zaltelio.Core.Threading;
using Zaltelio.Core.Text;

namespace Zaltelio.Debug
{
	public class DebugLogger
	{
		public DebugLogger()
		{
		}


		public static bool Enabled
		{
			get
			{
			    return iEnabled;
			}

			set
			{
    	    	iEnabled = value;
			}
		}

		public static void StartThread()
		{
			// A second call while the thread exists does nothing, so one loop drains the shared
			// queue.
			if(iThread == null)
			{
				iRun = true;

				iThread = new ZaltelioThread("DebugLogger", ThreadLoop);
				iThread.Start();
			}
		}

    	public static void StopThread()
		{
			if(iThread != null)
			{
				iRun = false;
			    // Wakes the loop blocked in WaitOne; it writes whatever is still queued before it
			    // sees iRun false and returns.
			    iEvent.Set();

				iThread.Join();
				iThread = null;
			}
		}

	    public void Open(string aPath)
		{
			if (iEnabled)
			{
				ForceOpen(aPath, true);
			}
		}

		public void ForceOpen(string aPath, bool aAsync)
		{
			try
			{
				// Only the first successful open of an instance takes effect; later calls keep the
				// existing writer and mode.
				if (!iOpen)
				{
					iWriter = new DebugLogWriter(aPath);

				    iAsync = aAsync;
				    iOpen = true;
				}
			}
			catch (Exception aException)
			{
				string aMessage = aException.Message;
			}
		}


		public void Log(string aFormat, params object[] aArgs)
		{
			if (iOpen)
			{
				Log(string.Format(aFormat, aArgs));
			}
		}

		public void Log(string aText)
		{
			if (iOpen)
			{
				uint aTicks = (uint)System.Environment.TickCount;

				string aTimeString = aTicks.TicksToTimeString();
			    // Each line ends in CR LF. LogRaw adds nothing, so text sent to it directly
			    // carries no timestamp.
			    string aLine = string.Format("{0} - {1}\r\n", aTimeString, aText);

				LogRaw(aLine);
			}
		}

		public void Log(IList<byte> aBytes, int aLength, string aText)
		{
			if (iOpen)
			{
				string aString = aText;
				int aCnt = 0;
				// Only the first aLength bytes are shown, each as a space and two uppercase hex
				// digits: text "RX" with bytes 0x0A, 0xFF and aLength 2 gives "RX 0A FF".
				foreach(var aByte in aBytes)
				{
					if(aCnt < aLength)
					{
						aString += " ";
						aString += aByte.ToString("X2");
						++aCnt;
					}
				}
		
				Log(aString);
			}
		}

		public void LogArray(IList aArray, string aText, int aCount)
		{
			if (iOpen)
			{
				string aString = aText + ": ";

				// aCount, not the list's size, sets how many items are joined: text "Ids" with
				// items 4, 7 and aCount 2 gives "Ids: 4, 7".
				for (int aIndex = 0; aIndex < aCount; aIndex++)
				{
					if (aIndex > 0)
					{
						aString += ", ";
					}

					aString += aArray[aIndex].ToString();
				}

				Log(aString);
			}
		}

		public void LogException(string aPrefix, Exception aException)
		{
			Log(aPrefix + ": " + aException.Message);
			Log("Exception type: " + aException.GetType());
			Log(aException.StackTrace);

			if(aException.InnerException != null)
			{
				// Recurses down the InnerException chain, logging each cause with the prefix
				// "Caused by".
				LogException("Caused by", aException.InnerException);
			}
		}

		public void LogRaw(string aText)
		{
			if (iOpen)
			{
                if (iAsync)
                {
                    // The entry keeps this instance's writer, so the shared thread writes it
                    // through the logger that queued it.
                    var aEntry = new LogEntry(aText, iWriter);

                    lock (iLock)
                    {
                        // With 100 entries already waiting, a new entry is dropped rather than
                        // queued.
                        if (iQueue.Count < KQueueLimit)
                        {
                            iQueue.Enqueue(aEntry);
                        }
                    }

                    iEvent.Set();
                }
                else
                {
                    lock (iLock)
                    {
                        iWriter.Write(aText);
                    }
                }
            }
		}

        class LogEntry
        {
            public LogEntry(string aLine, DebugLogWriter aWriter)
            {
                iLine = aLine;
                iWriter = aWriter;
            }

            public void Write()
            {
                iWriter.Write(iLine);
            }

            private string iLine;
            private DebugLogWriter iWriter;
        }

		private static void ThreadLoop()
        {
            while(iRun)
            {
                // Several Sets made before this wait count as one, which is enough because the
                // inner loop empties the whole queue.
                iEvent.WaitOne();

                while(true)
                {
                    LogEntry aEntry;

                    lock (iLock)
                    {
                        if(iQueue.Count == 0)
                        {
                            break;
                        }
                        
                        aEntry = iQueue.Dequeue();
                    }

                    // The write happens outside the lock, so other threads can keep queueing while
                    // it runs.
                    aEntry.Write();
                }
            }
        }

        const int KQueueLimit = 100;

        static object iLock = new object();

        static Queue<LogEntry> iQueue = new Queue<LogEntry>();
        static AutoResetEvent iEvent = new AutoResetEvent(false);

        static ZaltelioThread iThread = null;
        static bool iRun = false;

        static bool iEnabled = false;

        DebugLogWriter iWriter;

		bool iOpen = false;
        bool iAsync = false;
	}
}
