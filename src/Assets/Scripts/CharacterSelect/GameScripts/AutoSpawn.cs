/*
 * Puts a player object into play when the GameController asks for automatic spawning: the server
 * respawns it, then the instance with game authority points the main camera at it, and every
 * instance raises the game-start event on the object.
 */
namespace com.lordelix.TIAD
{
    using UnityEngine;
    using UnityEngine.EventSystems;
    using System.Collections;

    public class AutoSpawn : Photon.PunBehaviour {
        // Use this for initialization
        IEnumerator Start () {
            // Start runs as a coroutine so it can wait until the GameController singleton exists
            // before reading its flag.
            yield return new WaitUntil (() => GameController.Instance != null);
            if (this.isServer() && GameController.Instance.AutospawnPlayers) {
                GameScripts.RespawnPlayer (this.gameObject, default(LevelGeneration.LevelBoundaries));
            }

            yield return DelaySetup ();
        }

        private IEnumerator DelaySetup() {
            yield return new WaitUntil (() => GameController.Instance != null);

            if (GameController.Instance.AutospawnPlayers) {
                if (this.HasGameAuthority ()) {
                    ExecuteEvents.Execute<ICameraAttachHandler> (Camera.main.gameObject, null,
                        (x, y) => x.AttachToTarget (this.gameObject, false));
                }

                ExecuteEvents.Execute<ICharacterStateHandler> (this.gameObject, null, (x, y) => x.OnGameStart ());
            }
        }
    }
}
