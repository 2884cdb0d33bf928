// Moves the room between the game's scenes through PhotonNetwork.
namespace com.lordelix.TIAD {
    public class TIADPhotonManager {
        public static readonly TIADPhotonManager Instance = new TIADPhotonManager();

        private const string LobbyScene = "Lobby";
        private const string GameScene = "Game";
        private const string MenuScene = "MainMenu";

        public void ReturnToLobby() {
            PhotonNetwork.LoadLevel(LobbyScene);
        }

        public void ChangeToGameScene() {
            PhotonNetwork.LoadLevel(GameScene);
        }

        // Photon runs offline here, with no server room to leave: leaving is going back to the main menu.
        public void DisconnectFromRoom() {
            PhotonNetwork.LoadLevel(MenuScene);
        }
    }
}
