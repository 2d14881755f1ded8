using System;

namespace Zaltelio.OperatingSystems
{
    /// <summary>
    /// A timer made by OpSystem; it is created stopped.
    /// </summary>
    public abstract class ZaltelioTimer : IDisposable
    {
        public abstract bool Enabled { get; set; }

        public abstract void SetInterval(int aMilliseconds);

        public abstract void Dispose();
    }
}
