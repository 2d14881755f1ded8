// Stand-in for Java.Lang.Reflect.Field (Class.GetDeclaredField finds none on the stand-in).
namespace Java.Lang.Reflect
{
    public sealed class Field : Object
    {
        private Field()
        {
        }

        public bool Accessible { get; set; }

        public Object Get(Object receiver)
        {
            return null;
        }
    }
}
