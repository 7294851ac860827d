// Stand-in for Windows Core Audio (NAudio.CoreAudioApi), compiled off Windows in place of the NAudio.Wasapi package.
// The default output device is the text file audio-device.txt beside the program: one line a channel, its level
// from 0 to 1; with no file, an eight-channel (7.1) device at full volume. Read when the device is got, written when a level is set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace NAudio.CoreAudioApi
{
    public enum DataFlow { Render }

    public enum Role { Multimedia }

    public class MMDeviceEnumerator
    {
        /// <summary>
        /// This stub ignores both arguments; NAudio passes them to Windows to pick which default
        /// endpoint to return.
        /// </summary>
        public MMDevice GetDefaultAudioEndpoint(DataFlow dataFlow, Role role) => new MMDevice();
    }

    public class MMDevice
    {
        public AudioEndpointVolume AudioEndpointVolume { get; } = new AudioEndpointVolume();
    }

    public class AudioEndpointVolume
    {
        private static readonly string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "audio-device.txt");

        public List<AudioEndpointVolumeChannel> Channels { get; }

        internal AudioEndpointVolume()
        {
            var levels = File.Exists(filePath) ? File.ReadAllLines(filePath).Where(line => line.Trim() != "") : Enumerable.Repeat("1", 8);
            Channels = levels.Select(level => new AudioEndpointVolumeChannel(this, float.Parse(level, CultureInfo.InvariantCulture))).ToList();
        }

        internal void Save() => File.WriteAllLines(filePath, Channels.Select(c => c.VolumeLevelScalar.ToString(CultureInfo.InvariantCulture)));
    }

    public class AudioEndpointVolumeChannel
    {
        private readonly AudioEndpointVolume owner;
        private float level;

        internal AudioEndpointVolumeChannel(AudioEndpointVolume owner, float level)
        {
            this.owner = owner;
            this.level = level;
        }

        public float VolumeLevelScalar
        {
            get => level;
            set { level = value; owner.Save(); }
        }
    }
}
