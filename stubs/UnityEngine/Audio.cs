// Stand-in for Unity's audio: clips hold sample data, AudioSource only keeps time (nothing is heard) and records clip
// starts for the text screen; the one microphone records silence. No mixing, 3D sound or streaming.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        private float[] data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                data = new float[lengthSamples * channels]
            };
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            Array.Copy(this.data, start, data, 0, Math.Max(0, Math.Min(data.Length, this.data.Length - start)));
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            Array.Copy(data, 0, this.data, start, Math.Max(0, Math.Min(data.Length, this.data.Length - start)));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;

        private AudioClip playing;
        private float startTime;

        // True for the clip's length in frame time after Play.
        public bool isPlaying => playing != null && playing == clip && Time.time < startTime + playing.length;

        public void Play()
        {
            playing = clip;
            startTime = Time.time;
            if (clip != null)
                TextScreen.sounds.Add(clip.name);
        }

        public void Stop()
        {
            playing = null;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null)
                TextScreen.sounds.Add(clip.name);
        }
    }

    public static class Microphone
    {
        public static string[] devices => new[] { "Stand-in Microphone" };

        // The recording is silence of the asked length and rate.
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            return AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
        }

        public static void End(string deviceName)
        {
        }
    }
}
