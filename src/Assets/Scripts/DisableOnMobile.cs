using UnityEngine;

/// <summary>
/// Used to disable or destory an attached component if we are running on a mobile platform
/// </summary>
namespace com.lordelix.TIAD
{
	public class DisableOnMobile : MonoBehaviour
	{
		[SerializeField]
		private Behaviour componentTarget;
		[SerializeField]
		private bool destroy;

		// Use this for initialization
		private void Start()
		{
			// Runs once in Start. Disabling lets the component be turned on again later;
			// destroying removes it.
			if (Application.isMobilePlatform && componentTarget != null)
			{
				if (destroy)
				{
					Destroy(componentTarget);
				}
				else
				{
					componentTarget.enabled = false;
				}
			}
		}
	}
}
