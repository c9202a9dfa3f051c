// Stand-in for the Unity engine's audio (UnityEngine.AudioSource, AudioClip, UnityEngine.Audio):
// clips keep their samples and sources track what plays and for how long; nothing is mixed or heard.
using System;

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        internal float[] data;
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }
        public bool SetData(float[] d, int offsetSamples)
        {
            Array.Copy(d, 0, data, offsetSamples, Math.Min(d.Length, data.Length - offsetSamples));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>Called with each clip that starts; the example host logs them in debug mode.</summary>
        public static Action<AudioSource, AudioClip> played;

        public float spatialBlend, dopplerLevel = 1f, minDistance = 1f, maxDistance = 500f, pitch = 1f, volume = 1f, time;
        public bool playOnAwake = true, loop;
        public AudioRolloffMode rolloffMode;
        public AudioClip clip;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        float oneShotLeft;

        public bool isPlaying { get; private set; }
        public void Play()
        {
            if (clip == null) return;
            isPlaying = true;
            played?.Invoke(this, clip);
        }
        public void Stop() { isPlaying = false; time = 0f; }
        public void PlayOneShot(AudioClip c, float volumeScale)
        {
            if (c == null) return;
            // volumeScale is ignored; Unity scales the one-shot's volume by it.
            oneShotLeft = Math.Max(oneShotLeft, c.length / Math.Max(0.01f, pitch));
            played?.Invoke(this, c);
        }

        internal override void EngineTick(float dt)
        {
            oneShotLeft = Math.Max(0f, oneShotLeft - dt);
            if (!isPlaying || clip == null) return;
            time += dt * pitch;
            if (time >= clip.length) { if (loop) time %= Math.Max(clip.length, 1e-3f); else Stop(); }
        }
    }
}
