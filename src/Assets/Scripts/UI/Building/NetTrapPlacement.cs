/*
 * Keeps a player's remaining traps, as trap type numbers, and their done flag in step across a
 * Photon room. List changes are broadcast as a whole array through RpcSyncTraps. The done flag
 * travels both by RpcSetDone and through the serialized view stream. The owner asks for a
 * placement with PlaceTrap, and the master client carries it out: it checks a preview a frame
 * later, spends one trap, spawns the networked trap and rebroadcasts the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
    public class NetTrapPlacement : Photon.PunBehaviour, IPlaceTrapEventHandler, IPunObservable
    {
        /// <summary>
        /// Holds one entry per trap still to place, so a type given twice appears twice.
        /// </summary>
        private List<int> trapsToPlace = new List<int>();
        private bool declaredDone = false;
        /// <summary>
        /// Set on every client to the size of the last batch passed to AddTraps, not to a running
        /// total.
        /// </summary>
        public int AddedTrapCount;
        
        public void ClearTraps()
        {
            photonView.RPC("RpcSetDone", PhotonTargets.All, false);
            
            trapsToPlace.Clear();

            photonView.RPC("RpcSyncTraps", PhotonTargets.All, trapsToPlace.ToArray());
            
            TrapsChanged();
        }

        public void GiveAllTraps()
        {
            photonView.RPC("RpcSetDone", PhotonTargets.All, false);
            
            List<TrapDefines.TrapType> givenTraps = new List<TrapDefines.TrapType>();
			
            foreach(TrapDefines.TrapType trap in Enum.GetValues(typeof(TrapDefines.TrapType)))
            {
                givenTraps.Add(trap);
            }
			
            // Adds one of each TrapType value. AddTraps already broadcasts the list, so the sync
            // below resends the same array.
            AddTraps(givenTraps);
            
            photonView.RPC("RpcSyncTraps", PhotonTargets.All, trapsToPlace.ToArray());
        }

        private void TrapsChanged()
        {
            if(this.HasGameAuthority())
            {
                ExecuteEvents.Execute<IBuildGameStateEventsHandler>(GameController.Instance.gameObject, null,
                (x, y) => x.UpdateTrapList(GetTraps(), this));
            }
        }

        public void AddTraps(List<TrapDefines.TrapType> traps)
        {
            photonView.RPC("RpcSaveTrapCount", PhotonTargets.All, traps.Count);
            
            foreach(TrapDefines.TrapType trap in traps)
            {
                trapsToPlace.Add((int)trap);
            }

            photonView.RPC("RpcSyncTraps", PhotonTargets.All, trapsToPlace.ToArray());
            
            photonView.RPC("RpcSetDone", PhotonTargets.All, false);

            TrapsChanged();
        }

        [PunRPC]
        void RpcSyncTraps(int[] traps)
        {
            // Only a change in length replaces the local list, so an array with the same count but
            // different types is ignored. With PhotonTargets.All this RPC also runs at once on the
            // sender, whose list already has the new length, so it does nothing there.
            if(traps.Length != trapsToPlace.Count)
            {
                trapsToPlace = new List<int>();
                
                foreach(int trap in traps)
                {
                    trapsToPlace.Add(trap);
                }

                TrapsChanged();
            }
        }

        [PunRPC]
        void RpcSaveTrapCount(int count)
        {
            AddedTrapCount = count;
        }

        public int GetTrapCountRemaining()
        {
            return trapsToPlace.Count;
        }

        public List<TrapDefines.TrapType> GetTraps()
        {
            List<TrapDefines.TrapType> traps = new List<TrapDefines.TrapType>();
            foreach(int trap in trapsToPlace)
            {
                traps.Add((TrapDefines.TrapType)trap);
            }
            
            return traps;
        }

        public int GetTrapCount(TrapDefines.TrapType type)
        {
            int count = 0;
            
            // For a list of [2, 2, 5] and type 2, the result is 2.
            foreach(int trap in trapsToPlace)
            {
                if(trap == (int)type)
                {
                    count += 1;
                }
            }
            
            return count;
        }

        public bool StillTrapping()
        {
            // In challenge mode a player keeps trapping with an empty list until declaring done.
            // Otherwise trapping ends when the list empties or the player declares done.
            return (GameController.Instance.IsChallengeMode || (trapsToPlace.Count > 0)) && !declaredDone;
        }

        [PunRPC]
        void CmdPlaceTrap(TrapDefines.TrapType type, Vector3 position, Quaternion rotation, int owner)
        {
            // Runs on the master client, which checks its own copy of the list before starting the
            // placement.
            if(trapsToPlace.Contains((int)type) || GameController.IsInLevelEditState)
            {
                StartCoroutine(PlaceTrapSequence(type, position, rotation, PhotonView.Find(owner)));
            }
        }

        private System.Collections.IEnumerator PlaceTrapSequence(TrapDefines.TrapType type, Vector3 position, Quaternion rotation, PhotonView owner)
        {
            Vector3 prefabPos = position;
            // The preview is always built at a height of 0.5, whatever Y was requested.
            prefabPos.y = 0.5f;
            
            BuildPlacementObject buildPrefab = TrapDefines.GetTrapData(type).BuildPrefab;
            BuildPlacementObject buildObject = Instantiate(buildPrefab, prefabPos, rotation);
            buildObject.SetTemporary();
            
            yield return new WaitForEndOfFrame();
            
            // The check below looks at the list again after the wait, because another placement
            // may have used the last trap of this type in the meantime.
            buildObject.CheckValidity();
            
            //server and locations are good
            if(buildObject.IsValidPosition() && TrapPlacementModel.IsLocationValid(position) && (trapsToPlace.Contains((int)type) || GameController.IsInLevelEditState))
            {
                if(GameController.IsInLevelEditState)
                {
                    // In level edit state the trap goes to the editor through an event; no
                    // networked trap is spawned and no trap is spent.
                    ExecuteEvents.Execute<IEditorEvents>(GameController.Instance.gameObject, null,
                    (x, y) => x.OnPlaceEditorTrap(type, position, rotation));
                }
                else
                {
                    if(!GameController.Instance.IsEditor || EditorMetaData.CurrentLevelType == LevelXML.LevelType.Challenge)
                    {
                        if(!Cheats.IsCheatEnabled(Cheats.Type.InfiniteTraps))
                        {
                            // Remove takes out only the first matching entry, so a single trap is
                            // spent.
                            trapsToPlace.Remove((int)type);
                            photonView.RPC("RpcSyncTraps", PhotonTargets.All, trapsToPlace.ToArray());
                            
                            TrapsChanged();
                        }
                    }

                    GameObject prefab = TrapDefines.GetTrapData(type).Prefab;
                    GameObject trap = PhotonNetwork.Instantiate(prefab.name, position, rotation, 0);
                    trap.GetComponent<BaseTrap>().Owner = owner;
            
                    TrapPlacementModel.RegisterLocation(trap.GetComponent<BaseTrap>());

                    if(GameController.Instance.IsChallengeMode)
                    {
                        trap.AddComponent<UserPlacedTrap>();
                    }
                }
            }
            
            // The preview is destroyed on every path, whether or not a trap was placed.
            Destroy(buildObject.gameObject);
        }

        public void DeclareDone(bool done)
        {
            photonView.RPC("RpcSetDone", PhotonTargets.All, done);
        }

        public void PlaceTrap(TrapDefines.TrapType type, Vector3 position, Quaternion rotation)
        {
            if(trapsToPlace.Contains((int)type) || GameController.IsInLevelEditState)
            {
                // The caller's own view ID is sent so the master client can find this view with
                // PhotonView.Find and make it the new trap's Owner.
                photonView.RPC("CmdPlaceTrap", PhotonTargets.MasterClient, type, position, rotation, photonView.viewID);
            }
        }

        [PunRPC]
        void RpcSetDone(bool done)
        {
            declaredDone = done;

            OnDeclaredDoneChanged(done);
        }

        private void OnDeclaredDoneChanged(bool value)
        {
            declaredDone = value;

            ExecuteEvents.Execute<IBuildGameStateEventsHandler>(GameController.Instance.gameObject, null,
            (x, y) => x.OnPlayerDoneUpdateUI(gameObject, value));
        }

        public bool IsDonePlacing
        {
            get
            {
                return declaredDone;
            }
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if(stream.isWriting)
            {
                stream.SendNext(declaredDone);
            }
            else
            {
                bool inDeclaredDone = (bool)stream.ReceiveNext();
                
                // Readers react only when the streamed value differs, so the UI hears about each
                // change once, not on every serialization.
                if(inDeclaredDone != declaredDone)
                {
                    declaredDone = inDeclaredDone;
                    
                    OnDeclaredDoneChanged(declaredDone);
                }
            }
        }
    }
}
