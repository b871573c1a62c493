// Project class written from its callers: the game's settings, giving the music volume to play at.
using UnityEngine;

namespace SELSAREL.GameSettings
{
    public static class JUGameSettings
    {
        /// <summary>The player's music volume (0-1) as the settings screen stores it in PlayerPrefs.</summary>
        private const string BgmVolumeKey = "JU_SETTINGS_BGM_VOLUME";

        /// <summary>A track's own volume scaled by the player's music volume setting (1 when unset).</summary>
        public static float GetBgmPlaybackVolume(float trackVolume)
        {
            return Mathf.Clamp01(trackVolume) * Mathf.Clamp01(PlayerPrefs.GetFloat(BgmVolumeKey, 1f));
        }
    }
}
