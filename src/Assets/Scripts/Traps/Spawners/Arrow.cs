/*
 * Arrow projectile that plays a particle trail in flight. On a hit it stops the trail and network
 * sync, then either sticks into and pushes a character or falls, and finally shrinks and returns
 * to the pool through Detach.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
namespace com.lordelix.TIAD
{
    
    public class Arrow : BasicProjectile
    {
        [SerializeField] private ParticleSystem particleEffect;
	    protected override void ResetProjectile()
	    {
            base.ResetProjectile();
           
            // The emission is switched back on at every reset because a hit turns it off.
            if(particleEffect != null)
            {
                var emission = particleEffect.emission;
                emission.enabled = true;
                particleEffect.Play();
            }
	    }
        
	    protected override void OnHitGameObject(GameObject hitObject)
	    {
            networkTransform.enabled = false;
            if(particleEffect != null)
            {
                var emission = particleEffect.emission;
                emission.enabled = false;
            }
            
            // Unlike the saw, every character hit is parented and pushed, with forward times 3000
            // applied half a unit above the character's origin.
            if (hitObject != null && Tags.IsCharacter(hitObject))
            {
                
                localRigidbody.isKinematic = true;
                localRigidbody.useGravity = false;
                localCollider.enabled = false;
                transform.SetParent(hitObject.transform);
                
                Vector3 hitPos = hitObject.transform.position;
                hitPos.y += 0.5f;
                ExecuteEvents.Execute<ICharacterPhysicsHandler>(
                    hitObject,
                    null,
                    (x, y) => x.RequestApplyForce(this.transform.forward * 3000f, hitPos));
                StartCoroutine(DelayedHide(hitObject));   

                Vector3 lookTarget = hitObject.transform.position;
                lookTarget.y = transform.position.y;
                transform.LookAt(lookTarget);
                
            }
            else
            {
                // Any non-character hit, wall or not, lets the arrow fall under gravity before it
                // shrinks.
                localRigidbody.isKinematic = false;
                localRigidbody.useGravity = true;
                
                
                //hit either a wall or nothing, just disable
                transform.DOScale(0, 0.25f).SetDelay(0.5f).OnComplete(()=>
                {
                    Disable();
                });
            }
	    }
        
        private void Disable()
        {
            Detach();
        }
        
        /// <summary>
        /// After 0.1 seconds: a dead character or an object without CharacterMovement gets a
        /// 1.5-second shrink after 0.8 seconds, a living one 0.25 seconds, and a destroyed object
        /// is detached at once.
        /// </summary>
        private IEnumerator DelayedHide(GameObject hitObject)
        {
            yield return new WaitForSeconds(0.1f);

            if (hitObject != null)
            {
                CharacterMovement character = hitObject.GetComponent<CharacterMovement>();
                bool isDead = character ? character.Dead : true;

                if (isDead)
                {
                    transform.DOScale(0, 1.5f).SetDelay(0.8f).OnComplete(() =>
                    {
                        Disable();
                    });
                }
                else
                {
                    transform.DOScale(0, 0.25f).OnComplete(() =>
                    {
                        Disable();
                    });
                }
                
            }
            else
            {
                Disable();
            }
        }
	    
	  
    }
}
