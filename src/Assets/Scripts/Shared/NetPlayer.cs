/*
 * Per-player networked object over Photon that runs the load handshake with the master client,
 * syncs lobby ready state, relays chat and watches connection liveness. Each load, at start or on
 * a later scene change, sends CmdPlayerLoaded to the master, which tells GameController and then
 * broadcasts RpcOnPlayerCreated so every client raises its connection events. Ready state travels
 * by RPC and by Photon serialization, and each change is forwarded to GameController's lobby
 * handlers. A keep-alive coroutine pings the master every few seconds and lets the master close
 * silent connections.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using com.lordelix.TIAD.UI;
using UnityEngine.SceneManagement;
using com.lordelix.TIAD.replay;

namespace com.lordelix.TIAD
{
    public class NetPlayer : Photon.PunBehaviour, IPunObservable
    {
        private bool readyState;
        public bool IsReady { get { return readyState; } }
        private bool sentLoadMessage = false;

        /// <summary>
        /// Returns the first player object whose NetPlayer has game authority, or null when none
        /// does.
        /// </summary>
        public static NetPlayer GetLocalNetPlayer()
        {
            GameObject[] playerObjects = PlayerHelper.GetPlayers();
            for (int i = 0; i < playerObjects.Length; i++)
            {
                NetPlayer netObj = playerObjects[i].GetComponent<NetPlayer>();
                if (netObj != null && netObj.HasGameAuthority())
                {
                    return netObj;
                }
            }
            return null;
        }

        /// <summary>
        /// Same search as GetLocalNetPlayer, returning the GameObject instead of the component.
        /// </summary>
        public static GameObject GetLocalPlayerGameObject()
        {
            GameObject[] playerObjects = PlayerHelper.GetPlayers();
            for (int i = 0; i < playerObjects.Length; i++)
            {
                NetPlayer netObj = playerObjects[i].GetComponent<NetPlayer>();
                if (netObj != null && netObj.HasGameAuthority())
                {
                    return netObj.gameObject;
                }
            }
            return null;
        }

        void Start()
        {
            // Unsubscribed in OnDestroy; the static sceneLoaded event would otherwise keep calling
            // into a destroyed player.
            SceneManager.sceneLoaded += SceneLoaded;
            // In local multiplayer every player instance announces its load; online, only the
            // instance with game authority does, while every instance runs the keep-alive.
            if (GameController.IsLocalMultiplayer)
            {
                if (!sentLoadMessage)
                {
                    sentLoadMessage = true;
                    StartCoroutine(OnLoadCoroutine());
                }
            }
            else
            {
                StartCoroutine(KeepAlive());

                if (this.HasGameAuthority() && !sentLoadMessage)
                {
                    sentLoadMessage = true;
                    StartCoroutine(OnLoadCoroutine());
                }
            }
        }

        void SceneLoaded(Scene scene, LoadSceneMode loadMode)
        {
            // Unlike Start, later scene loads resend the load message without the authority check.
            sentLoadMessage = true;
            StartCoroutine(OnLoadCoroutine());
        }

        IEnumerator OnLoadCoroutine() {
            yield return new WaitForEndOfFrame();
            this.photonView.RPC("CmdPlayerLoaded", PhotonTargets.MasterClient);
        }

        /// <summary>
        /// Runs on the master client: records the load with GameController, then tells every client
        /// the player exists.
        /// </summary>
        [PunRPC]
        public void CmdPlayerLoaded()
        {
            GameController.Instance.OnPlayerLoaded();


            this.photonView.RPC("RpcOnPlayerCreated", PhotonTargets.All);
        }

        [PunRPC]
        public void RpcOnPlayerCreated()
        {
            // When no GameController exists on a client, the events are skipped there.
            if (GameController.Instance != null)
            {
                ExecuteEvents.Execute<INetworkGameEvents>(GameController.Instance.gameObject, null,
                (x, y) => x.OnNetPlayerCreated(gameObject));
                ExecuteEvents.Execute<INetworkGameEvents>(GameController.Instance.gameObject, null,
                (x, y) => x.OnGamePlayerConnected());
            }
        }

        public void SendChatMessage(string message)
        {
            // Messages are capped at 80 characters before sending, so a 100-character message
            // sends only its first 80.
            string messageToUse = message.Length > 80 ? message.Substring(0, 80) : message;
            this.photonView.RPC("RpcSendChatMessage", PhotonTargets.All, messageToUse);
        }

        [PunRPC]
        public void RpcSendChatMessage(string message)
        {
            ChatSystem.ShowChatMessage(this.gameObject, message);
        }

        [PunRPC]
        public void CmdSkipReplay()
        {
            ExecuteEvents.Execute<IReplayReadyEventHandler>(GameController.Instance.gameObject, null,
            (x, y) => x.Readyup(this.gameObject));
        }

        /// <summary>
        /// Sets readyState on the client that executes this RPC and raises SetReady there.
        /// </summary>
        [PunRPC]
        public void CmdSetLobbyReady(bool ready)
        {
            readyState = ready;
            ExecuteEvents.Execute<ILobbyReadyEventHandler>(GameController.Instance.gameObject, null,
                (x, y) => x.SetReady(this.gameObject, ready));
        }

        void OnDestroy()
        {
            // Tells GameController this player is gone, when one exists.
            if (GameController.Instance != null)
            {
                ExecuteEvents.Execute<INetworkGameEvents>(GameController.Instance.gameObject, null,
                    (x, y) => x.OnNetPlayerDestroyed(gameObject));
            }
            SceneManager.sceneLoaded -= SceneLoaded;
        }

        private float lastPingTime;

        [PunRPC]
        void CmdPing()
        {
            lastPingTime = Time.time;
        }

        /// <summary>
        /// Waits 2 seconds, then repeats every 3: the owner pings the master, and the master closes
        /// the owner's connection once more than 30 seconds pass without a ping, about ten missed
        /// pings. On a client that is neither server nor owner the loop ends at once.
        /// </summary>
        IEnumerator KeepAlive() {

            yield return new WaitForSeconds(2f);
            lastPingTime = Time.time;

            while (this.isServer() || this.photonView.isMine)
            {
                if (this.isServer() && Time.time - lastPingTime > 30f)
                {
                    PhotonNetwork.CloseConnection(this.photonView.owner);
                }
                if (this.photonView.isMine)
                {
                    this.photonView.RPC("CmdPing", PhotonTargets.MasterClient);
                }
                yield return new WaitForSeconds(3f);
            }
        }

        /// <summary>
        /// The owner writes readyState on every serialization; readers raise SetReady only when the
        /// value changes, so repeated identical updates fire no events.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting)
            {
                stream.SendNext(readyState);
            }
            else
            {
                bool newReadyState = (bool)stream.ReceiveNext();
                if (newReadyState != readyState)
                {
                    readyState = newReadyState;
                    ExecuteEvents.Execute<ILobbyReadyEventHandler>(GameController.Instance.gameObject, null,
                        (x, y) => x.SetReady(this.gameObject, readyState));
                }
            }
        }

        /// <summary>
        /// Enabling or disabling a player makes GameController recount players.
        /// </summary>
        void OnEnable()
        {
            if (GameController.Instance != null)
            {
                GameController.Instance.ForceResetPlayerCount();
            }
        }

        void OnDisable()
        {
            if (GameController.Instance != null)
            {
                GameController.Instance.ForceResetPlayerCount();
            }
        }

        /// <summary>
        /// On the online master, removes every other player object sharing this object's owner or
        /// having no owner, so each owner keeps only this newly created instance.
        /// </summary>
        public override void OnPhotonInstantiate(PhotonMessageInfo info)
        {
            base.OnPhotonInstantiate(info);

            if (PhotonNetwork.isMasterClient && !PhotonNetwork.offlineMode) //Only server can destroy this object 
            {
                PhotonView myView = this.photonView;
                GameObject[] playerObjects = GameObject.FindGameObjectsWithTag(Tags.Player);

                for (int i = 0; i < playerObjects.Length; i++)
                {
                    GameObject playerObj = playerObjects[i];
                    if (playerObj != null)
                    {
                        PhotonView objView = playerObj.GetComponent<PhotonView>();
                        if (objView == myView)
                        {
                            continue;
                        }
                        else if (objView.owner == myView.owner || objView.owner == null)
                        {
                            Debug.Log("Destroyed player duplicate");
                            PhotonNetwork.Destroy(playerObj);
                        }
                    }
                }
            }
        }
    }
}
