// Stand-in for UnityEngine.AudioSource and AudioClip (Unity is not available here; there is no sound card):
// they keep the values the game sets and reads.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float time { get; set; }
        public float pitch { get; set; } = 1f;
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = clip != null;
    }
}
