// Stand-in for Mono.Android's Android.Runtime.ResourceIdManager, which these machines lack. The
// generated Resource class calls UpdateIdValues in its static constructors; a build without
// Android resources has no ids to update, so it does nothing.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
