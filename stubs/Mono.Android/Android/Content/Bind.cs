// Stand-in for Android.Content.Bind: the flags of Context.BindService.
using System;

namespace Android.Content
{
    [Flags]
    public enum Bind
    {
        AutoCreate = 1,
    }
}
