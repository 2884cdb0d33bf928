using System;
using UnityEngine;

namespace com.lordelix.TIAD
{
	/// <summary>
	/// This class manages the ambient "soundscape" of the game - containing
	/// both a list of all soundscapes, and a way to dynamically vary volume based
	/// on the distance between each soundscape and the sound source.
	/// </summary>
	public class SoundscapeManager : MonoBehaviour
	{
		/// <summary>
		/// The different types of soundscape that are available in the game
		/// </summary>
		public enum SoundScape
		{
			Lava,
			Water,
			Tree,
		}


		/// <summary>
		/// A class that represents a soundscape available, with a sound, the AudioSource
		/// that the sound plays on, and a minimum/maximum distance from the listener. Outside
		/// of these ranges, the sound will not play.
		/// 
		/// This will automatically be assigned based on the inspector values when the SoundscapeManager starts
		/// (see Configure()).
		/// </summary>
		[Serializable]
		public struct SoundScapeConfig
		{
			public SoundScape type;

			public AudioClip sound;

			[HideInInspector]
			public AudioSource audioSource;
			
			public float minimumDistance;
			
			public float maximumDistance;

			public float maxVolume;

			[HideInInspector]
			public float currentDistance;
		}
		
		/// <summary>
		/// A list of all soundscapes that the game supports. Note these are added as inspector values so
		/// that we can add further soundscapes to the list and extend that way.
		/// </summary>
		[SerializeField]
		private SoundScapeConfig[] soundscapes;
		
		/// <summary>
		/// A static reference to the instance of the soundscape manager class. This is required because
		/// static methods like UpdateDistance can be called outside of the context of a soundscape manager
		/// instance (mainly from soundscape updaters).
		/// </summary>
		public static SoundscapeManager Instance { get; private set; }
		
		/// <summary>
		/// Automatically set the static instance of the soundscape manager to this class in the Start method.
		/// </summary>
		private void Start()
		{
			Instance = this;
			Configure();
		}

		/// <summary>
		/// Configure the soundscape manager so that all of the AudioSource values have been created and set up
		/// when the manager starts.
		/// </summary>
		private void Configure()
		{
			// go through all of the soundscapes available in the soundscapes array
			for (int i = 0; i < soundscapes.Length; ++i)
			{
				// add a new AudioSource behaviour on each game object for each soundscape
				soundscapes[i].audioSource = gameObject.AddComponent<AudioSource>();
				
				// copy inspector values into each AudioSource component, such as the sound, if the source loops
				// if it plays on awake and the default volume
				soundscapes[i].audioSource.clip = soundscapes[i].sound;
				soundscapes[i].audioSource.loop = true;
				soundscapes[i].audioSource.playOnAwake = true;
				soundscapes[i].audioSource.volume = 0;
				
				// play the soundscape
				soundscapes[i].audioSource.Play();
			}
		}
		
		/// <summary>
		/// Update the volume of every soundscape from the closest distance recorded this frame
		/// </summary>
		private void Update()
		{
			for (int i = 0; i < soundscapes.Length; ++i)
			{
				// get the inverse lerp value between the minimum and maximum distance, this gives the
				// volume of the soundscape based on the distance of the current listener
				float volume = 0;
				float soundscapeDistance = soundscapes[i].currentDistance;
				volume = 1 - Mathf.InverseLerp(soundscapes[i].minimumDistance, soundscapes[i].maximumDistance, soundscapeDistance);

				// set the volume, like sound, this can be configured in the inspector
				soundscapes[i].audioSource.volume = volume * soundscapes[i].maxVolume;
				
				// reset the soundscape distance for the next frame
				soundscapes[i].currentDistance = float.MaxValue;
			}
		}
		
		/// <summary>
		/// Set the distance that the current closest listener is to the soundscape. This parameter is the closest
		/// listener away from it. This is reset in the Update() method
		/// </summary>
		/// <param name="scape">The soundscape that is being updated. If multiple soundscapes of the same type are
		/// being updated, then the closest distance will take priority.</param>
		/// <param name="distance">The distance away from the soundscape, that we want to record</param>
		private void UpdateDistanceInternal(SoundScape scape, float distance)
		{
			// find the index of the soundscape we want to update
			for (int i = 0; i < soundscapes.Length; ++i)
			{
				if (soundscapes[i].type == scape)
				{
					// if the distance that is set is closer than the last closest distance, replace it
					if (distance < soundscapes[i].currentDistance)
					{
						soundscapes[i].currentDistance = distance;
					}
				}
			}
		}
		
		/// <summary>
		/// For external access for setting the distance of soundscape sounds. This method is exposed as a static
		/// method so that it can be called externally, without having a reference to the instance of the soundscape
		/// manager, as in many external cases the soundscape manager will not be available to access.
		/// </summary>
		/// <param name="scape">The soundscape we wish to update</param>
		/// <param name="distance">The distance away from the listener that we want to update to</param>
		public static void UpdateDistance(SoundScape scape, float distance)
		{
			if (Instance != null)
			{
				Instance.UpdateDistanceInternal(scape, distance);
			}
		}
	}
}
