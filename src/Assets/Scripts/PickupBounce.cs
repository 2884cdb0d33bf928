/*
 * Animates a pickup each frame by bobbing its local position on a sine wave around its starting
 * point and spinning it about local Z. The motion stops on collection and resumes on reset.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
	public class PickupBounce : MonoBehaviour, IPickupHandler, IPickupResetHandler
	{
		[SerializeField]
		private float bobMagnitude;
		[SerializeField]
		private float bobFrequency;
		[SerializeField]
		private float spinSpeed;

		private Vector3 startingPosition;
		private Transform localTransform;

		private float time;
		private bool notCollected = true;

		// Use this for initialization
		private void Start()
		{
			// A random phase of up to one second, so pickups don't bob in step.
			time = Random.Range(0f, 1f);
			localTransform = transform;
			startingPosition = transform.localPosition;
		}

		private void OnEnable()
		{
			// OnEnable runs before Start on first activation, so the transform is cached here too.
			if (localTransform == null)
			{
				localTransform = transform;
			}

			notCollected = true;
			time = Random.Range(0f, 1f);
			localTransform.Rotate(new Vector3(0, 0, Random.Range(0f, 360f)));
		}

		// Update is called once per frame
		private void Update()
		{
			if (notCollected)
			{
				time += Time.deltaTime;

				Vector3 position = startingPosition;
				// With bobFrequency 2 and bobMagnitude 0.1, time 0.785 gives sin(1.57) ≈ 1,
				// raising the pickup by 0.1.
				position.y += Mathf.Sin(time * bobFrequency) * bobMagnitude;

				localTransform.localPosition = position;

				localTransform.Rotate(new Vector3(0, 0, spinSpeed * Time.deltaTime));
			}
		}

		public void OnCollected(GameObject collector)
		{
			notCollected = false;
		}

		public void OnResetPickup()
		{
			notCollected = true;
		}
	}
}
