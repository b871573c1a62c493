// Project class written from its callers: the game's settings, giving the music volume to play at.
using UnityEngine;

namespace SELSAREL.GameSettings
{
    public static class JUGameSettings
    {
        /// <summary>The volume a music track plays at. No settings screen changes the music
        /// volume yet, so this is the track's own volume, kept in 0-1.</summary>
        public static float GetBgmPlaybackVolume(float trackVolume)
        {
            return Mathf.Clamp01(trackVolume);
        }
    }
}
