using System.Threading;

namespace Zaltelio.Core.Threading
{
    /// <summary>
    /// An integer that threads can read and write safely.
    /// </summary>
    public class ThreadSafeInt
    {
        private int iValue;

        public int Value
        {
            get { return Volatile.Read(ref iValue); }
            set { Volatile.Write(ref iValue, value); }
        }
    }
}
