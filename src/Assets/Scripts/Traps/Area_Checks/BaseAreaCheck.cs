/*
 * Shared base for placement checks that colour a placement preview as valid or invalid. On Start
 * it finds the main renderer and an optional box renderer on the first child. It also finds a
 * parent BuildPlacementObject, takes the player colour from it and registers with it, then runs a
 * first check. PerformCheck runs the subclass test and recolours the renderers.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
	public abstract class BaseAreaCheck : MonoBehaviour, IAreaCheckEventHandler
	{
		private MeshRenderer mainRenderer;
		private MeshRenderer boxRenderer;

		[SerializeField]
		private Material okMaterial;
		[SerializeField]
		private Material failMaterial;
		[SerializeField]
		private Material okBoxMaterial;
		[SerializeField]
		private Material failBoxMaterial;
		private Color playerColour;

		protected virtual void Start()
		{
			mainRenderer = GetComponent<MeshRenderer>();
			if (transform.childCount > 0)
			{
				boxRenderer = transform.GetChild(0).GetComponent<MeshRenderer>();
			}

			BuildPlacementObject build = GetComponentInParent<BuildPlacementObject>();

			if (build != null)
			{
				playerColour = build.PlayerColour;
				build.RegisterAreaCheck(this);
			}

			PerformCheck();
		}

		protected void SetValidPosition(bool valid)
		{
			mainRenderer.material = valid ? okMaterial : failMaterial;
			if (boxRenderer != null)
			{
				// In local multiplayer the box shows the player colour at 0.4 alpha whatever the
				// result, instead of the ok or fail box materials.
				if (GameController.IsLocalMultiplayer)
				{
					Color m = playerColour;
					m.a = 0.4f;
					boxRenderer.material.color = m;
					boxRenderer.material.SetColor("_EmissionColor", m);
				}
				else
				{
					boxRenderer.material = valid ? okBoxMaterial : failBoxMaterial;
				}
			}
		}
		public bool PerformCheck()
		{
			bool valid = InternalPerformCheck();
			SetValidPosition(valid);
			return valid;
		}

		public abstract bool InternalPerformCheck();

	}

}
