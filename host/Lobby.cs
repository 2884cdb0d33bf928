// The lobby scene: players roam a small floor and ready up, then the game scene loads.
using com.lordelix.TIAD;
using com.lordelix.TIAD.UI;
using UnityEngine;

namespace Host {
    public static class Lobby {
        // The lobby's floor in the level file's tiles as `screen` prints them: open on the right.
        static readonly string[] Floor = {
            "########",
            "#.......",
            "#.S..S..",
            "#.......",
            "#.S..S..",
            "#.......",
            "########",
        };

        public static void Scene(Game game) {
            Canvas canvas = Scenes.Common();
            GameObject gc = Scenes.Controller<LobbyGameController>();
            PlayerPanel players = GameUI.Players(canvas.transform);
            Build.Add<LobbyCharacterGameState>(gc, "readyButton", GameUI.ReadyButton(canvas.transform),
                "playersPanel", players.GetComponent<HidingPanel>(), "playerInfos", players);
            Level.AddToScene(game, gc);
            Player.AddToScene(game, gc);
            Extras.AddToScene(gc, canvas);

            byte[,] tiles = new byte[Floor.Length, Floor[0].Length];
            for (int y = 0; y < Floor.Length; y++) {
                for (int x = 0; x < Floor[y].Length; x++) tiles[y, x] = (byte)Game.TileChars.IndexOf(Floor[y][x]);
            }
            LevelGeneration.Instance.GenerateNextLevel(new LevelData("Lobby", tiles, LevelGeneration.TileSet.Normal), true);
        }
    }
}
