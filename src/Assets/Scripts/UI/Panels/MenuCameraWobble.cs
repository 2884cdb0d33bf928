// Shakes the camera it sits on (a character portrait's camera when the character dies).
using DG.Tweening;
using UnityEngine;

namespace com.lordelix.TIAD {
    public class MenuCameraWobble : MonoBehaviour {
        public void CameraShake() {
            Camera cam = GetComponent<Camera>();
            cam.DOKill(true);
            cam.DOShakePosition(0.3f, 0.1f, 10, 90f, true);
        }
    }
}
