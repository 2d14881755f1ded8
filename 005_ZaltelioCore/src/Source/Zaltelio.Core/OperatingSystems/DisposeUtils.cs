using System;

namespace Zaltelio.OperatingSystems
{
    public static class DisposeUtils
    {
        /// <summary>
        /// Disposes the object, if there is one, and clears the reference.
        /// </summary>
        public static void DisposeIfNotNull<T>(ref T aObject) where T : class, IDisposable
        {
            if (aObject != null)
            {
                aObject.Dispose();
                aObject = null;
            }
        }

        /// <summary>
        /// Disposes an object that holds a platform resource, such as a Java exception.
        /// </summary>
        public static void DisposeIfNeeded(this object aObject)
        {
            IDisposable lDisposable = aObject as IDisposable;
            if (lDisposable != null)
            {
                lDisposable.Dispose();
            }
        }
    }
}
