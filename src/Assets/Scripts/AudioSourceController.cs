using System.Collections;
using UnityEngine;

namespace com.lordelix.TIAD
{
	/// <summary>
	/// Plays this object's AudioSource at its set volume, or fades it out and stops it.
	/// </summary>
	public class AudioSourceController : MonoBehaviour
	{
		private AudioSource source;
		private float volume;

		private void Awake()
		{
			source = GetComponent<AudioSource>();
			volume = source.volume;
		}

		public void Play()
		{
			StopAllCoroutines();
			source.volume = volume;
			source.Play();
		}

		public void FadeOut(float seconds)
		{
			StopAllCoroutines();
			StartCoroutine(Fade(seconds));
		}

		private IEnumerator Fade(float seconds)
		{
			float startVolume = source.volume;
			for (float time = 0f; time < seconds; time += Time.deltaTime)
			{
				source.volume = startVolume * (1f - time / seconds);
				yield return null;
			}
			source.Stop();
		}
	}
}
