// Stand-in for Java.IO.IOException (Mono.Android): what Java I/O (Bluetooth sockets) throws on failure.
namespace Java.IO
{
    public class IOException : Java.Lang.Throwable
    {
        public IOException(string aMessage) : base(aMessage)
        {
        }
    }
}
