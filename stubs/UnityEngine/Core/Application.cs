// Stand-in for UnityEngine.Application: the running player's identity, platform, quitting and log events.
using System;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        // Set by the host for a quiet run; plain logs then reach only logMessageReceived.
        public static bool QuietLog { get; set; }

        public static RuntimePlatform platform
        {
            // Fixed at LinuxPlayer here, while Unity reports the platform actually running, so
            // isMobilePlatform is always false in this stub.
            get { return RuntimePlatform.LinuxPlayer; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isMobilePlatform
        {
            get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isQuitting { get; private set; }

        public static string version { get; set; } = "1.0";

        public static string bundleIdentifier
        {
            get { return identifier; }
        }

        public static string identifier { get; set; } = "com.telrario.game";

        public static string productName { get; set; } = "TelraRio";

        public static string persistentDataPath
        {
            // Gives the working directory, not the per-application data folder that Unity returns.
            get { return Environment.CurrentDirectory; }
        }

        public static string dataPath
        {
            get { return AppContext.BaseDirectory; }
        }

        public static NetworkReachability internetReachability
        {
            get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static bool runInBackground { get; set; }

        public static void Quit()
        {
            isQuitting = true;
        }

        public static void OpenURL(string url)
        {
            // Only logs the URL, while Unity opens it.
            Debug.Log("OpenURL " + url);
        }

        internal static void ResetQuit()
        {
            isQuitting = false;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }
}
