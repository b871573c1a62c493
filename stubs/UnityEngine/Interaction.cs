// Stand-in for the Unity engine: CharacterController (a collider that only holds its state) and ColorUtility's HTML colour parsing.
using System.Globalization;

namespace UnityEngine
{
    /// <summary>A character's capsule collider; nothing moves it here.</summary>
    public partial class CharacterController : Collider
    {
    }

    public static partial class ColorUtility
    {
        /// <summary>Parses "#RGB", "#RGBA", "#RRGGBB" or "#RRGGBBAA"; on failure the colour is clear black and false is returned.</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            if (string.IsNullOrEmpty(htmlString) || htmlString[0] != '#')
            {
                return false;
            }

            string hex = htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                var expanded = new System.Text.StringBuilder();
                foreach (char c in hex)
                {
                    expanded.Append(c).Append(c);
                }
                hex = expanded.ToString();
            }

            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
            {
                return false;
            }

            if (hex.Length == 6)
            {
                value = (value << 8) | 0xFF;
            }

            color = new Color(((value >> 24) & 0xFF) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
            return true;
        }
    }
}
