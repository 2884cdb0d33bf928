/*
 * Liquid trigger that plays one reused splash particle instance where a character or limb body
 * enters. Entering hats are instead told they hit liquid through OnHitLiquid, which receives this
 * object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
	public class SplashTrigger : MonoBehaviour
	{
    [SerializeField]
		private ParticleSystem splashParticlePrefab;

		private ParticleSystem splashParticleInstance;

    private void Start()
    {
      // There is one instance per trigger, so a new splash moves and restarts any splash still
      // playing.
      splashParticleInstance = GameObject.Instantiate(splashParticlePrefab);
      splashParticleInstance.transform.SetParent(transform);
    }

    private void OnTriggerEnter(Collider other)
    {
      if(other.attachedRigidbody != null)
      {
        if(Tags.IsCharacter(other.attachedRigidbody.gameObject) || Tags.IsLimb(other.attachedRigidbody.gameObject))
        {
          splashParticleInstance.transform.position = other.attachedRigidbody.gameObject.transform.position;
			    splashParticleInstance.Play();
			    // Also asks any IEffectEventHandler on the splash object to play its effect.
			    ExecuteEvents.Execute<IEffectEventHandler>(splashParticleInstance.gameObject, null, (x, y) => x.PlayEffect());
        }
        else if(Tags.IsHat(other.attachedRigidbody.gameObject))
        {
          ExecuteEvents.Execute<IHatEventsHandler>(other.attachedRigidbody.gameObject, null, (x, y) => x.OnHitLiquid(gameObject));
        }
      }
    }
  }
}
