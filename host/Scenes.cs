// What the Unity scenes held, built in code: one builder per scene name.
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

namespace Host {
    public static class Scenes {
        public static void Register(Game game) {
            SceneManager.Builders.Clear();
            SceneManager.Builders.Add(new KeyValuePair<string, System.Action>("Game", () => BuildGame(game)));
        }

        static void BuildGame(Game game) {
            GameObject cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
        }
    }
}
