using UnityEngine;

namespace com.lordelix.TIAD
{
	public class SoundscapeSource : MonoBehaviour
	{
		[SerializeField]
		private SoundscapeManager.SoundScape soundscape;

		private Transform localTransform;
		
		private void Start()
		{
			localTransform = transform;
		}

		/// <summary>
		/// If an instance of the sound manager is available to modify, then update the soundscape of this
		/// particular type with this instance distance to the audio listener.
		/// </summary>
		public void Update() {
			if (AudioListenerManager.Instance != null && SoundscapeManager.Instance != null) {
				float distance = Vector3.Distance(localTransform.position, AudioListenerManager.TransformInstance.position);
				SoundscapeManager.UpdateDistance(soundscape, distance);
			}
		}
	}
}
