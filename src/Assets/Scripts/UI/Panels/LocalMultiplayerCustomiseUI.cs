// One local-multiplayer slot in the lobby: the player on that local profile; RemovePlayer takes them out of the game.
using UnityEngine;

namespace com.lordelix.TIAD.UI {
    public class LocalMultiplayerCustomiseUI : MonoBehaviour {
        [SerializeField] private int profileIndex;

        private GameObject Player {
            get {
                foreach (GameObject player in LocalPlayerInputs.GetPlayerMap().Keys) {
                    if (player != null && player.GetComponent<CharacterCustomise>().LocalPlayerProfileIndex == profileIndex) {
                        return player;
                    }
                }
                return null;
            }
        }

        public void RemovePlayer() {
            GameObject player = Player;
            if (player != null) {
                LocalPlayerInputs.GetPlayerMap().Remove(player);
                PhotonNetwork.Destroy(player);
            }
        }
    }
}
