// Stand-in for Java.Util.UUID: a universally unique identifier.
namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        private readonly global::System.Guid iValue;

        private UUID(global::System.Guid value)
        {
            iValue = value;
        }

        public static UUID FromString(string name)
        {
            // Guid.Parse throws FormatException on bad text, where Java's UUID.fromString throws
            // IllegalArgumentException. It also accepts forms Java rejects, such as 32 digits
            // without hyphens or in braces.
            return new UUID(global::System.Guid.Parse(name));
        }

        public override string ToString()
        {
            return iValue.ToString();
        }
    }
}
