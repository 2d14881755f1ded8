// Stand-in for Java.Util.Locale: a language and country, as an IETF language tag names them (e.g. "en-GB").
namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        private Locale()
        {
        }

        public static Locale ForLanguageTag(string languageTag)
        {
            return new Locale();
        }
    }
}
