// The level's name and author, shown for a while when a level has been generated.
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD.UI {
    public class GameLevelDetailsOverlay : MonoBehaviour {
        private static GameLevelDetailsOverlay instance;

        [SerializeField] private GameObject panel;
        [SerializeField] private Text levelNameText;
        [SerializeField] private Text levelAuthorText;
        [SerializeField] private float showTime = 5f;

        void Awake() {
            instance = this;
            panel.SetActive(false);
        }

        // A synced repeat of the details already shown does nothing.
        public static void ShowLevelDetails(string levelName, string levelAuthor, bool synced) {
            if (instance == null || (synced && instance.levelNameText.text == levelName)) {
                return;
            }
            instance.levelNameText.text = levelName;
            instance.levelAuthorText.text = string.IsNullOrEmpty(levelAuthor) ? "" : "by " + levelAuthor;
            instance.panel.SetActive(true);
            instance.StopAllCoroutines();
            instance.StartCoroutine(instance.HideLater());
        }

        private IEnumerator HideLater() {
            yield return new WaitForSeconds(showTime);
            panel.SetActive(false);
        }
    }
}
