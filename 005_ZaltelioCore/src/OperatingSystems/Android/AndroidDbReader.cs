using System;
using Android.Database;

namespace Zaltelio.OperatingSystems
{
    /// <summary>
    /// Reads the result of a content provider query; a query that found nothing (null) has no columns.
    /// </summary>
    public class AndroidDbReader : IDisposable
    {
        private ICursor iCursor;

        public AndroidDbReader(ICursor aCursor)
        {
            iCursor = aCursor;
        }

        public bool ColumnExists(string aColumnName)
        {
            return iCursor != null && iCursor.GetColumnIndex(aColumnName) >= 0;
        }

        public void Dispose()
        {
            DisposeUtils.DisposeIfNotNull(ref iCursor);
        }
    }
}
