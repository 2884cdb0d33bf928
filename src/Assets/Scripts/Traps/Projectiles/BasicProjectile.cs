/*
 * Pooled, network-synced projectile base. Fire resets the projectile here and, by RPC, on the
 * other clients: the reset restores its scale, gives it forward velocity and starts a lifetime
 * timer. For 0.125 seconds after a reset it sits on a no-collide layer, and for one second it
 * ignores any wall it spawned inside. The first collision while alive clears alive and runs the
 * hit path. That path plays audio, notifies a character that passes HasGameAuthority, and hands
 * the object to OnHitGameObject, which subclasses override and the base uses to deactivate. The
 * attached trap's view ID is streamed so clients share the owner.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.EventSystems;
using System.Collections.Generic;
namespace com.lordelix.TIAD
{
    public class BasicProjectile : PooledNetworkBehaviour, IPunObservable
    {
        protected Rigidbody localRigidbody;
		/// <summary>
		/// Set by each reset and cleared on the first handled collision; both the collision handler
		/// and the lifetime timer check it, so a hit projectile neither handles more collisions nor
		/// expires.
		/// </summary>
		protected bool alive;
        protected PhotonTransformView networkTransform;
        protected Collider localCollider;

        [SerializeField] protected float launchSpeed;
        [SerializeField] private AudioSourceController hitAudio;
        [SerializeField] private AudioSourceController fireAudio;
        /// <summary>
        /// When false, a hit still plays audio and reaches OnHitGameObject but sends no events to
        /// the character.
        /// </summary>
        [SerializeField] private bool killsOnHit = true;
        [SerializeField] private bool dismemberPlayers;
        [SerializeField] private float lifeTime = 5f;

        /// <summary>
        /// Colliders whose collisions are currently ignored; an entry leaves after one second, or
        /// the next reset restores and clears them all.
        /// </summary>
        private List<Collider> ignoredPhysicsObjects = new List<Collider>();
	    
        public PhotonView AttachedTrap;
 
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            // The trap travels as its view ID, with 0 written when there is no trap, and the
            // reader turns the ID back into a view.
            if (stream.isWriting)
            {
                stream.SendNext(AttachedTrap != null ? AttachedTrap.viewID : 0);
            }
            else
            {
                AttachedTrap = PhotonView.Find((int)stream.ReceiveNext());
            }
        }
        
 		private void IgnorePhysics(Collider ignoreTarget)
        {
            ignoredPhysicsObjects.Add(ignoreTarget);
            //force ignore as this is what we want
            Physics.IgnoreCollision(GetComponent<Collider>(), ignoreTarget, true);
		    StartCoroutine(UnsetIgnorePhysics(ignoreTarget));
        }
 
        /// <summary>
        /// Restores collision with the target after one second. The collider is enabled around the
        /// restore and then put back to its earlier enabled state, so a projectile disabled by a
        /// hit in the meantime stays disabled.
        /// </summary>
        private IEnumerator UnsetIgnorePhysics(Collider ignoreTarget)
        {
            yield return new WaitForSeconds(1);
            bool alreadyDisabled = !localCollider.enabled;
           localCollider.enabled = true;
            
            // A target destroyed in the meantime stays in the list; the next reset skips null
            // entries and then clears it.
            if(ignoreTarget != null)
            {
                ignoredPhysicsObjects.Remove(ignoreTarget);
                Physics.IgnoreCollision(GetComponent<Collider>(), ignoreTarget, false);
            }

            if (alreadyDisabled)
            {
                localCollider.enabled = false;
            }
        }

        /// <summary>
        /// Resets on this client first, then has every other client run the same reset through
        /// RpcResetProjectile.
        /// </summary>
        public virtual void Fire()
        {
            ResetProjectile();
            photonView.RPC("RpcResetProjectile", PhotonTargets.Others);
        }

        public virtual void LaunchedFromSpawner(RepeatedProjectileSpawner spawner)
        {
            //do whatever changes need to be made to thislaunched prijectile (e.g points for grabber)
        }
        
        /// <summary>
        /// Only a projectile still alive after lifeTime seconds (5 by default) expires; one that
        /// hit something before then is skipped.
        /// </summary>
        private IEnumerator DisableAfterTime()
        {
            yield return new WaitForSeconds(lifeTime);
            if (alive)
            {
                LifeTimeExpired();
            }
        }
        
        protected virtual void LifeTimeExpired()
        {
            gameObject.SetActive(false);
        }
        
        [PunRPC]
        protected void RpcResetProjectile()
        {
            ResetProjectile();
        }

        /// <summary>
        /// Components are looked up on the first reset and cached for later ones.
        /// </summary>
        protected virtual void ResetProjectile()
        {
            if (fireAudio)
            {
                fireAudio.Play();
            }

            if (localRigidbody == null)
            {
                localRigidbody = GetComponent<Rigidbody>();
            }

            if (networkTransform == null)
            {
                networkTransform = GetComponent<PhotonTransformView>();
            }

            if(localCollider == null)
            {
                localCollider = GetComponent<Collider>();
            }
            

             // Stops running tweens on this transform, such as a subclass's shrink-and-disable, so
             // they can't hide the reused projectile; the scale is then restored from its shrunken
             // value.
             DOTween.Kill(this.transform);
            
            //reset forward motion
            alive = true;
            transform.localScale = Vector3.one;
            localRigidbody.angularVelocity = Vector3.zero;
            // Velocity follows the current facing, so the projectile has to be oriented before
            // Fire.
            localRigidbody.velocity = transform.forward * launchSpeed;
            localRigidbody.useGravity = false;
            localRigidbody.isKinematic = false;
            
            
            //hack
            localCollider.enabled = true;
            
            //change the layer for this projectile so it doesnt collide with other projectiles
            gameObject.layer = LayerMask.NameToLayer(Layers.ProjectileNoCollide);
            
            //reenable colilder connection
            for (int i = 0; i < ignoredPhysicsObjects.Count; i++)
            {
                if (ignoredPhysicsObjects[i] != null)
                {
                    Physics.IgnoreCollision(localCollider, ignoredPhysicsObjects[i], false);
                }
            }
            ignoredPhysicsObjects.Clear();
            CheckPhysicsColliders();
            
            //enable the photon network so it updates position for other player
            if(networkTransform != null)
            {
                networkTransform.enabled = true;
            }
            
            
            StartCoroutine(DisableAfterTime());
        }
        
        /// <summary>
        /// Casts a 3-unit ray on the wall layer that starts 3 units behind the projectile and ends
        /// at its position, e.g. at (0,0,5) facing +z it covers (0,0,2) to (0,0,5). Each wall hit
        /// is ignored for one second so the projectile can leave it, then the return to the normal
        /// projectile layer is scheduled.
        /// </summary>
        protected virtual void CheckPhysicsColliders()
        {
            //use raycast to see if projectile has just spawned inside a wall
            int layerMask = Layers.GetLayerMask(Layers.Wall);
            var hits = Physics.RaycastAll(transform.position - (transform.forward * 3f), transform.forward, 3f, layerMask);

            for (int i = 0; i < hits.Length; i++)
            {
                IgnorePhysics(hits[i].collider);
            }
            StartCoroutine(EnableProjectileCollision());
        }
            
 
        /// <summary>
        /// 0.125 seconds after a reset, moves from the no-collide layer back to the normal
        /// projectile layer.
        /// </summary>
        private IEnumerator EnableProjectileCollision()
        {
            yield return new WaitForSeconds(0.125f);
            this.gameObject.layer = LayerMask.NameToLayer(Layers.Projectile);
        }
 
 		protected void OnCollisionEnter(Collision collision)
        {
 			// Only the first collision after a reset counts, unless a subclass sets alive again.
 			if (!alive)
            {
                return;
            }
            
			OnProjectileHit(collision);
        }
        
        protected virtual void OnProjectileHit(Collision collision)
        {
            alive = false;
			InitialHitGameObject(collision.gameObject);
            
        }

        private void InitialHitGameObject(GameObject hitObject)
		{
            if (hitAudio)
            {
                hitAudio.Play();
            }
            
            if (killsOnHit)
            {
                PhotonView photonView = hitObject.GetComponent<PhotonView>();
                if (photonView != null && photonView.HasGameAuthority())
                {
                    //only call this rpc if the hit object has the authority
                    //all authorities will handle disabling collisions
                    
                    //record the owner of the projectile if registered to a trap
                    if(AttachedTrap != null)
                    {
                        ExecuteEvents.Execute<ICharacterSetLastTrapOwner>(
                             hitObject,
                             null,
                             (x, y) => x.SetLastTrapOwner(AttachedTrap.GetComponent<BaseTrap>()) );
                    }
                
                    ExecuteEvents.Execute<ICharacterStateHandler>(
                        hitObject,
                        null,
                        (x, y) => x.OnLocalPlayerProjectileHit(isGrabbed: true));
                }
            }
            
            OnHitGameObject(hitObject);
		}

		protected virtual void OnHitGameObject(GameObject hitObject)
		{
            //provide the hit gameObject to the inherited class
			gameObject.SetActive(false);
		}
        
        /// <summary>
        /// Returns the projectile to the pool: re-enables a collider a hit may have turned off,
        /// moves it from whatever it stuck to under the pool root, then deactivates it.
        /// </summary>
        public void Detach()
        {
            localCollider.enabled = true;
            transform.SetParent(NetworkedPoolSystem.Instance.transform);
            gameObject.SetActive(false);
        }
    }
    
    
}
