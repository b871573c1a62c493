// Stand-in for the Unity engine: AudioSource and AudioClip state (nothing is heard; what was played is recorded).
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class AudioClip : Object
    {
        /// <summary>Duration in seconds; set by whoever makes the clip.</summary>
        public float length { get; set; }
    }

    public partial class AudioSource : Behaviour
    {
        private static readonly List<AudioSource> playingSources = new List<AudioSource>();

        /// <summary>Every clip this source started, by Play or PlayOneShot, oldest first.</summary>
        public readonly List<AudioClip> PlayedClips = new List<AudioClip>();

        /// <summary>Every clip started through PlayClipAtPoint, oldest first.</summary>
        public static readonly List<AudioClip> ClipsPlayedAtPoint = new List<AudioClip>();

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>Playback position of clip in seconds; moves on each frame while playing.</summary>
        public float time { get; set; }

        // Like the engine, a source set to play on awake starts whenever it is enabled.
        private void OnEnable()
        {
            if (playOnAwake && clip != null)
            {
                Play();
            }
        }

        private void OnDisable()
        {
            Stop();
        }

        /// <summary>Starts clip from the beginning; a disabled source or one without a clip plays nothing.</summary>
        public void Play()
        {
            time = 0f;
            if (clip == null || !isActiveAndEnabled)
            {
                return;
            }
            PlayedClips.Add(clip);
            isPlaying = true;
            if (!playingSources.Contains(this))
            {
                playingSources.Add(this);
            }
        }

        public void Stop()
        {
            isPlaying = false;
            time = 0f;
            playingSources.Remove(this);
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null)
            {
                PlayedClips.Add(clip);
            }
        }

        /// <summary>Plays the clip from a temporary "One shot audio" object that is destroyed when the clip ends.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
        {
            if (clip == null)
            {
                return;
            }
            ClipsPlayedAtPoint.Add(clip);
            GameObject gameObject = new GameObject("One shot audio");
            gameObject.transform.position = position;
            AudioSource source = gameObject.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            Destroy(gameObject, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
        }

        // A source that is not looping stops when its clip has run to the end.
        internal static void AdvancePlayingSources()
        {
            foreach (AudioSource source in playingSources.ToArray())
            {
                if (source == null || !source.isPlaying || source.clip == null)
                {
                    playingSources.Remove(source);
                    continue;
                }
                source.time += Time.deltaTime;
                float length = source.clip.length;
                if (source.time < length)
                {
                    continue;
                }
                if (source.loop && length > 0f)
                {
                    source.time %= length;
                }
                else
                {
                    source.Stop();
                }
            }
        }
    }
}
