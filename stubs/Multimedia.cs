// Stand-in for the Tizen platform: the device's sound settings, a level and a maximum level for
// each volume type.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tizen.Multimedia
{
    public enum AudioVolumeType
    {
        System,
        Notification,
        Media
    }

    public class VolumeChangedEventArgs : EventArgs
    {
        public VolumeChangedEventArgs(AudioVolumeType type, int level)
        {
            Type = type;
            Level = level;
        }

        public AudioVolumeType Type { get; }
        public int Level { get; }
    }

    public static class AudioManager
    {
        public static AudioVolumeController VolumeController { get; } = new AudioVolumeController();
    }

    public class AudioVolumeController
    {
        public VolumeLevel Level { get; } = new VolumeLevel();
        public MaxVolumeLevel MaxLevel { get; } = new MaxVolumeLevel();
        public event EventHandler<VolumeChangedEventArgs> Changed;

        internal void OnChanged(AudioVolumeType type, int level) => Changed?.Invoke(this, new VolumeChangedEventArgs(type, level));
    }

    public class MaxVolumeLevel
    {
        /// <summary>
        /// Every volume type's maximum is a fixed 15 in this stub, where the platform reports each
        /// type's maximum for the device.
        /// </summary>
        public int this[AudioVolumeType type] => 15;
    }

    public class VolumeLevel
    {
        /// <summary>
        /// Each level starts at a fixed 7 in this stub, unlike the platform, which reads the
        /// device's current levels.
        /// </summary>
        readonly Dictionary<AudioVolumeType, int> _levels = Enum.GetValues<AudioVolumeType>().ToDictionary(type => type, type => 7);

        // A new level is stored and raises Changed on the setter's thread, whoever set it.
        public int this[AudioVolumeType type]
        {
            get => _levels[type];
            set
            {
                if (value < 0 || value > AudioManager.VolumeController.MaxLevel[type])
                {
                    throw new ArgumentOutOfRangeException(nameof(value), $"{type} volume must be 0..{AudioManager.VolumeController.MaxLevel[type]}");
                }

                if (_levels[type] != value)
                {
                    _levels[type] = value;
                    AudioManager.VolumeController.OnChanged(type, value);
                }
            }
        }
    }
}
