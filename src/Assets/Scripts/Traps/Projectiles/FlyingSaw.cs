/*
 * Spinning saw projectile that replaces the hit step: it stops network position sync and its spin,
 * then either sticks to the character it hit or drops or freezes elsewhere, and in each case
 * shrinks and goes back to the pool.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
namespace com.lordelix.TIAD
{
    public class FlyingSaw : BasicProjectile
    {
	    [SerializeField] private RotationScript rotation;
	    
	    /// <summary>
	    /// Turns the spin back on each time the saw comes out of the pool, because a hit turns it
	    /// off.
	    /// </summary>
	    protected void OnEnable()
	    {
		    rotation.enabled = true;
	    }
	    
	    protected override void OnHitGameObject(GameObject hitObject)
	    {
            networkTransform.enabled = false;
            rotation.enabled = false;
            
            if (hitObject != null && Tags.IsCharacter(hitObject))
            {
                // An invincible character gets no parenting and no push, but the saw is still
                // frozen in place and hidden.
                bool applyForce = true;
                
                CharacterMovement characterMovement = hitObject.GetComponent<CharacterMovement>();
                if (characterMovement != null && characterMovement.IsInvincible)
                {
                    applyForce = false;
                }
                
                
                localRigidbody.isKinematic = true;
                localRigidbody.useGravity = false;
                localCollider.enabled = false;
                if(applyForce)
                {
                    transform.SetParent(hitObject.transform);
                
                    // The push is forward times 3000, applied half a unit above the character's
                    // origin.
                    Vector3 hitPos = hitObject.transform.position;
                    hitPos.y += 0.5f;
                    ExecuteEvents.Execute<ICharacterPhysicsHandler>(
                        hitObject,
                        null,
                        (x, y) => x.RequestApplyForce(this.transform.forward * 3000f, hitPos));
                }
                StartCoroutine(DelayedHide(hitObject));   
                
                // The look target takes the saw's own height, so the saw only turns about the
                // vertical axis to face the character.
                Vector3 lookTarget = hitObject.transform.position;
                lookTarget.y = transform.position.y;
                transform.LookAt(lookTarget);
                
            }
            else
            {
                //if we hit a wall we freeze, otherwise let it drop
                if(hitObject == null || !hitObject.layer.Equals(LayerMask.NameToLayer(Layers.Wall)))
                {
                    localRigidbody.isKinematic = false;
                    localRigidbody.useGravity = true;
                }
                else
                {
                    localRigidbody.isKinematic = true;
                }
                
                
                //hit either a wall or nothing, just disable
                transform.DOScale(0, 0.25f).SetDelay(0.5f).OnComplete(()=>
                {
                    Disable();
                });
            }
	    }
        
        private void Disable()
        {
            localCollider.enabled = true;
            transform.SetParent(NetworkedPoolSystem.Instance.transform);
            gameObject.SetActive(false);
        }
        
        /// <summary>
        /// 0.1 seconds after a character hit: a dead character, or an object without
        /// CharacterMovement, gets a 1.5-second shrink after a 0.8-second delay; a living one gets
        /// a 0.25-second shrink; a destroyed object is disabled at once.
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
