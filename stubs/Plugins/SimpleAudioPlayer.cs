// Stand-in for Plugin.SimpleAudioPlayer: playing reports the sound and its volume.
using System;
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        double Volume { get; set; }
        bool Load(Stream audioStream);
        void Play();
    }

    public static class CrossSimpleAudioPlayer
    {
        sealed class Player : ISimpleAudioPlayer
        {
            long length = -1;

            public double Volume { get; set; } = 0.5;

            public bool Load(Stream audioStream)
            {
                length = audioStream?.Length ?? -1;
                return audioStream != null;
            }

            /// <summary>
            /// Prints a console line, unlike the plugin, which plays the loaded sound.
            /// </summary>
            public void Play()
            {
                if (length >= 0)
                    Console.WriteLine("audio: play (volume " + Volume + ")");
            }
        }

        public static ISimpleAudioPlayer CreateSimpleAudioPlayer() => new Player();
    }
}
