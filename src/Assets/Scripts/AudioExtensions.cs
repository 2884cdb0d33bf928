// Sound helpers the traps call: play a source at a pitch, play a clip once without position (2D).
using UnityEngine;

namespace com.lordelix.TIAD
{
    public static class AudioExtensions
    {
        public static void PlayWithPitch(this AudioSource source, float pitch)
        {
            source.pitch = pitch;
            source.Play();
        }

        public static void PlayOneShotClip2D(this AudioClip clip, float volume)
        {
            GameObject go = new GameObject("One shot audio 2D");
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.Play();
            Object.Destroy(go, clip.length);
        }
    }
}
