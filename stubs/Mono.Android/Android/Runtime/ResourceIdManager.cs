// Stand-in for Android.Runtime.ResourceIdManager (Mono.Android): the generated Resource classes call it.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
