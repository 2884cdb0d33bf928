// Stand-in for UnityEngine audio: AudioSource plays its clip for the clip's length / pitch (unscaled time) unless looping.
using System;

namespace UnityEngine {
    public class AudioClip : Object {
        public AudioClip(string name, float length) {
            this.name = name;
            this.length = length;
        }
        public float length { get; }
    }

    public class AudioSource : Behaviour {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float spatialBlend;
        [NonSerialized] bool playing;
        [NonSerialized] float startTime;
        // The host's hook: told of every clip that starts.
        public static Action<AudioSource> Started;

        public bool isPlaying {
            get {
                return playing && clip != null && isActiveAndEnabled
                    && (loop || Time.unscaledTime - startTime < clip.length / Mathf.Abs(pitch));
            }
        }
        public void Play() {
            playing = true;
            startTime = Time.unscaledTime;
            Started?.Invoke(this);
        }
        public void Stop() { playing = false; }

        // A temporary object that plays the clip once and is destroyed after it.
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) {
            if (clip == null) return;
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.Play();
            Destroy(go, clip.length);
        }
    }

    public class AudioListener : Behaviour {
        public static float volume = 1f;
    }
}
