// Stand-in for Java.Util.UUID (Mono.Android): a service record's UUID.
namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        private readonly System.Guid iValue;

        private UUID(System.Guid aValue)
        {
            iValue = aValue;
        }

        public static UUID FromString(string aName)
        {
            return new UUID(System.Guid.Parse(aName));
        }

        public override string ToString()
        {
            return iValue.ToString();
        }
    }
}
