// Stand-in for Java.IO.IOException: an input/output failure, such as a socket that cannot connect.
namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }
}
