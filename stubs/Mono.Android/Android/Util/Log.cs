// Stand-in for Android.Util.Log: writes to standard error.
using System;

namespace Android.Util
{
    public static class Log
    {
        public static int Info(string tag, string msg)
        {
            Console.Error.WriteLine("I/" + tag + ": " + msg);
            // Always returns 0, where Android returns the number of bytes written.
            return 0;
        }

        public static int Info(string tag, string format, params object[] args)
        {
            return Info(tag, string.Format(format, args));
        }
    }
}
