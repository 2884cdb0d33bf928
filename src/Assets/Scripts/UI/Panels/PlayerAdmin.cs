// The host's list of the players in the match, shown beside the pause menu.
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD {
    public class PlayerAdmin : MonoBehaviour {
        [SerializeField] private Text playersText;

        public void Show(bool show) {
            gameObject.SetActive(show);
            if (show) {
                playersText.text = string.Join("\n", System.Array.ConvertAll(PlayerHelper.GetPlayers(), player => player.name));
            }
        }
    }
}
