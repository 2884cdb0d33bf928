/*
 * Runs networked traps: BaseTrap handles the placement handshake, placement animation, owner
 * colour sync, trigger counting, reset and soft removal, and BaseBombTrap builds an explosion on
 * top of it. The master client hides a new trap and sends a buffered RpcTrapInitialised, which
 * records owner, position and rotation, clears same-spot traps and animates; every path ends in
 * CompletedPlacementAnimation, which reports success on the master. For a bomb, the first
 * RemoveTrap on the server queues a 0.1 s delayed Detonate. That RPC makes each client send a
 * DetonateAction holding a snapshot of nearby traps. Explode then runs DoDetonate once per reset,
 * destroying close traps on the server and hitting locally controlled characters on every client.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using DG.Tweening;

using com.lordelix.TIAD.statistics;

namespace com.lordelix.TIAD
{

    /* 
        BaseBombTrap - the base class for explosive traps such as bombs
            The trap maintains lists of nearby characters and traps - which must be maintained and kept in sync between clients
            In the event of an explosion all traps within range of the bomb and all characters within its area will be affected 
            by the explosion. 

            On explosion an action is sent to all clients to ensure they all cleanup correctly.
    
    */
    public class BaseBombTrap : ClearFloorTrap
    {
        /// <summary>
        /// Pooled by the server at the bomb model's position, and only while the game is in its
        /// in-game state.
        /// </summary>
        [SerializeField]
        protected GameObject explosion;              

        /// <summary>
        /// Spawned at the position of each trap the blast destroys.
        /// </summary>
        [SerializeField]
        protected GameObject trapExplosion;

        /// <summary>
        /// Supplies NearTraps, which is snapshotted into the detonate action, and
        /// ContainedCharacters, which receive the hit.
        /// </summary>
        [SerializeField]
        protected BombArea bombArea;

        [SerializeField]
        protected Transform bombModel;
        /// <summary>
        /// Set by Trigger and also streamed from the view's writer in OnPhotonSerializeView, so
        /// remote copies follow it.
        /// </summary>
        protected bool triggered;

        /// <summary>
        /// detonated is set by DoDetonate, explosionQueued covers the server's 0.1 s wait, and
        /// removed lets the later removal reach the base only once; OnResetTrap clears all three.
        /// </summary>
        protected bool detonated;
        protected bool explosionQueued;
        protected bool removed;
        
        /// <summary>
        /// Base fields (the colour) are written first, so reads must use the same order; subclasses
        /// append their own fields after calling this.
        /// </summary>
        public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            base.OnPhotonSerializeView(stream, info);
            if (stream.isWriting)
            {
                stream.SendNext(triggered);
            }
            else
            {
                triggered = (bool)stream.ReceiveNext();
            }
        }

        /// <summary>
        /// The base RPC raises the trigger count on all clients, while triggered is set here and
        /// reaches others through serialization.
        /// </summary>
        public override void Trigger()
        {
            base.Trigger();
            triggered = true;
        }

        /// <summary>
        /// The base only sends the reset RPC from the server, but these flags are cleared on
        /// whichever client calls this.
        /// </summary>
        public override void OnResetTrap()
        {
            base.OnResetTrap();
            explosionQueued = detonated = false;
            triggered = false;
            removed = false;
        }

        protected void Detonate()
        {
            if (GameController.Instance.IsReplayState())
                return;

            // Sent to all clients, the sender included, so each one records the detonation itself.
            photonView.RPC("RpcOnDetonate", PhotonTargets.All);
        }

        /* 
        RpcOnDetonate 

            Sends the traps near the bomb to each client as a persistent action so they can replicate the explosion on their side

        */
        [PunRPC]
        protected void RpcOnDetonate()
        {
            if (GameController.Instance.IsReplayState())
                return;

            // Copying NearTraps freezes the set of traps at this moment, so later changes to the
            // area's list do not alter the action.
            Actions.SendPersistentAction(new DetonateAction(this, new List<BaseTrap>(bombArea.NearTraps)));    
        }

        // intercept trap removal and trigger explosion
        public override void RemoveTrap (bool replaceFloor = false, bool animate = true)
        {
            // The first call on the server turns removal into an explosion; other clients do
            // nothing here. Trace: RemoveTrap queues, after 0.1 s Detonate runs, DoDetonate sets
            // detonated and clears explosionQueued, and the next RemoveTrap sets removed and hides
            // through the base. Calls made while the explosion is queued are ignored.
            if (!detonated && !explosionQueued) {
                if (this.isServer()) {
                    explosionQueued = true;
                    StartCoroutine(DelayedExplosion());
                }
            } else if (!removed && !explosionQueued) {
                removed = true;
                base.RemoveTrap(replaceFloor, animate);
            }
        }

        IEnumerator DelayedExplosion() {
            yield return new WaitForSeconds(0.1f);
            Detonate();
        }

        /// <summary>
        /// Looks up the trap by the view ID sent from DoDetonate and records its removal as a
        /// persistent action on each client.
        /// </summary>
        [PunRPC]
        public void RpcAddRemovalAction(int viewID)
        {
            var triggerTrap = PhotonView.Find(viewID).GetComponent<BaseTrap>();
            Actions.SendPersistentAction(new TrapRemoveAction(triggerTrap));       
        }


        /// <summary>
        /// Disarms the bomb by running the full reset, which clears the trigger and detonation
        /// flags.
        /// </summary>
        public override void DisableBomb()
        {
            OnResetTrap();
        }

        /// <summary>
        /// Runs on every client, but only the owner with game authority unlocks the achievement,
        /// and only when 4 or more traps were removed.
        /// </summary>
        [PunRPC]
        protected void RpcRecordBombKillCount(int count)
        {
            if (Owner != null && Owner.HasGameAuthority())
            {
                if (count >= 4)
                {
                    SteamStats.Instance.UnlockAchievement(SteamStats.AchievementType.DESTROY_TRAPS_WITH_BOMB);
                }
            }
        }

        /// <summary>
        /// Guarded by detonated, so repeated calls detonate only once until OnResetTrap clears the
        /// flag.
        /// </summary>
        public void Explode(List<BaseTrap> explodeTraps)
        {
            if(!detonated)
                DoDetonate(explodeTraps);
        }

        private void DoDetonate(List<BaseTrap> explodeTraps)
        { 
            detonated = true;
            // Clearing the queue flag sends the next RemoveTrap call down the removal branch
            // instead of queuing again.
            explosionQueued = false;
            // screenshake
            ExecuteEvents.Execute<ICameraEffectsHandler>(Camera.main.gameObject, null, (x,y)=>{ x.CameraShake(); });

            // the host/server spawns the main explosion effect
            if(this.isServer() && GameController.Instance.IsInGameState())
            {
                Vector3 pos = bombModel.position;
                NetworkedPoolSystem.PoolInstantiate(explosion, pos, explosion.transform.rotation);
            }

            // Only the server destroys traps; clients learn of each removal through the RPCs sent
            // below.
            if (this.isServer())
            {
                var trapsRemoved = 0;
                var center = transform.position;
                // Distances are measured in the horizontal plane: y is zeroed on both points. For
                // example, a trap offset (1.2, 0.5, 1.2) from the bomb gives about 1.697 and is
                // destroyed, while (1.3, 0, 1.3) gives about 1.84 and is kept.
                center.y = 0.0f;
                foreach(BaseTrap t in explodeTraps) {

                    if (t == null)
                        continue;

                    if (t.gameObject == null)
                        continue;

                    if (t.transform == null)
                        continue;

                    // Traps flagged immune to bombs are never counted or removed.
                    if (t.DontDestroy)
                        continue;

                    var pos = t.transform.position;
                    pos.y = 0.0f;
                    var distance = Vector3.Distance(pos, center);

                    if (t != null && t.gameObject != null && distance < 1.7f)
                    {
                        // In replay the removal action and the count are skipped, so trapsRemoved
                        // stays 0, but the trap is still destroyed below.
                        if(ReplaySystem.Instance.CurrentState != ReplaySystem.State.Replaying) {
                            photonView.RPC("RpcAddRemovalAction", PhotonTargets.All, t.GetComponent<PhotonView>().viewID);
                            ++trapsRemoved;
                        }
                        if(GameController.Instance.IsInGameState())
                        {
                             NetworkedPoolSystem.PoolInstantiate(trapExplosion, t.transform.position, trapExplosion.transform.rotation);
                        }
                        // Calls the target's own RemoveTrap with replaceFloor true and no
                        // animation; if the target is another bomb on the server, this queues its
                        // explosion and chains the blast.
                        ExecuteEvents.Execute<ITrapEventHandler>(t.gameObject, null, (x,y)=>{ x.RemoveTrap(true, false); });
                    }
                }
                // The kill count is reported once per detonation, after all traps are checked.
                if(ReplaySystem.Instance.CurrentState != ReplaySystem.State.Replaying) {
                    photonView.RPC("RpcRecordBombKillCount", PhotonTargets.All, trapsRemoved);
                }
            }
            // This block runs on every client, but only characters with game authority are hit, so
            // each client applies damage to its own characters.
            if(GameController.Instance.IsInGameState())
            {
            	foreach (var character in bombArea.ContainedCharacters) 
            	{
                    if (character.HasGameAuthority() && !character.Dead)
                    {
                        // Invincible characters are skipped entirely, with no hit event either.
                        if(character.IsInvincible)
                            continue;

                        // Unit vector from the bomb to the character; scaled by 6000 below, it
                        // pushes the body straight away from the blast.
                        Vector3 diff = character.transform.position - bombModel.position;
                        diff.Normalize();

                        // Shielded characters still get the hit event but no trap-owner credit,
                        // dismemberment or force.
                        if (!character.IsShielded)
                        {
                            ExecuteEvents.Execute<ICharacterSetLastTrapOwner>(character.gameObject, null, (x, y) => { x.SetLastTrapOwner(this); });
                        }

                        ExecuteEvents.Execute<ICharacterStateHandler>(character.gameObject, null, (x,y)=>{ x.OnLocalPlayerProjectileHit(true); });

                        if (!character.IsShielded)
                        {
                            ExecuteEvents.Execute<ICharacterDismemberHandler>(character.gameObject, null, (x,y)=>{ x.DismemberCharacter(); });
                            ExecuteEvents.Execute<ICharacterPhysicsHandler>(character.gameObject, null, (x,y)=>{ x.RequestApplyForce(diff * 6000.0f, character.transform.position); });
            			}
                    }
            	}
            }
        }
    }

    /* 
        BaseTrap - the base class for all traps
            this is a generic class and many child classes are intended to override it's functionality for their specific taste.

        TrapData trapData Scriptable object which encapsulates data for the trap.

    */
    public abstract class BaseTrap : Photon.PunBehaviour, ITrapEventHandler, IPunObservable
    {
        /// <summary>
        /// Resolved from the view ID in RpcTrapInitialised; PhotonView.Find can leave it null,
        /// which later checks allow for.
        /// </summary>
        public PhotonView Owner;
        /// <summary>
        /// Placement rotation and position from RpcTrapInitialised; OnTrapPlaced compares these
        /// rather than the live transform, which may be mid-animation.
        /// </summary>
        private Quaternion startingRotation;

        private Vector3 startingPosition;

        /// <summary>
        /// When false, other traps skip this one in the same-spot check in OnTrapPlaced.
        /// </summary>
        [SerializeField]
        [Tooltip("If this is set then other traps placed will not try to replace this other than by raycast.")]
        bool replacedByDistanceCheck = true;

        public Quaternion TrapRotation
        {
            get { return startingRotation; }
        }

        public Vector3 TrapPosition
        {
            get { return startingPosition; }
        }

        [SerializeField]
        protected TrapData trapData;

        public TrapDefines.TrapType TrapType
        {
            get { return trapData.type; }
        }

        [SerializeField]
        bool dontClearLava;

        [SerializeField]
        bool clearTrapIgnoreAngle;

        [SerializeField]
        bool immuneToBombs;

        public virtual bool DontDestroy
        {
            get { return immuneToBombs; }
        }

        public bool TrapStarted { get; private set; }

        [SerializeField]
        bool isWallTrap;

        /// <summary>
        /// -1 means the colour is not known yet; receivers ignore -1 so they do not overwrite a
        /// colour they already set.
        /// </summary>
        int serialisedTrapColour = -1;

        [SerializeField]
        protected MeshRenderer[] colourSwapMeshRenderers;

        [SerializeField]
        private Transform animateScaleTransformOverride;
        /// <summary>
        /// Holds only the renderers that SetTrapTempVisible(false) turned off, so showing again
        /// leaves renderers that were off before untouched.
        /// </summary>
        private List<Renderer> disabledRenderers = new List<Renderer>();

        /// <summary>
        /// -1 allows any number of triggers; see CanTrigger.
        /// </summary>
        [SerializeField]
        int timesToTrigger = 1;

        int triggerCount = 0;

        [SerializeField]
        private bool validForAIPathfinding;
        public bool ValidForAIPathfinding { get { return validForAIPathfinding; } }

        [SerializeField]
        private bool isFloorForAI;
        public bool IsFloorForAI { get { return isFloorForAI; } }

        protected virtual void SetTrapTempVisible(bool visible)
        {
            if (visible)
            {
                foreach (var renderer in disabledRenderers)
                {
                    if (renderer != null)
                    {
                        renderer.enabled = true;
                    }
                }
            }
            else
            {
                // Clearing first keeps renderers from an earlier hide from being re-enabled twice
                // or wrongly.
                disabledRenderers.Clear();
                var renderers = GetComponentsInChildren<Renderer>();
                foreach (var renderer in renderers)
                {
                    if (renderer.enabled)
                    {
                        renderer.enabled = false;
                        disabledRenderers.Add(renderer);
                    }
                }
            }
        }

        protected virtual void Start()
        {
            
            if (isWallTrap)
            {
                TrapCountModel.RegisterWallTrap();
            }

            // The master hides the trap until RpcTrapInitialised shows it again.
            if (PhotonNetwork.isMasterClient)
            {
                SetTrapTempVisible(false);
            }

            if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
            {
                // Re-init new players by sending all the data through a buffer
                // disables all logic until finished trap placement.
                photonView.RPC("RpcTrapInitialised", PhotonTargets.AllBufferedViaServer, Owner.viewID, transform.position, transform.rotation);
            }


        }

        protected virtual void OnDestroy()
        {

            if (isWallTrap)
            {
                TrapCountModel.DeregisterWallTrap();
            }

            // Every destroyed trap is reported to the placement model, wall traps also to the wall
            // count.
            TrapPlacementModel.TrapRemoved(this);
        }

       
        [PunRPC]
        public void RpcTrapInitialised(int viewID, Vector3 startingposition, Quaternion rotation)
        {
            // Order matters: the trap is shown, then owner, position and rotation are stored
            // before OnTrapPlaced uses TrapPosition and TrapRotation.
            SetTrapTempVisible(true);

            Owner = PhotonView.Find(viewID);
            startingRotation = rotation;
            startingPosition = startingposition;

            OnTrapPlaced();

            bool isLocalTrap = false;
            if (GameController.Instance != null)
            {
                isLocalTrap = Owner == GameController.Instance.GetComponent<PhotonView>();
            }

            // Animates only when the owner is known, has authority, placed a visible trap, or is
            // the local trap, and never in the level editor; otherwise it completes at once.
            if (Owner != null && (Owner.HasGameAuthority() || !trapData.Hidden || isLocalTrap) && !GameController.IsInLevelEditor)
            {
                PlacementAnimation();
            }
            else
            {
                CompletedPlacementAnimation();
            }

            if (Owner != null)
            {
                var playerCustomise = Owner.GetComponent<CharacterCustomise>();
                if (playerCustomise != null)
                {
                    serialisedTrapColour = playerCustomise.BodyColor;
                    // Colour taken from the owner's body colour; it is also serialized for clients
                    // that miss this call.
                    SetOwnerTrapColours(CustomisationOptions.Values.GetAccessoryColour(serialisedTrapColour));
                }
            }
        }

        /// <summary>
        /// Every early return still calls CompletedPlacementAnimation, so the master always hears
        /// that placement finished.
        /// </summary>
        protected void PlacementAnimation()
        {
            bool isLocalTrap = false;
            bool isChallengeMode = false;
            bool isEditing = false;
            bool isBuildMode = false;
            if (GameController.Instance != null)
            {
                isLocalTrap = Owner == GameController.Instance.GetComponent<PhotonView>();
                isChallengeMode = GameController.Instance.IsChallengeMode;
                isEditing = GameController.IsInLevelEditor;
                if (GameController.Instance.GetActiveState() == GameController.GameState.Build && isChallengeMode)
                {
                    isBuildMode = true;
                }
            }

            // Traps appearing in the first 3.5 s after a level load are placed without animation.
            if (Time.timeSinceLevelLoad < 3.5f)
            {
                CompletedPlacementAnimation();
                return;
            }

            if (isLocalTrap && isChallengeMode && isEditing) // don't animate local traps in challenge editing
            {
                CompletedPlacementAnimation();
                return;
            }

            if (isLocalTrap && isBuildMode)
            {
                CompletedPlacementAnimation();
                return;
            }

            if (trapData.Hidden && !isLocalTrap)
            {
                // wiggle animation to indicate that the other player has placed a trap

                if (GameController.IsLocalMultiplayer)
                {
                    CompletedPlacementAnimation();
                    return; // don't show the animation at all in local multiplayer
                }


                // Bounces 0.35 up and back for a total of 0.5 + 0.25 + 0.5 = 1.25 s, only hinting
                // where a hidden trap went.
                var start = transform.position;
                var peak = transform.position;
                peak.y += 0.35f;
                var sequence = DOTween.Sequence();
                sequence.Append(transform.DOMove(peak, 0.5f).SetEase(Ease.OutBounce));
                sequence.AppendInterval(0.25f);
                sequence.Append(transform.DOMove(start, 0.5f).SetEase(Ease.OutBounce));
                sequence.OnComplete(CompletedPlacementAnimation);
            }
            else
            {
                // falls into place 
                var startPosition = transform.position;
                var endPosition = startPosition;

                var ease = isLocalTrap ? Ease.OutBack : Ease.OutBounce;
                // Local traps get a random delay of 0 to 1.25 s, so several traps placed together
                // do not move in unison.
                var delay = isLocalTrap ? UnityEngine.Random.Range(0.0f, 1.25f) : 0.0f;
                if (isLocalTrap)
                {
                    // The trap is moved 20 units below its placed height and tweened back up to it
                    // over 0.85 s.
                    endPosition.y -= 20.0f;
                    transform.position = endPosition;
                    var sequence = DOTween.Sequence();
                    sequence.Append(transform.DOMoveY(startPosition.y, 0.85f).SetEase(ease).SetDelay(delay));
                    sequence.OnComplete(CompletedPlacementAnimation);
                }
                else
                {
                    // Other players' traps grow from 10% of their scale to full over 0.5 s; wall
                    // traps keep full x scale.
                    var target = animateScaleTransformOverride ? animateScaleTransformOverride : transform;
                    var originalScale = target.localScale;
                    var collapsedScale = originalScale * 0.1f;
                    if (trapData.TrapPlacement == TrapData.PlacementType.Walls)
                    {
                        collapsedScale.x = originalScale.x;
                    }
                    target.localScale = collapsedScale;
                    target.DOScale(originalScale, 0.5f).SetEase(ease).SetDelay(delay).OnComplete(CompletedPlacementAnimation);
                }
            }
        }

        /// <summary>
        /// Master-only, so the placement model hears of each trap once.
        /// </summary>
        private void CompletedPlacementAnimation()
        {
            if (PhotonNetwork.isMasterClient)
            {
                TrapPlacementModel.TrapSuccesfullyIntiailised(this);
            }
        }

        protected virtual void OnTrapPlaced()
        {
            bool isLocalTrap = false;
            if (GameController.Instance != null)
            {
                isLocalTrap = Owner == GameController.Instance.GetComponent<PhotonView>();
            }


            // Plays only for another player's trap that is visible to this client, and only
            // outside level editing and after the first 3.5 s.
            var showSound = Owner != null && !isLocalTrap && trapData.PlacementSound != null && (Owner.HasGameAuthority() || !trapData.Hidden || GameController.IsLocalMultiplayer) && !GameController.IsInLevelEditState && Time.timeSinceLevelLoad > 3.5f;

            if (showSound)
            {
                trapData.PlacementSound.PlayOneShotClip2D(0.5f);
            }

            if (Owner != null && Owner.HasGameAuthority() && GameController.StatsRecordingEnabled)
            {
                // Indexed by the trap type's integer value, so the array must have a slot for
                // every type.
                Statistics.GameStats.Traps.TrapsPlaced[(int)TrapType]++;
            }

            if (Owner != null)
            {
                PlayerScore playerScore = Owner.GetComponent<PlayerScore>();
                if (playerScore != null)
                {
                    playerScore.AddPlacedTrap(trapData.type);
                }
            }

            var placedPosition = transform.position;
            var placedRotation = transform.rotation;

            GameAnalytics.ReportTrapPlacement(trapData.type.ToString());

            // Finds traps placed at the same spot: closer than 0.01 and under 0.1 degrees apart
            // (any angle if clearTrapIgnoreAngle is set). Each match is hidden with animation,
            // except lava or water tiles when dontClearLava is set. Tagged objects without
            // BaseTrap are compared by their live transform.
            var traps = GameObject.FindGameObjectsWithTag(Tags.Trap);
            foreach (var another in traps)
            {
                var anotherPosition = another.transform.position;
                var anotherRotation = another.transform.rotation;

                var trap = another.GetComponent<BaseTrap>();
                if (trap != null) {
                    if(!trap.replacedByDistanceCheck) // some traps cannot be replaced by distance and need to use the raycast where this also returns true
                        continue;

                    anotherPosition = trap.TrapPosition;
                    anotherRotation = trap.TrapRotation;
                }

                if (another != gameObject)
                {
                    var dist = Vector3.Distance(placedPosition, anotherPosition);
                    
                    if (dist < 0.01f)
                    {                        
                        float angle = clearTrapIgnoreAngle ? 0.0f : Quaternion.Angle(placedRotation, anotherRotation);
                        if (angle < 0.1f)
                        {
                            if (dontClearLava)
                            {
                                var tile = another.GetComponentInChildren<TileIdentifier>();
                                if (tile != null && (tile.TileType == LevelGeneration.Tile.Lava || tile.TileType == LevelGeneration.Tile.Water))
                                {
                                    // Do not clear lava or water
                                    continue;
                                }
                            }

                            ExecuteEvents.Execute<ITrapEventHandler>(
                                another, null, (x, y) => { x.HideTrapForRemoval(true);  });
                        }
                    }
                }
            }
        }


        public virtual void Trigger()
        {
            // Sent to all clients so each keeps the same trigger count for CanTrigger.
            photonView.RPC("RpcIncrementTriggerCount", PhotonTargets.All);
        }

        [PunRPC]
        protected virtual void RpcIncrementTriggerCount()
        {
            ++triggerCount;
        }

        public virtual void UnTrigger()
        {
        }

        /// <summary>
        /// With timesToTrigger 1, one trigger makes the count 1 and blocks further triggers; -1
        /// always passes the count test, leaving InternalCanTrigger to decide.
        /// </summary>
        public bool CanTrigger()
        {
            return (triggerCount < timesToTrigger || timesToTrigger == -1) && InternalCanTrigger();
        }

        protected virtual bool InternalCanTrigger()
        {
            return true;
        }


        /// <summary>
        /// Only the server starts traps, via an RPC that runs TrapGameStart on all clients.
        /// </summary>
        public virtual void OnTrapGameStart()
        {
            if (this.isServer())
            {
                photonView.RPC("RpcTrapGameStart", PhotonTargets.All);
            }
        }

        [PunRPC]
        protected virtual void RpcTrapGameStart()
        {
            TrapGameStart();
        }

        protected virtual void TrapGameStart()
        {
            TrapStarted = true;
        }

        public virtual void OnResetTrap()
        {
            if (this.isServer())
            {
                photonView.RPC("RpcTrapReset", PhotonTargets.All);
            }
        }

        /// <summary>
        /// The null check keeps a reset that arrives for an object being torn down from touching
        /// it.
        /// </summary>
        [PunRPC]
        protected virtual void RpcTrapReset()
        {
            if (gameObject != null && transform != null)
            {
                TrapReset();
            }

        }

        protected virtual void TrapReset()
        {
            triggerCount = 0;
            TrapStarted = false;
           
        }

        /// <summary>
        /// The base ignores replaceFloor and only soft-hides the trap on all clients.
        /// </summary>
        public virtual void RemoveTrap(bool replaceFloor = false, bool animate = true)
        {
            photonView.RPC("RpcRemoveTrapSoft", PhotonTargets.All, animate);
        }

        public virtual void DestroyTrap()
        {
            if (gameObject != null)
            {
                PhotonNetwork.Destroy(gameObject.GetComponent<PhotonView>());
            }
        }

        [PunRPC]
        public virtual void RpcRemoveTrapSoft(bool animate)
        {
            HideTrapForRemoval(animate);
        }

        /// <summary>
        /// The trap is registered with TrapRemovalManager immediately, before the 0.2 s shrink
        /// finishes and deactivates it; wall traps shrink to (1, 0, 0), others to zero.
        /// </summary>
        public virtual void HideTrapForRemoval(bool animate)
        {
            if (animate)
            {
                Vector3 targetScale = trapData.TrapPlacement == TrapData.PlacementType.Walls ? new Vector3(1.0f, 0.0f, 0.0f) : Vector3.zero;
                transform.DOScale(targetScale, 0.2f).OnComplete(() => { gameObject.SetActive(false); });
            }
            else
            {
                gameObject.SetActive(false);
            }

            TrapRemovalManager.Instance.AddRemovedTrap(this);
        }

        public virtual void OnDisableTrap()
        {

        }

        public virtual void DisableBomb()
        {

        }

        public virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting)
            {
                stream.SendNext(serialisedTrapColour);
            }
            else
            {
                // The value is cast straight to int, so the writer must send serialisedTrapColour
                // as an int.
                int newColour = (int)stream.ReceiveNext();

                if (newColour != -1)
                {
                    serialisedTrapColour = newColour;   // this stops having to reserialise which would end up constantly looping
                    SetOwnerTrapColours(CustomisationOptions.Values.GetAccessoryColour(serialisedTrapColour));
                }
            }
        }

        protected virtual void SetOwnerTrapColours(Color mainColour)
        {
            foreach (MeshRenderer meshRenderer in colourSwapMeshRenderers)
            {
                meshRenderer.material.color = mainColour;
            }
        }

        /// <summary>
        /// Returns null by default, so callers must handle null as well as a list.
        /// </summary>
        public virtual List<Vector3> GetPathfindingNeighbourPositions()
        {
            return null;
        }

        public virtual void TrapAnimateOut()
        {
        }
    }
}
