/*
 * Builds strings for the UI: Unity rich-text colour and size tags, random alphanumeric strings,
 * space-grouped prices and durations from milliseconds. The colour fields are set on a scene
 * object, which Awake publishes as the instance used for nickname colouring; the other helpers are
 * static and need no instance.
 */
using System;
using System.Globalization;
using System.Text;
using TelraRio.Network;
using UnityEngine;

namespace TelraRio
{
    /// <summary>
    /// Rich-text helpers and the text colours of the game UI.
    /// </summary>
    public class TextUtils : MonoBehaviour
    {
        /// <summary>
        /// RandomString picks uniformly from these 62 characters.
        /// </summary>
        private const string Letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        private static readonly System.Random random = new System.Random();
        private static TextUtils instance;

        /// <summary>
        /// Three-argument Color constructors leave alpha at 1.
        /// </summary>
        public Color MessageTextColor = new Color(1f, 1f, 1f);
        public Color NickNameColor = new Color(1f, 0.8f, 0.2f);
        public Color LocalNickNameColor = new Color(0.3f, 1f, 0.3f);
        public Color InfoTextColor = new Color(0.7f, 0.7f, 0.7f);
        public Color ErrorTextColor = new Color(1f, 0.2f, 0.2f);

        public static TextUtils Instance
        {
            get
            {
                if (!instance)
                    instance = FindObjectOfType<TextUtils>();
                return instance;
            }
        }

        private void Awake()
        {
            instance = this;
        }

        public static string SetTextColorTag(Color color, string text)
        {
            // ToByte clamps each channel to 0..1 and scales it to 0..255; NickNameColor (1, 0.8,
            // 0.2, 1) gives the colour code FFCC33FF.
            return string.Format("<color=#{0:X2}{1:X2}{2:X2}{3:X2}>{4}</color>", ToByte(color.r), ToByte(color.g), ToByte(color.b), ToByte(color.a), text);
        }

        public static string SetTextSizeTag(int size, string text)
        {
            return string.Format("<size={0}>{1}</size>", size, text);
        }

        /// <summary>
        /// Colours a nickname with the local or the other players' nickname colour.
        /// </summary>
        public string SetTextNickNameColorTag(ushort avatarId, string nickName)
        {
            return SetTextColorTag(AvatarManager.Instance.IsLocal(avatarId) ? LocalNickNameColor : NickNameColor, nickName);
        }

        public static string RandomString(int length)
        {
            var builder = new StringBuilder(length);
            // System.Random is not thread-safe, so the shared generator is locked for the whole
            // string; a length of 0 returns an empty string.
            lock (random)
            {
                for (int i = 0; i < length; i++)
                {
                    builder.Append(Letters[random.Next(Letters.Length)]);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Groups thousands with spaces: 1234567 gives "1 234 567".
        /// </summary>
        public static string FormatPrice(long price)
        {
            // The invariant culture always groups with commas, whatever the device locale, so the
            // replace is reliable; -1234 gives "-1 234" and 950 stays "950".
            return price.ToString("#,0", CultureInfo.InvariantCulture).Replace(',', ' ');
        }

        /// <summary>
        /// A duration in milliseconds as h:mm:ss.
        /// </summary>
        public static string GetTimeForMillisecond(long milliseconds)
        {
            // Negative input counts as zero, and hours come from TotalHours so they do not wrap at
            // a day: 90061000 ms gives "25:01:01".
            var time = TimeSpan.FromMilliseconds(Math.Max(0, milliseconds));
            return string.Format("{0}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);
        }

        /// <summary>
        /// A duration in milliseconds in its largest whole unit: "2h", "15m" or "30s".
        /// </summary>
        public static string GetTimeForMillisecondRound(long milliseconds)
        {
            var time = TimeSpan.FromMilliseconds(Math.Max(0, milliseconds));
            // Values truncate to the whole unit: 5400000 ms (1.5 hours) gives "1h", 59999 ms gives
            // "59s", and negative input gives "0s".
            if (time.TotalHours >= 1)
                return (int)time.TotalHours + "h";
            if (time.TotalMinutes >= 1)
                return (int)time.TotalMinutes + "m";
            return (int)time.TotalSeconds + "s";
        }

        private static int ToByte(float value)
        {
            return (int)Math.Round(Math.Min(1f, Math.Max(0f, value)) * 255);
        }
    }
}
