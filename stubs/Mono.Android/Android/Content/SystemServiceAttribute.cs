// Stand-in plumbing (no Android type): marks the stand-in manager that Context.GetSystemService(name) returns,
// e.g. [SystemService(Context.AudioService)] on AudioManager; one instance per name for the app.
using System;

namespace Android.Content
{
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class SystemServiceAttribute : Attribute
    {
        public SystemServiceAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
