// Stand-in for Android: Android.Media.AudioManager, the phone's volume (15 steps per stream).
using System.Collections.Generic;

namespace Android.Media
{
    public class AudioManager : Java.Lang.Object
    {
        private readonly Dictionary<Stream, int> m_volumes = new Dictionary<Stream, int>();

        internal AudioManager()
        {
        }

        public int GetStreamMaxVolume(Stream streamType)
        {
            return 15;
        }

        public int GetStreamVolume(Stream streamType)
        {
            int volume;
            return m_volumes.TryGetValue(streamType, out volume) ? volume : 11;
        }

        public void SetStreamVolume(Stream streamType, int index, VolumeNotificationFlags flags)
        {
            // The flags are ignored here, so ShowUi shows nothing.
            m_volumes[streamType] = System.Math.Max(0, System.Math.Min(15, index));
        }
    }

    public enum Stream
    {
        Music = 3,
    }

    [System.Flags]
    public enum VolumeNotificationFlags
    {
        ShowUi = 1,
    }
}
