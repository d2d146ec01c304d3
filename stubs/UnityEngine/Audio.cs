// Stand-in for the Unity engine: AudioClip, AudioSource and UnityEngine.Audio.AudioMixerSnapshot (no sound is made).
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float time;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            time = 0;
            // Unlike Unity, isPlaying never turns false at the clip's end and time never advances.
            isPlaying = clip != null;
        }

        public void Pause() => isPlaying = false;

        public void PlayOneShot(AudioClip clip) { }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerSnapshot : Object
    {
        public void TransitionTo(float timeToReach) { }
    }
}
