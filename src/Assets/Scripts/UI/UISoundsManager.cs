using System;
using UnityEngine;

namespace com.lordelix.TIAD
{
	public class UISoundsManager : MonoBehaviour
	{
		/// <summary>
		/// The active UI sounds manager
		/// </summary>
		private static UISoundsManager instance;

		public static UISoundsManager Instance
		{
			get
			{
				return instance;
			}
		}
		
		public enum SoundType
		{
			ReadyUp,
			ReadyDown,
			SelectTrap
		}

		[Serializable]
		public class SoundConfiguration
		{
			public SoundType type;

			public AudioSource sound;
		}

		/// <summary>
		/// Associate sounds for the various UI actions, such as the ready up button
		/// </summary>
		[SerializeField]
		private SoundConfiguration[] configuredSounds;

		/// <summary>
		/// Sets the static instance to this scripts object reference
		/// </summary>
		public void Start()
		{
			instance = this;
		}

		/// <summary>
		/// Play the sound associated with the configured sounds for a UI click
		/// </summary>
		/// <param name="soundType">Type of sound to play</param>
		public void PlaySound(SoundType soundType)
		{
			for (int i = 0; i < configuredSounds.Length; ++i)
			{
				if (configuredSounds[i].type == soundType && configuredSounds[i].sound != null)
				{
					configuredSounds[i].sound.Play();
					return;
				}
			}
		}
	}
}
