// Stand-in for Android.Views.Keycode and KeyEvent: the parameters of a key callback.
namespace Android.Views
{
    public enum Keycode
    {
    }

    public class KeyEvent
    {
    }
}
