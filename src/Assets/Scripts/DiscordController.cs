// Stand-in for the game's Discord rich presence: keeps the presence state and prints it when it changes.
using UnityEngine;

namespace com.lordelix.TIAD {
    public class DiscordController {
        public enum CurrentPlayState {
            OnlineLobby,
            OnlineInGame,
            LocalMultiplayer,
            Challenge
        }

        public struct GameState {
            public CurrentPlayState playState;
            public bool isPublicGame;
            public int roundNumber;
            public int roundCount;
            public int playerCount;
            public int maxPlayerCount;
            public long gameStartTime;
            public string steamLobbyID;
        }

        public static readonly DiscordController Instance = new DiscordController();

        private GameState gameState;
        private string levelName;

        public void UpdateGameState(ref GameState newState) {
            if (!newState.Equals(gameState)) {
                gameState = newState;
                Print();
            }
        }

        public void SetLevelName(string name) {
            if (name != levelName) {
                levelName = name;
                Print();
            }
        }

        private void Print() {
            Debug.Log("Discord presence: " + gameState.playState + ", level " + levelName + ", round " + gameState.roundNumber
                + "/" + gameState.roundCount + ", players " + gameState.playerCount + "/" + gameState.maxPlayerCount);
        }
    }
}
