// Stand-in for Java.Lang.Class: a Java class. The stand-in's classes have no hidden (non-SDK) members to reflect on.
namespace Java.Lang
{
    public sealed class Class : Object
    {
        private readonly global::System.Type iType;

        internal Class(global::System.Type type)
        {
            iType = type;
        }

        public Reflect.Method GetDeclaredMethod(string name, params Class[] parameterTypes)
        {
            throw new NoSuchMethodException(iType.Name + "." + name);
        }

        public Reflect.Field GetDeclaredField(string name)
        {
            throw new NoSuchFieldException(iType.Name + "." + name);
        }

        public override string ToString()
        {
            return "class " + iType.FullName;
        }
    }
}
