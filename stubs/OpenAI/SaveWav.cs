// Replacement for the Whisper sample's SaveWav: writes the clip's samples as a 16-bit PCM WAV file and returns its bytes;
// leaves out trimming silence. A relative path is relative to the working directory; missing folders are made.
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace Samples.Whisper
{
    public static class SaveWav
    {
        public static byte[] Save(string path, AudioClip clip)
        {
            var samples = new float[clip.samples * clip.channels];
            clip.GetData(samples, 0);
            using var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, Encoding.ASCII, true))
            {
                int dataSize = samples.Length * 2;
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + dataSize);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)clip.channels);
                writer.Write(clip.frequency);
                writer.Write(clip.frequency * clip.channels * 2);
                writer.Write((short)(clip.channels * 2));
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(dataSize);
                foreach (float sample in samples)
                {
                    writer.Write((short)(Math.Clamp(sample, -1f, 1f) * short.MaxValue));
                }
            }
            byte[] bytes = stream.ToArray();
            string fullPath = Path.GetFullPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            File.WriteAllBytes(fullPath, bytes);
            return bytes;
        }
    }
}
