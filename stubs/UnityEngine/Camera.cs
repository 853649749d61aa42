// Stand-in for Unity's UnityEngine.Camera: a holder of a camera's values with the projection formulas of an
// orthographic camera looking along +z (nothing is rendered).
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Color backgroundColor { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public float aspect { get { return Screen.width * rect.width / (Screen.height * rect.height); } }

        public static Camera[] allCameras
        {
            get { return Engine.SceneObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponents<Camera>()).Where(c => c.enabled).ToArray(); }
        }

        float UnitsPerPixel { get { return 2f * orthographicSize / (Screen.height * rect.height); } }
        Vector2 ScreenCenter { get { return new Vector2(Screen.width * (rect.x + rect.width / 2f), Screen.height * (rect.y + rect.height / 2f)); } }

        /// <summary>
        /// Always orthographic, whatever fieldOfView is; Unity projects by perspective unless the
        /// camera is set orthographic, and this stub has no such setting.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector2 c = ScreenCenter;
            Vector3 local = new Vector3((p.x - c.x) * UnitsPerPixel, (p.y - c.y) * UnitsPerPixel, p.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            Vector2 c = ScreenCenter;
            return new Vector3(local.x / UnitsPerPixel + c.x, local.y / UnitsPerPixel + c.y, local.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 p)
        {
            return new Vector3((p.x / Screen.width - rect.x) / rect.width, (p.y / Screen.height - rect.y) / rect.height, p.z);
        }
        public Ray ScreenPointToRay(Vector3 p)
        {
            return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), transform.rotation * new Vector3(0f, 0f, 1f));
        }
    }
}
