using System;
using System.Collections;
using UnityEngine;

namespace com.lordelix.TIAD
{
	/// <summary>
	/// The music: one looping clip per theme on this object's AudioSource, at the user's music volume; the playing theme
	/// fades out before the next one starts.
	/// </summary>
	public class MusicController : MonoBehaviour
	{
		public enum MusicThemes
		{
			None,
			Building,
			Game,
			Challenge,
			Replay,
			EndGame,
			LevelEditor
		}

		[Serializable]
		public class ThemeClip
		{
			public MusicThemes theme;
			public AudioClip clip;
		}

		private static MusicController instance;

		public static MusicController Instance
		{
			get { return instance; }
		}

		[SerializeField]
		private ThemeClip[] themes;

		[SerializeField]
		private float defaultFadeTime = 1f;

		private AudioSource source;
		private MusicThemes currentTheme = MusicThemes.None;

		private void Awake()
		{
			instance = this;
			source = GetComponent<AudioSource>();
		}

		/// <summary>
		/// fadeTime: seconds to fade out the playing theme, negative for the default; restart: start the theme again
		/// even when it is already playing.
		/// </summary>
		public static void PlayTheme(MusicThemes theme, float fadeTime = -1f, bool restart = false)
		{
			if (instance == null || (theme == instance.currentTheme && !restart))
			{
				return;
			}
			Debug.Log("Music: " + theme);
			instance.currentTheme = theme;
			instance.StopAllCoroutines();
			instance.StartCoroutine(instance.ChangeTheme(theme, fadeTime < 0f ? instance.defaultFadeTime : fadeTime));
		}

		public void IncreasePitch(float amount)
		{
			source.pitch += amount;
		}

		private IEnumerator ChangeTheme(MusicThemes theme, float fadeTime)
		{
			float startVolume = source.volume;
			for (float time = 0f; time < fadeTime && source.isPlaying; time += Time.unscaledDeltaTime)
			{
				source.volume = startVolume * (1f - time / fadeTime);
				yield return null;
			}
			source.Stop();
			source.clip = null;
			foreach (ThemeClip themeClip in themes)
			{
				if (themeClip.theme == theme)
				{
					source.clip = themeClip.clip;
				}
			}
			if (source.clip != null)
			{
				source.volume = Config.User.Audio.MusicVolume;
				source.pitch = 1f;
				source.loop = true;
				source.Play();
			}
		}
	}
}
