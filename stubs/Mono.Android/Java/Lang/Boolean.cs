// Stand-in for Java.Lang.Boolean: a boxed Java boolean.
namespace Java.Lang
{
    public sealed class Boolean : Object
    {
        private readonly bool iValue;

        public Boolean(bool value)
        {
            iValue = value;
        }

        public static Class Type
        {
            get { return new Class(typeof(bool)); }
        }

        public override string ToString()
        {
            return iValue ? "true" : "false";
        }
    }
}
