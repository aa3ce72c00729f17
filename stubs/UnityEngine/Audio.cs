// Stands in for UnityEngine.AudioSource and AudioClip: no sound, a clock. A playing source's time advances
// with the frames (times pitch) until the clip's length, then stops or loops.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        /// <summary>Length given to placeholder clips (seconds). Not a Unity member.</summary>
        public static float DefaultLength { get; set; } = 120f;

        float m_Length = -1f;
        int m_Frequency = 44100;
        int m_Channels = 2;

        public float length
        {
            get => m_Length < 0f ? DefaultLength : m_Length;
            set => m_Length = value;
        }

        public int frequency => m_Frequency;

        public int channels => m_Channels;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            // stream is ignored. The length is lengthSamples over frequency, so 88200 samples at
            // 44100 give 2 seconds.
            frequency = frequency > 0 ? frequency : 44100;
            return new AudioClip
            {
                name = name,
                m_Frequency = frequency,
                m_Channels = channels,
                m_Length = (float)lengthSamples / frequency,
            };
        }
    }

    public class AudioSource : Behaviour
    {
        bool m_Playing;
        bool m_Paused;
        float m_Time;

        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public float pitch { get; set; } = 1f;

        public bool loop { get; set; }

        public bool isPlaying => m_Playing && !m_Paused;

        public float time
        {
            get => m_Time;
            set => m_Time = value < 0f ? 0f : value;
        }

        public void Play()
        {
            m_Playing = clip != null;
            m_Paused = false;
            m_Time = 0f;
        }

        public void Pause()
        {
            if (m_Playing) m_Paused = true;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_Time = 0f;
        }

        /// <summary>
        /// Does nothing here; Unity plays the clip once over the source at volume times
        /// volumeScale.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        internal static void Advance(float seconds)
        {
            foreach (Component c in Engine.s_Components.ToArray())
            {
                if (!(c is AudioSource s) || s.m_Destroyed || !s.isPlaying || !s.m_GameObject.IsLive) continue;
                float length = s.clip != null ? s.clip.length : 0f;
                s.m_Time += seconds * s.pitch;
                if (s.m_Time < length) continue;
                if (s.loop && length > 0f) s.m_Time %= length;
                else s.Stop();
            }
        }
    }
}
