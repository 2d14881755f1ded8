// Stand-in for Android.Net.Uri (Mono.Android): the string it is made from, as written.
namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        private readonly string iText;

        private Uri(string aText)
        {
            iText = aText;
        }

        public static Uri Parse(string aText)
        {
            return new Uri(aText);
        }

        public override string ToString()
        {
            return iText;
        }

        public sealed class Builder : Java.Lang.Object
        {
            private string iScheme;
            private string iPath;

            public Builder Scheme(string aScheme)
            {
                iScheme = aScheme;
                return this;
            }

            public Builder Path(string aPath)
            {
                iPath = aPath;
                return this;
            }

            public Uri Build()
            {
                // Always joins with "://" and leaves the path unencoded; Android adds "//" only
                // with an authority and encodes the path.
                return new Uri(iScheme + "://" + iPath);
            }
        }
    }
}
