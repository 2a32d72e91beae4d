/*
 * Wraps fixed PlayerPrefs keys as typed static properties through BaseProfile, so every get reads
 * and deserializes again and every set writes and saves at once. Missing keys give defaults:
 * NotSet, an empty login, a null name and zero ids. CharacterType looks the stored item id up in
 * the Stuff catalogue. Skins are stored per character type under a key made from a prefix and the
 * type number.
 */
using System;
using System.Collections.Generic;

namespace TelraRio.Character.Stats
{
    /// <summary>
    /// The player's stored profile: login, chosen character and skins. Reward and cursor
    /// records are kept for this run only.
    /// </summary>
    public static class StatsProfile
    {
        public struct StaticLoginInfo
        {
            public string PlayerName;
            public string Token;
            public string UserId;

            public bool IsDefault
            {
                // A login counts as missing whenever its token is null or empty, whatever name or
                // id it carries.
                get { return string.IsNullOrEmpty(Token); }
            }
        }

        public class RewardInfo
        {
            public int Id;
            public DateTime EndTime;
            public GetRewardObject.RewardType RewardType;
        }

        private const string SkinKey = "character-skin-";

        public static Dictionary<int, RewardInfo> RewardInfos { get; } = new Dictionary<int, RewardInfo>();

        public static Dictionary<int, bool> CursoredItems { get; } = new Dictionary<int, bool>();

        public static LoginState LoginState
        {
            // Read on every access, so repeated use costs a PlayerPrefs lookup and a JSON parse
            // each time.
            get { return BaseProfile.GetValue("login-state", LoginState.NotSet); }
            set { BaseProfile.StoreValue(value, "login-state"); }
        }

        public static StaticLoginInfo StaticLogin
        {
            // The default struct has null fields, so IsDefault is true when nothing has been
            // stored.
            get { return BaseProfile.GetValue("static-login", new StaticLoginInfo()); }
            set { BaseProfile.StoreValue(value, "static-login"); }
        }

        public static string GooglePlayName
        {
            get { return BaseProfile.GetValue<string>("google-play-name", null); }
            set { BaseProfile.StoreValue(value, "google-play-name"); }
        }

        public static int CharacterItemId
        {
            get { return BaseProfile.GetValue("character-item-id", 0); }
            set { BaseProfile.StoreValue(value, "character-item-id"); }
        }

        public static int SkinItemId
        {
            get { return BaseProfile.GetValue("skin-item-id", 0); }
            set { BaseProfile.StoreValue(value, "skin-item-id"); }
        }

        /// <summary>
        /// The type of the character whose item id is stored; 0 while the store does not know it.
        /// </summary>
        public static int CharacterType
        {
            get
            {
                // Null, and so 0, when Stuff has no singleton or no character item has the stored
                // id.
                var item = Stuff.Singletone ? Stuff.Singletone.AllStuff.GetItemById<CharacterStuffItem>(CharacterItemId) : null;
                return item != null ? (int)item.CharacterType : 0;
            }
        }

        /// <summary>
        /// Despite the name, stores the skin's item id for the character.
        /// </summary>
        public static void SetChracterSkinIndex(int characterType, int skinItemId)
        {
            // For example, type 3 is stored under the key character-skin-3.
            BaseProfile.StoreValue(skinItemId, SkinKey + characterType);
        }

        public static void SetChracterSkinIndex(Character.CharacterType characterType, int skinItemId)
        {
            SetChracterSkinIndex((int)characterType, skinItemId);
        }

        public static int GetCharacterSkinIndex(Character.CharacterType characterType)
        {
            // Zero when no skin has been stored for that type.
            return BaseProfile.GetValue(SkinKey + (int)characterType, 0);
        }
    }
}
