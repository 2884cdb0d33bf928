// Stand-in for UnityEngine.Camera (a real projection from its transform onto the screen), RectTransformUtility,
// RenderSettings and Light.
using System;

namespace UnityEngine {
    public class Camera : Behaviour {
        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public RenderTexture targetTexture;

        // The first enabled camera on an active GameObject tagged MainCamera.
        public static Camera main {
            get {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera")) {
                    Camera cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled) return cam;
                }
                return null;
            }
        }

        float Aspect { get { return (float)Screen.width / Screen.height; } }
        float TanHalfFov { get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        public Ray ScreenPointToRay(Vector3 position) {
            float x = position.x / Screen.width * 2f - 1f, y = position.y / Screen.height * 2f - 1f;
            Quaternion r = transform.rotation;
            if (orthographic) {
                return new Ray(transform.position + r * new Vector3(x * orthographicSize * Aspect, y * orthographicSize, 0f), r * Vector3.forward);
            }
            return new Ray(transform.position, r * new Vector3(x * TanHalfFov * Aspect, y * TanHalfFov, 1f));
        }

        // Pixels from the bottom left; z is the depth in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position) {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float half = orthographic ? orthographicSize : l.z * TanHalfFov;
            return new Vector3((l.x / (half * Aspect) + 1f) * 0.5f * Screen.width, (l.y / half + 1f) * 0.5f * Screen.height, l.z);
        }
    }

    public static class RectTransformUtility {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) {
            return cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }
    }

    public static class RenderSettings {
        public static float fogEndDistance { set { } }
    }

    public class Light : Behaviour { }
}
