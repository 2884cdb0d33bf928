/*
 * Settings for hosting or joining a networked game: game name, passwords, player cap, connection
 * mode, manual join address and region.
 */
using UnityEngine;

namespace com.lordelix.TIAD {
    [System.Serializable]
    public class ServerConfig
    {
        public string GameName = "Unnamed Game";
        public string Password = string.Empty;
        public string ConnectingPassword = string.Empty;
        public int MaxPlayers = 4;
        public bool UseRelayServers = false;
        public bool LAN = false;
        public bool LocalPlay = false;
        /// <summary>
        /// Defaults to the loopback address.
        /// </summary>
        public string ManualJoinIP = "127.0.0.1";
		public bool ReplaysEnabled = true;
        public int Accessiblity = 2;
		public CloudRegionCode Region = CloudRegionCode.none;
    }
}
