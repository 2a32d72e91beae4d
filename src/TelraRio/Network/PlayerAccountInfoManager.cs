/*
 * Holds the player's nickname as static state and validates changes to it. Awake copies the
 * inspector nick list into a static array so SetRandomName works without an instance. On
 * non-mobile platforms, Start sets a random nick from that list.
 */
using System;

using UnityEngine;

namespace TelraRio.Network
{
    public class PlayerAccountInfoManager : MonoBehaviour
    {
        public string[] RandomNicks; 
        private static string[] staticRandomNicks;
        public static string Nickname { get; private set; }
        
        public static int MaxCountLetters = 20; 
        public static int BundleMaxLength = 35;
        public static int VersionMaxLength = 7;
        public static int GoogleIdMaxLength = 64;
        public static int TokenMaxLength = 32;

        void Awake()
        {
            staticRandomNicks = RandomNicks;
        }

        void Start()
        {
            if (!Application.isMobilePlatform)
                SetName(RandomNicks[UnityEngine.Random.Range(0, RandomNicks.Length)]);
        }

        public static string SetRandomName()
        {
            var newName = staticRandomNicks[UnityEngine.Random.Range(0, staticRandomNicks.Length)];
            SetName(newName);
            return newName;
        }

        public static void SetName(string value)
        {
            // Null or empty names, and names longer than MaxCountLetters (20), are rejected with a
            // logged error and the current name is kept. The menu shows the new name only when not
            // on the network scene.
            if (!String.IsNullOrEmpty(value) && value.Length <= MaxCountLetters)
            {
                Nickname = value;
                if (!ConnectManager.Instance.IsOnNetScene)
                    UIMenu.Instance.ShowNickname(value);
            }
            else { Debug.LogError("имя поменьше сделай, максимум " + MaxCountLetters + " симвалов"); }
        }
    }
}
