// The loading scene's progress bar.
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD {
    public class LoadingBar : MonoBehaviour {
        [SerializeField] private Image fillImage;

        public void UpdateProgress(float progress) {
            fillImage.fillAmount = progress;
        }
    }
}
