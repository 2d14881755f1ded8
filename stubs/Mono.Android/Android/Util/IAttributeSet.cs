// Stand-in for Android.Util.IAttributeSet: the attributes a view is inflated with (views here are built in code, with none).
namespace Android.Util
{
    public interface IAttributeSet
    {
    }
}
