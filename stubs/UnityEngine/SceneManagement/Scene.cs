// Stand-in for Unity's UnityEngine.SceneManagement.Scene: the scene the host built; its root objects.
using System.Linq;
using UnityStandIn;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public GameObject[] GetRootGameObjects()
        {
            return Engine.SceneObjects().Where(go => go.transform.parent == null).ToArray();
        }
    }
}
