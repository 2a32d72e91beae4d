/*
 * Reads and writes typed values in PlayerPrefs as Newtonsoft JSON strings. The one-argument read
 * throws when the key is missing, while the two-argument read returns the given default, and every
 * write saves PlayerPrefs at once.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace TelraRio.Character.Stats
{
    /// <summary>
    /// Values kept across launches in PlayerPrefs, as JSON under their key.
    /// </summary>
    public static class BaseProfile
    {
        public class NullValueStoredExeption : Exception
        {
            public NullValueStoredExeption(string key) : base("No value stored for " + key)
            {
            }
        }

        public static T GetValue<T>(string key)
        {
            if (!PlayerPrefs.HasKey(key))
                throw new NullValueStoredExeption(key);
            // A stored string that does not parse as T makes the deserializer throw.
            return JsonConvert.DeserializeObject<T>(PlayerPrefs.GetString(key));
        }

        public static T GetValue<T>(string key, T defaultValue)
        {
            return PlayerPrefs.HasKey(key) ? GetValue<T>(key) : defaultValue;
        }

        public static void StoreValue<T>(T value, string key)
        {
            PlayerPrefs.SetString(key, JsonConvert.SerializeObject(value));
            PlayerPrefs.Save();
        }
    }
}
