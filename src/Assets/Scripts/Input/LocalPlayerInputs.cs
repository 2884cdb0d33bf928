using System.Collections.Generic;
using InControl;
using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// The game's local-multiplayer players: one avatar per local profile and device (the keyboard, then each pad).
    /// </summary>
    public static class LocalPlayerInputs
    {
        public class InputMap
        {
            public PlayerInputActions InputActions;
            public bool IsKeyboard;
        }

        static readonly Dictionary<GameObject, InputMap> playerMap = new Dictionary<GameObject, InputMap>();

        public static Dictionary<GameObject, InputMap> GetPlayerMap() { return playerMap; }

        public static InputMap GetDeviceMapForPlayer(GameObject player)
        {
            InputMap map;
            return playerMap.TryGetValue(player, out map) ? map : null;
        }

        public static void ApplyNewMappings(Dictionary<GameObject, InputDevice> mappings)
        {
            foreach (KeyValuePair<GameObject, InputDevice> pair in mappings)
            {
                playerMap[pair.Key].InputActions.Device = pair.Value;
            }
        }

        public static void SpawnPlayers(GameObject playerPrefab)
        {
            playerMap.Clear();
            int count = Mathf.Min(Config.User.LocalPlayers.Players.Count, InputManager.Devices.Count + 1);
            for (int i = 0; i < count; i++)
            {
                GameObject player = PhotonNetwork.Instantiate(playerPrefab.name, new Vector3(0f, 50f, 0f), Quaternion.identity, 0);
                InputMap map = new InputMap { IsKeyboard = i == 0 };
                map.InputActions = new PlayerInputActions(map.IsKeyboard ? null : InputManager.Devices[i - 1]);
                playerMap.Add(player, map);
                player.GetComponent<PlayerInput>().SetInputMap(map);
                player.GetComponent<CharacterCustomise>().StartLocalMultiplayer(i);
            }
        }
    }
}
