using UnityEngine;

namespace com.lordelix.TIAD
{
	/// <summary>
	/// Marks the active audio listener, so that sounds can measure their distance to it.
	/// </summary>
	public class AudioListenerManager : MonoBehaviour
	{
		public static AudioListenerManager Instance { get; private set; }

		public static Transform TransformInstance { get; private set; }

		private void OnEnable()
		{
			Instance = this;
			TransformInstance = transform;
		}
	}
}
