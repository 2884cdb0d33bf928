// The synced state timer: the seconds left of the state's time limit, with a fill.
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD.UI {
    public class TimerPanel : MonoBehaviour {
        public static TimerPanel Instance { get; private set; }

        [SerializeField] private GameObject panel;
        [SerializeField] private Text timeText;
        [SerializeField] private Image fillImage;

        void Awake() {
            Instance = this;
            panel.SetActive(false);
        }

        public void Show() {
            panel.SetActive(true);
        }

        public void Hide() {
            panel.SetActive(false);
        }

        public void SetTimeValue(float time, float limit) {
            timeText.text = Mathf.CeilToInt(Mathf.Max(0f, limit - time)).ToString();
            fillImage.fillAmount = 1f - Mathf.Clamp01(time / limit);
        }
    }
}
