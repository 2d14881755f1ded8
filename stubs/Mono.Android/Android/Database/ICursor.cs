// Stand-in for Android.Database.ICursor (Mono.Android): rows a content provider's query gives.
using System;

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        bool MoveToFirst();
        int GetColumnIndex(string aColumnName);
        long GetLong(int aColumnIndex);
    }
}
