// Stand-in for Unity's UnityEngine.AssetBundleRequest: an asset load from a bundle a coroutine can wait on.
namespace UnityEngine
{
    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
