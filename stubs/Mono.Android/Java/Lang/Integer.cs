// Stand-in for Java.Lang.Integer: a boxed Java int.
namespace Java.Lang
{
    public sealed class Integer : Object
    {
        private readonly int iValue;

        public Integer(int value)
        {
            iValue = value;
        }

        public static Class Type
        {
            get { return new Class(typeof(int)); }
        }

        public override string ToString()
        {
            return iValue.ToString();
        }
    }
}
