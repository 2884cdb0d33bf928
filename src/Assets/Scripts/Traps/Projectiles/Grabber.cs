/*
 * Chain grabber launched from a grabber spawner and run as a state machine that clients keep in
 * step through RPCs. Firing flies straight at constant speed, ReturningToCharDrop tweens to the
 * character drop point, Returning tweens to the spawner's return point, and None plays the return
 * sound, hides the chain and deactivates. A character hit grabs the character, ignores its
 * collisions and, unless the grabber is a pusher, starts the drop journey. Grabbed players are
 * released when the state leaves ReturningToCharDrop, or for a pusher when it leaves Firing. The
 * chain line is redrawn each frame from chainEndTransform to the return point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;
using Vectrosity;
namespace com.lordelix.TIAD
{
    public class Grabber : BasicProjectile
    {
        
        private enum GrabberState
        {
            None,
            Firing,
            ReturningToCharDrop,
            Returning
        }
        
        /// <summary>
        /// Players grabbed on the current launch; cleared at each launch and checked so a player is
        /// not grabbed twice.
        /// </summary>
        private List<GameObject> grabbedPlayers = new List<GameObject>();
        /// <summary>
        /// Players whose collisions with this grabber are ignored; ResetCollisions restores them.
        /// </summary>
        private List<CharacterMovement> hitPlayersPhysics = new List<CharacterMovement>();

        /// <summary>
        /// Used with SetSpeedBased, so this is a speed in units per second, not a duration.
        /// </summary>
        [SerializeField] private float returnSpeed = 8;
        
        private Vector3 characterReturnPos;
        private Vector3 fullReturnPos;
        
        private VectorLine lineRendering;
        
        [SerializeField] private Color lineColour;
        [SerializeField] private Texture lineTexture;
        [SerializeField] private Transform chainEndTransform;
        
        [SerializeField] private AudioClip returnSound;
        [SerializeField] private bool isPusher; //for enemy characters who dont need to return to drop location
        [SerializeField] private Transform attachTransformOverride;
        [SerializeField] private Transform fallbackTransform;
        

        /// <summary>
        /// The override if one is assigned, otherwise this object's own transform; a pusher drops
        /// its players at this point.
        /// </summary>
        public Transform GetAttachTransform()
        {
            return attachTransformOverride ? attachTransformOverride : transform;
        }
        private GrabberState CurrentState
        {
            get
            {
                return currentState;
            }
            // Setting the current state again does nothing. OnEnterState runs before the field
            // changes, so inside it currentState is still the state being left.
            set
            {
                if (value != currentState)
                {
                    OnEnterState(value);
                    currentState = value;
                }
            }
        }
        
        private GrabberState currentState = GrabberState.None;

        private void OnEnterState(GrabberState state)
        {
            
            // Entering either return state stops the rigidbody so only the tween moves it.
            if (state == GrabberState.Returning || state == GrabberState.ReturningToCharDrop)
            {
                localRigidbody.velocity = Vector3.zero;
                localRigidbody.angularVelocity = Vector3.zero;
            }
            
            
            
            // Leaving the drop journey releases each grabbed player this client has game authority
            // over at the drop point.
            if(currentState == GrabberState.ReturningToCharDrop && grabbedPlayers.Count > 0 && !isPusher)
            {
                //if we've got a player and are returning to drop them home drop them off
                //ignore this for pushers who do something else
                foreach (GameObject player in grabbedPlayers)
                {
                    PhotonView photonView = player.GetPhotonView();
                    if (photonView.HasGameAuthority())
                    {
                        ExecuteEvents.Execute<ICharacterGrabHandler>(
                             player,
                             null,
                             (x, y) => x.GrabRelease(characterReturnPos));
                    }
                }
            }
            else if(currentState == GrabberState.Firing && grabbedPlayers.Count > 0 && isPusher)
            {
                // A pusher drops its players where the attach point is when Firing ends, rounded
                // to whole x and z, e.g. (3.4, 1, 7.6) becomes (3, 1, 8). If a wall lies on the
                // ray from the rounded fallback point to that spot, the fallback point is used
                // instead.
                Vector3 dropPoint = GetAttachTransform().position;
                dropPoint.x = Mathf.Round(dropPoint.x);
                dropPoint.z = Mathf.Round(dropPoint.z);
                
                Vector3 rayPoint = fallbackTransform.position;
                rayPoint.x = Mathf.Round(rayPoint.x);
                rayPoint.z = Mathf.Round(rayPoint.z);
                
                int layerMask = 1 << LayerMask.NameToLayer(Layers.Wall);
                RaycastHit hitPoint;
                hitPoint = new RaycastHit();
                
                Vector3 rayDir = dropPoint - rayPoint;
                
                
                if (Physics.Raycast(new Ray(rayPoint, rayDir), out hitPoint, rayDir.magnitude, layerMask))
                {
                    //hit a wall before point, use the fallback instead
                    dropPoint = rayPoint;
                }
                
                
                
                foreach (GameObject player in grabbedPlayers)
                {
                    
                    PhotonView photonView = player.GetPhotonView();
                    if (photonView.HasGameAuthority())
                    {
                        ExecuteEvents.Execute<ICharacterGrabHandler>(
                             player,
                             null,
                             (x, y) => x.GrabRelease(dropPoint));
                    }
                }
            }
            
            
            switch (state)
            {
                case GrabberState.Returning:
                    DOTween.Kill(localRigidbody);
                    // Coming back from the drop point uses a linear ease; a grabber that hit
                    // nothing turns back with a sine ease-in.
                    Ease easeType = currentState == GrabberState.ReturningToCharDrop ? Ease.Linear : Ease.InSine;
                    // The collider is a trigger on the way back, so it passes through objects
                    // while OnTriggerEnter still sees characters.
                    localCollider.isTrigger = true;
                    localRigidbody.DOMove(fullReturnPos, returnSpeed).SetEase(easeType).SetSpeedBased().OnComplete(() =>
                    {
                        CurrentState = GrabberState.None;
                    });
                    break;
                case GrabberState.ReturningToCharDrop:
                    DOTween.Kill(localRigidbody);
                    localCollider.isTrigger = true;
                    // Reaching the drop point moves the state to Returning, and that change
                    // releases the grabbed players.
                    localRigidbody.DOMove(characterReturnPos, returnSpeed).SetEase(Ease.InSine).SetSpeedBased().OnComplete(() =>
                    {
                        CurrentState = GrabberState.Returning;
                    });
                    break;
                case GrabberState.None:
                    //finished returning, can disable
                    AudioSource.PlayClipAtPoint(returnSound, this.transform.position);
                    lineRendering.active = false;
                    gameObject.SetActive(false);
                    break;
            }
        }
        
        /// <summary>
        /// The base clears alive and runs the hit path, including its killsOnHit events; setting
        /// alive again lets later collisions reach this class and keeps the lifetime timer live.
        /// </summary>
        protected override void OnProjectileHit(Collision collision)
        {
            base.OnProjectileHit(collision);
            //force this to be true we process all our physics in our own single file way
            alive = true;
        }
        
        protected virtual void OnTriggerEnter(Collider trigger)
        {
            // Only the trigger collider used on the drop journey reaches this; any collider under
            // a CharacterMovement counts as hitting that character.
            if (currentState == GrabberState.ReturningToCharDrop)
            {
                var objectMovement = trigger.gameObject.GetComponentInParent<CharacterMovement>();
                
                if (trigger.gameObject.GetComponentInParent<CharacterMovement>())
                {
                    OnHitGameObject(objectMovement.gameObject);
                }
            }
            
           
        }
        
		protected override void OnHitGameObject(GameObject hitObject)
		{
            //only interact nwhile going out
            if (currentState == GrabberState.Returning)
            {
                return;
            }
            
            if (hitObject != null && Tags.IsCharacter(hitObject))
            {
                //dont collidee with players on return to drop off journey
                if (this.grabbedPlayers.Contains(hitObject))
                {
                    return;
                }

                //if we are a pusher dont hit again when we return to drop
                if (isPusher && currentState == GrabberState.ReturningToCharDrop)
                {
                    return;
                }

                // An invincible or already grabbed character changes nothing, so the grabber keeps
                // its state; a shielded one is knocked back instead of grabbed but still loses
                // collision with the grabber and sends it to the drop point.
                bool applyGrab = true;
                bool applyReturn = true;
                bool applyDrop = true;
                
                CharacterMovement characterMovement = hitObject.GetComponent<CharacterMovement>();
                if (characterMovement != null)
                {
                    
                    if (characterMovement.IsInvincible || characterMovement.IsGrabbed)
                    {
                        applyGrab = false;
                        applyReturn = false;
                        applyDrop = false;
                    }
                    
                    if (characterMovement.IsShielded)
                    {
                        //player has a shield so trigger that and dont grab
                        applyGrab = false;
                        
                        ExecuteEvents.Execute<ICharacterStateHandler>(
                            hitObject,
                            null,
                            (x, y) => x.OnLocalPlayerProjectileHit(isGrabbed: true)); //grabbed means knockback
                    }
                }
                
                if (applyGrab)
                {
                    this.grabbedPlayers.Add(hitObject);
                    
                    // Only the client with game authority over the character sends it the grab,
                    // passing this grabber's view ID.
                    if(characterMovement.HasGameAuthority())
                    {
                        ExecuteEvents.Execute<ICharacterGrabHandler>(
                            hitObject,
                            null,
                            (x, y) => x.SetGrabbed(this.photonView.viewID));
                    }
                    
                    //record the owner of the projectile if registered to a trap
                    if(AttachedTrap != null)
                    {
                        ExecuteEvents.Execute<ICharacterSetLastTrapOwner>(
                             hitObject,
                             null,
                             (x, y) => x.SetLastTrapOwner(AttachedTrap.GetComponent<BaseTrap>()) );
                    }
                }
                if (applyDrop) { DisableCollision(characterMovement); }
                if(applyReturn && !isPusher)
                {
                    // Other clients get the state change by RPC while this client enters it
                    // directly.
                    photonView.RPC("RpcReturnToDropState", PhotonTargets.Others);
                    CurrentState = GrabberState.ReturningToCharDrop;
                }
            }
            else
            {
                // A non-character hit while Firing skips the drop point and goes straight home; in
                // other states it is ignored.
                if(this.CurrentState == GrabberState.Firing)
                {
                    //hit not a character, just grab and run home instead!
                    CurrentState = GrabberState.Returning;
                }
            }
		}
        
        [PunRPC]
        private void RpcReturnToDropState()
        {
            // Only a grabber still Firing switches, so a late RPC can't send a returning grabber
            // back to the drop point.
            if(this.CurrentState == GrabberState.Firing)
            {
                CurrentState = GrabberState.ReturningToCharDrop;
            }
        }
        
        private void DisableCollision(CharacterMovement player)
        {
            // Each player is added at most once, so ResetCollisions restores each ignored pair
            // once.
            if (hitPlayersPhysics.Contains(player))
            {
                return;
            }
            
            Physics.IgnoreCollision(player.GetCollider(), GetComponent<Collider>(), true);
            hitPlayersPhysics.Add(player);
        }
        
        /// <summary>
        /// After restoring and clearing the old pairs, collisions are ignored again with every
        /// player this client lacks game authority over, so on each client the grabber collides
        /// only with players it has authority over.
        /// </summary>
        private void ResetCollisions()
        {
            foreach (CharacterMovement player in hitPlayersPhysics)
            {
                if (player != null)
                {
                    Physics.IgnoreCollision(player.GetCollider(), GetComponent<Collider>(), false);
                }
            }
            
            hitPlayersPhysics.Clear();
            foreach (GameObject player in PlayerHelper.GetPlayers())
            {
                CharacterMovement playerMovement = player.GetComponent<CharacterMovement>();
                if (!playerMovement.HasGameAuthority())
                {
                    DisableCollision(playerMovement);
                }
            }
        }

        private void Disable()
        {
            localCollider.enabled = true;
            transform.SetParent(NetworkedPoolSystem.Instance.transform);
            gameObject.SetActive(false);
        }
        
        private void Update()
        {
            // While Firing, spin is zeroed and forward velocity reapplied every frame, keeping the
            // grabber flying straight at launchSpeed.
            if (this.CurrentState == GrabberState.Firing)
            {
                this.localRigidbody.angularVelocity = Vector3.zero;
                localRigidbody.velocity = transform.forward * launchSpeed;
            }

            if (lineRendering != null)
            {
                //update the line render
                lineRendering.points3[0] = chainEndTransform.position;
                lineRendering.points3[1] = fullReturnPos;
                
                lineRendering.Draw3D();
            }
        }
        
        public override void LaunchedFromSpawner(RepeatedProjectileSpawner spawner)
        {
            // Sent to all clients, this one included, with the spawner's view ID so each client
            // reads the same drop and return points.
            photonView.RPC("RpcGrabberLaunchedFromSpawner", PhotonTargets.All, spawner.photonView.viewID);
        }

        [PunRPC]
        private void RpcGrabberLaunchedFromSpawner(int viewID)
        {
             PhotonView photonView = PhotonView.Find(viewID);
            // The found view has to carry a GrabberSpawner.
            GrabberSpawner grabberSpawner = photonView.GetComponent<GrabberSpawner>();
            
            fullReturnPos = grabberSpawner.GrabberReturnPosition.position;
            characterReturnPos = grabberSpawner.CharacterDropPosition.position;
            
            // Starts a new outward flight: state Firing, no grabbed players and a solid collider.
            CurrentState = GrabberState.Firing;
            grabbedPlayers.Clear();
            localCollider.isTrigger = false;
            
            // The chain line is created once with width 10 and reused on later launches.
            if(lineRendering == null)
            {
                List<Vector3> points = new List<Vector3>();
                
                points.Add(chainEndTransform.position);
                points.Add(fullReturnPos);
                lineRendering = new VectorLine("Grabber Line", points, lineTexture, 10f); 
                
               
                
                lineRendering.textureScale = 1f;
            }
            else
            {
                lineRendering.active = true;

                lineRendering.points3[0] = chainEndTransform.position;
                lineRendering.points3[1] = fullReturnPos;
                
                lineRendering.Draw3D();
            }
        }

        protected override void ResetProjectile()
	    {
            // Collisions and rigidbody constraints are set before the base reset gives the grabber
            // its forward velocity.
            ResetCollisions();
            SetConstraints();
            base.ResetProjectile();
	    }

        //rotate the constraints based on the angle
        private void SetConstraints()
        {
            if(localRigidbody == null)
            {
                localRigidbody = GetComponent<Rigidbody>();
            }
            
            // The absolute dot with world right tells whether the grabber faces along x: facing
            // (1,0,0) gives 1, so Y and Z positions freeze, while (0,0,1) gives 0 and freezes X
            // and Y, as does a 45-degree heading at about 0.71. All rotation is frozen in each
            // case.
            float dot = Mathf.Abs(Vector3.Dot(transform.forward, Vector3.right));
            
            if(dot > 0.99f)
            {
                //flying straight on the x access
                localRigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezePositionY;
            }
            else
            {
                localRigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionX;
            }
        }
        
        /// <summary>
        /// Instead of deactivating, a grabber still Firing when its lifetime ends turns back to the
        /// drop point; in other states nothing happens.
        /// </summary>
        protected override void LifeTimeExpired()
        {
            if (CurrentState == GrabberState.Firing)
            {
                CurrentState = GrabberState.ReturningToCharDrop;
            }
        }
    }
}
