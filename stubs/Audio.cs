/*
 * Stand-in for the PlayStation Mobile runtime's audio (Sce.PlayStation.Core.Audio), which can't be
 * had off the device. Only the members the game calls are here. Files are opened and a WAV's
 * length is read from its header, but no sound is output: the audio device is not rebuilt.
 */
using System;
using System.IO;

namespace Sce.PlayStation.Core.Audio
{
    public enum BgmStatus
    {
        Stopped,
        Playing,
    }

    public class Sound
    {
        double duration;

        public Sound(string filename)
        {
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException(filename);
            }
            this.duration = ReadWaveDuration(File.ReadAllBytes(filename));
        }

        public SoundPlayer CreatePlayer()
        {
            return new SoundPlayer(this.duration);
        }

        /// <summary>
        /// The data chunk's size over the fmt chunk's bytes per second; 0 when either is missing.
        /// </summary>
        static double ReadWaveDuration(byte[] data)
        {
            int byteRate = 0;
            for (int pos = 12; pos + 8 <= data.Length; )
            {
                string id = System.Text.Encoding.ASCII.GetString(data, pos, 4);
                int size = BitConverter.ToInt32(data, pos + 4);
                if (id == "fmt " && pos + 16 <= data.Length)
                {
                    byteRate = BitConverter.ToInt32(data, pos + 16);
                }
                else if (id == "data")
                {
                    return byteRate > 0 ? (double)size / byteRate : 0;
                }
                pos += 8 + size + (size & 1);
            }
            return 0;
        }
    }

    public class SoundPlayer
    {
        public SoundPlayer(double duration)
        {
            this.Duration = duration;
            this.Volume = 1.0f;
        }

        public double Duration { get; private set; }

        public float Volume { get; set; }

        public void Play()
        {
        }

        public void Stop()
        {
        }
    }

    public class Bgm : IDisposable
    {
        public Bgm(string filename)
        {
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException(filename);
            }
        }

        public BgmPlayer CreatePlayer()
        {
            return new BgmPlayer();
        }

        public void Dispose()
        {
        }
    }

    public class BgmPlayer : IDisposable
    {
        public BgmPlayer()
        {
            this.Volume = 1.0f;
            this.Status = BgmStatus.Stopped;
        }

        public float Volume { get; set; }

        public bool Loop { get; set; }

        public BgmStatus Status { get; private set; }

        public void Play()
        {
            this.Status = BgmStatus.Playing;
        }

        public void Dispose()
        {
            this.Status = BgmStatus.Stopped;
        }
    }
}
