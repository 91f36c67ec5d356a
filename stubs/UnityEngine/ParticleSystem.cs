// Stand-in for Unity's ParticleSystem (UnityEngine); written for this project, not Unity's code.
// Nothing is drawn: playing only records the state.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        bool _playing;

        /// <summary>Playing while started and the object is active.</summary>
        public bool isPlaying => _playing && gameObject.activeInHierarchy;

        public void Play()
        {
            _playing = true;
        }
    }
}
