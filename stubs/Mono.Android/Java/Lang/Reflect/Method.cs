// Stand-in for Java.Lang.Reflect.Method (Class.GetDeclaredMethod finds none on the stand-in).
namespace Java.Lang.Reflect
{
    public sealed class Method : Object
    {
        private Method()
        {
        }

        public bool Accessible { get; set; }

        public Object Invoke(Object receiver, params Object[] args)
        {
            return null;
        }
    }
}
