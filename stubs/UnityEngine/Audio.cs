// Stand-in for Unity's AudioSource and AudioClip (UnityEngine); written for this project, not Unity's
// code. No sound is made: playing records the state, and a clip "plays" for its length of game time.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }

        internal static AudioClip Blank(string name)
        {
            return new AudioClip { name = name, length = 1f };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        float _startedAt = -1f;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }

        public bool isPlaying => _startedAt >= 0 && clip != null && (loop || PlayedTime < clip.length) && isActiveAndEnabled;

        /// <summary>Playback position in seconds.</summary>
        public float time => _startedAt < 0 || clip == null ? 0 : loop && clip.length > 0 ? PlayedTime % clip.length : System.Math.Min(PlayedTime, clip.length);

        float PlayedTime => Time.time - _startedAt;

        public void Play()
        {
            _startedAt = Time.time;
        }

        public void Stop()
        {
            _startedAt = -1f;
        }
    }
}
