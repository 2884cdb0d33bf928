/*
 * Spawns the local player's networked avatar once spawning is allowed. The master client allows it
 * and spawns half a second after start. Other clients spawn when the canSpawn flag arrives through
 * the view stream, or when it was already set by the time their own delay ends.
 * SetPlayerSpawnerEnabled changes the flag on the scene's spawner.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using Photon;

namespace com.lordelix.TIAD
{
    public class PlayerSpawner : PunBehaviour, IPunObservable
    {
        [SerializeField]
        private GameObject playerPrefab;
        private GameObject localPlayer;

        [SerializeField]
        private bool force;

        private bool canSpawn;

        IEnumerator Start()
        {
            // The half-second wait gives the stream a chance to deliver canSpawn before non-master
            // clients check it.
            yield return new WaitForSeconds(0.5f);

            if (PhotonNetwork.isMasterClient)
            {
                canSpawn = true;
                CreatePlayer();
            }
            else if (canSpawn == true)
            {
                CreatePlayer();
            }
        }

        private void CreatePlayer()
        {
            // In local multiplayer, spawning is handed to LocalPlayerInputs unless force is set,
            // and then the networked path below is skipped.
            if (GameController.IsLocalMultiplayer && !force)
            {
                LocalPlayerInputs.SpawnPlayers(playerPrefab);
                return;
            }

            // Repeated calls from the stream are harmless on this path, because a player is only
            // instantiated while localPlayer is still null.
            if (localPlayer == null)
            {
                if (playerPrefab == null)
                {
                    Debug.LogError("<Color=Red><a>Missing</a></Color> playerPrefab Reference. Please set it up in GameObject 'PlayerSpawner'", this);
                }
                else
                {
                    // Instantiated over the network by prefab name at a fixed point 50 units up,
                    // in group 0.
                    localPlayer = PhotonNetwork.Instantiate(playerPrefab.name, new Vector3(0f, 50f, 0f), Quaternion.identity, 0);
                }
            }
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting)
            {
                stream.SendNext(canSpawn);
            }
            else
            {
                canSpawn = (bool)stream.ReceiveNext();

                // Every received true value calls CreatePlayer again, relying on its localPlayer
                // check to avoid duplicates.
                if (canSpawn == true)
                {
                    CreatePlayer();
                }
            }
        }

        /// <summary>
        /// Acts on the first PlayerSpawner found in the scene and does nothing when there is none;
        /// on the writing side the new value then goes out through the stream.
        /// </summary>
        public static void SetPlayerSpawnerEnabled(bool enabled)
        {
            PlayerSpawner spawner = GameObject.FindObjectOfType<PlayerSpawner>();
            if (spawner != null)
            {
                spawner.canSpawn = enabled;
            }
        }
    }
}
