// Stand-in for Android.Content.ContextWrapper: a Context that passes its calls to another (here: to Context).
namespace Android.Content
{
    public class ContextWrapper : Context
    {
    }
}
