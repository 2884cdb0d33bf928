// The game's Steam lobby. Steam matchmaking is not rebuilt here (Photon runs offline), so no lobby is ever joined.
namespace com.lordelix.TIAD {
    public class SteamLobby {
        public static readonly SteamLobby Instance = new SteamLobby();

        public bool IsInLobby() {
            return false;
        }

        public bool IsInPublicLobby() {
            return false;
        }

        public int GetLobbyFriendCount() {
            return 0;
        }

        public ulong GetLobbyID() {
            return 0;
        }

        // The most players a lobby takes.
        public int GetPlayerCount() {
            return Config.User.Server.MaxPlayers;
        }
    }
}
