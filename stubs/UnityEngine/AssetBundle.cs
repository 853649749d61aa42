// Stand-in for Unity's UnityEngine.AssetBundle: a bundle file on disk. Art is not loaded here, so a bundle holds no
// assets: Contains is false, LoadAsset gives null and a load request is done at once with no asset.
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        /// <summary>Null when there is no file at the path, as in Unity.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            return new AssetBundle { name = Path.GetFileName(path) };
        }

        public bool Contains(string name) { return false; }

        public T LoadAsset<T>(string name) where T : Object { return null; }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            return new AssetBundleRequest { isDone = true };
        }

        public void Unload(bool unloadAllLoadedObjects) { }
    }
}
