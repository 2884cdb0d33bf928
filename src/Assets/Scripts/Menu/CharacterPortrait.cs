/*
 * Renders one player's customised character model into a RenderTexture for use as a portrait.
 * ApplyCustomisations copies the hat mesh and colours from a CharacterCustomise. StartRendering
 * resets the eyes and torch, activates the object and points its camera at a new texture, and
 * StopRendering destroys that texture and deactivates the object again. While the object is
 * active, a coroutine fires random eye animations. The kill, respawn and score-screen calls switch
 * eye triggers and the torch's particles and scale.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace com.lordelix.TIAD
{
	public class CharacterPortrait : MonoBehaviour
	{
		[SerializeField]
		private Camera camera;

		[SerializeField]
		private MenuCameraWobble cameraWobble;

		[SerializeField]
		private Renderer[] hatRenderers;

		[SerializeField]
		private Renderer[] bodyRenders;

		[SerializeField]
		private Renderer[] legRenderers;

		[SerializeField]
		private Renderer[] skinRenderers;

		[SerializeField]
		private MeshFilter hatMesh;

		private RenderTexture renderTexture;

		[SerializeField]
		private Animator eyeAnimator;

		[SerializeField]
		private ParticleSystem torchParticle;

		[SerializeField]
		private Transform torchMesh;

		private Vector3 startingTorchMeshScale;

		private GameObject attachedPlayer;

		public GameObject AttachedPlayer
		{
			get
			{
				return attachedPlayer;
			}
		}

		private void Start()
		{
			// The object switches itself off at startup, so the portrait stays idle and counts as
			// free to the pool until StartRendering activates it.
			base.gameObject.SetActive(false);
			camera.enabled = false;
			// The torch's scale is captured once here, so OnPlayerRespawn can restore it after
			// KilledTrigger or DisableTorchScoreScreen shrinks it to zero.
			startingTorchMeshScale = torchMesh.localScale;
		}

		private void OnEnable()
		{
			// Coroutines stop when the object is deactivated, so the eye loop is restarted on
			// every activation.
			StartCoroutine(AnimationLoop());
		}

		private IEnumerator AnimationLoop()
		{
			while (true)
			{
				yield return new WaitForSeconds(UnityEngine.Random.Range(4f, 10f));
				// After each 4 to 10 second wait, a roll above 0.9 (about one in ten) fires "Eye
				// Strain"; any other roll fires "Blink".
				eyeAnimator.SetTrigger((!(UnityEngine.Random.Range(0f, 1f) > 0.9f)) ? "Blink" : "Eye Strain");
			}
		}

		public void ApplyCustomisations(CharacterCustomise customise)
		{
			attachedPlayer = customise.gameObject;
			HatData hat = HatDefines.GetDefines().GetHat(customise.HatType);
			if (hatMesh != null && hat != null)
			{
				hatMesh.mesh = hat.hatMesh;
			}
			foreach (Renderer renderer in hatRenderers)
			{
				// A hat with a detail texture needs a second material slot for its detail colour,
				// and a clone of slot 0 is added if that slot is missing. For any other hat, an
				// existing second slot is destroyed and removed.
				if (hat != null && hat.hasDetailTexture)
				{
					if (renderer.materials.Length < 2)
					{
						renderer.materials = new Material[2]
						{
							renderer.materials[0],
							new Material(renderer.materials[0])
						};
					}
					renderer.materials[1].color = CustomisationOptions.Values.GetAccessoryColour(customise.HatDetailColor);
				}
				else if (renderer.materials.Length > 1)
				{
					UnityEngine.Object.Destroy(renderer.materials[1]);
					renderer.materials = new Material[1]
					{
						renderer.materials[0]
					};
				}
				// renderer.material is slot 0, so the main hat colour is set whether or not a
				// detail slot exists.
				renderer.material.color = CustomisationOptions.Values.GetAccessoryColour(customise.HatColor);
			}
			foreach (Renderer renderer in bodyRenders)
			{
				renderer.material.color = CustomisationOptions.Values.GetAccessoryColour(customise.BodyColor);
			}
			foreach (Renderer renderer in legRenderers)
			{
				renderer.material.color = CustomisationOptions.Values.GetAccessoryColour(customise.LegColor);
			}
			foreach (Renderer renderer in skinRenderers)
			{
				renderer.material.color = CustomisationOptions.Values.GetSkinColour(customise.SkinColor);
			}
		}

		public RenderTexture StartRendering(int width = 256, int height = 512)
		{
			// A reused portrait is reset first, so it does not keep the killed eyes or the hidden
			// torch from its last use.
			OnPlayerRespawn();
			renderTexture = new RenderTexture(width, height, 24);
			renderTexture.antiAliasing = 4;
			renderTexture.filterMode = FilterMode.Trilinear;
			base.gameObject.SetActive(true);
			camera.enabled = true;
			camera.targetTexture = renderTexture;
			return renderTexture;
		}

		public RenderTexture GetExistingRenderTexture()
		{
			return renderTexture;
		}

		public void StopRendering()
		{
			camera.targetTexture = null;
			camera.enabled = false;
			// This destroys the texture that StartRendering returned, so callers must stop using
			// it after this call.
			UnityEngine.Object.DestroyImmediate(renderTexture);
			base.gameObject.SetActive(false);
			// Clearing the player together with deactivation stops
			// GetAvailablePortraitForCharacter from matching this portrait.
			attachedPlayer = null;
		}

		public void OnPlayerKilled()
		{
			cameraWobble.CameraShake();
			StartCoroutine(KilledTrigger());
			ParticleSystem.EmissionModule emission = torchParticle.emission;
			emission.enabled = false;
		}

		private IEnumerator KilledTrigger()
		{
			// The eye trigger and torch shrink happen 0.15 s after the camera shake and the
			// emission stop.
			yield return new WaitForSeconds(0.15f);
			eyeAnimator.SetTrigger("Killed");
			torchMesh.DOScale(Vector3.zero, 0.2f);
		}

		public void OnPlayerRespawn()
		{
			// The animator may not be initialised yet, as on the first StartRendering call after
			// the object has been inactive, so the trigger is skipped then.
			if (eyeAnimator.isInitialized)
			{
				eyeAnimator.SetTrigger("Respawn");
			}
			ParticleSystem.EmissionModule emission = torchParticle.emission;
			emission.enabled = true;
			torchMesh.localScale = startingTorchMeshScale;
		}

		public void DisableTorchScoreScreen()
		{
			eyeAnimator.SetTrigger("Killed");
			ParticleSystem.EmissionModule emission = torchParticle.emission;
			emission.enabled = false;
			// Killing the tweens that target the torch stops a running DOScale from KilledTrigger
			// from overwriting the zero scale.
			DOTween.Kill(torchMesh);
			torchMesh.localScale = Vector3.zero;
		}
	}
}
