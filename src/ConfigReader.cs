/*
 * Applies startup settings on standalone builds. Command-line arguments are read first, then a
 * JSON file whose path may come from those arguments. Its "network-params" and "firebase-params"
 * sections are pushed into the network, connection and Firebase components. Awake runs this
 * sequence once per process through a static flag: HandleArgs and GetArgValue parse the arguments,
 * ReadJson loads the file, and RunHandlers passes each section to a handler that reads keys
 * through TryRead or TryReadList. Missing keys are logged and skipped, except the server or master
 * token, whose absence throws; a missing or unparsable file is only logged.
 */
using Assets.Code.Common.Firebase;
using TelraRio.Network;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using UnityEngine;

public class ConfigReader : MonoBehaviour
{
    private const string ConfigPathArgument = "-configFile";
    private const string TitleArgument = "-title";
    private const string RoundCountArgument = "-roundCount";
    /// <summary>
    /// Fallback when -roundCount is missing, has no value or does not parse as an int; int.MaxValue
    /// is the largest value the field can hold.
    /// </summary>
    private const int DefaultRoundCount = int.MaxValue;
    /// <summary>
    /// Static, so it is shared by every ConfigReader in the process: after one instance has
    /// finished Awake, or been skipped in the editor or on mobile, later instances return at once.
    /// </summary>
    private static bool inited = false;

    /// <summary>
    /// Default config path; a -configFile argument replaces it before the file is read.
    /// </summary>
    [SerializeField]
    public string PathToConfigFile;

    /// <summary>
    /// Captured when the component is created; GetArgValue searches this array, whose first entry
    /// is the executable path.
    /// </summary>
    private string[] args = Environment.GetCommandLineArgs();

    /// <summary>
    /// Sections absent from the JSON are skipped. When both exist, the network section runs first,
    /// and an exception thrown by its handler keeps the Firebase handler from running.
    /// </summary>
    private void RunHandlers(JObject config)
    {
        if (config["network-params"] != null) NetworkParamsHandler(config["network-params"]);
        if (config["firebase-params"] != null) FirebaseParamsHandler(config["firebase-params"]);
    }

    private void Awake()
    {
        // The editor and mobile builds never read arguments or a file; they only set the flag so
        // any later instance also returns immediately.
        if (inited || Application.isEditor || Application.isMobilePlatform)
        {
            inited = true;
            return;
        }

        // Arguments must be handled before ReadJson because -configFile may change
        // PathToConfigFile.
        HandleArgs();
        var config = ReadJson();
        // On a missing or invalid file the flag stays false, so a ConfigReader that wakes later
        // tries again; settings already applied by HandleArgs remain.
        if (null == config)
        {
            Debug.Log("Not valid json config file");
            return;
        }

        RunHandlers(config);

        inited = true;
    }

    /// <summary>
    /// Logs each sample key it can read, showing the shapes TryRead and TryReadList accept:
    /// scalars, a list of ints and a string inside a nested object.
    /// </summary>
    private void TestConfigHandler(JToken parameters)
    {
        Debug.Log("Start reading test-config");
        string s;
        if (TryRead(parameters, "some-string", out s)) Debug.Log("Got string: " + s);
        int i;
        if (TryRead(parameters, "some-int", out i)) Debug.Log("Got int: " + i);
        float f;
        if (TryRead(parameters, "some-float", out f)) Debug.Log("Got float: " + f);
        bool b;
        if (TryRead(parameters, "some-bool", out b)) Debug.Log("Got bool: " + b);
        List<int> l;
        if (TryReadList(parameters, "some-list", out l)) Debug.Log("Got list: " + string.Join(",", l.Select(i1 => i1.ToString()).ToArray()));
        string s1;
        if (TryRead(parameters["some-object"], "string-from-child", out s1)) Debug.Log("Got string from child object: " + s1);
        Debug.Log("Finish reading test-config");
    }

    private void NetworkParamsHandler(JToken parameters)
    {
        // CustomNetworkManager must sit on the same GameObject as this reader; otherwise the throw
        // ends Awake before the init flag is set.
        var manager = GetComponent<CustomNetworkManager>();
        if (null == manager)
        {
            throw new Exception("CustomNetworkManager not found. NetworkParams did not set.");
        }

        string ip;
        if (TryRead(parameters, "ip", out ip))
        {
            manager.networkAddress = ip;
            Debug.LogFormat("Ip adess: {0}", ip);
        }

        int port;
        if (TryRead(parameters, "port", out port))
        {
            manager.networkPort = port;
            Debug.LogFormat("Port: {0}", port);
        }

        bool isServer;
        // Without an isServer key only address and port are applied; no game mode is chosen and no
        // token is required.
        if (!TryRead(parameters, "isServer", out isServer)) return;

        if (isServer)
        {
            ConnectManager.Instance.SetNetworkGameMode(ConnectManager.NetworkGameMode.Server);
            Debug.Log("Initializating server");

            bool UseAutoDisconnect;
            if (TryRead(parameters, "UseAutoDisconnect", out UseAutoDisconnect))
            {
                ClientManager.Instance.UseAutoDisconnect = UseAutoDisconnect;
                Debug.LogFormat("Use autodisconnect: {0}", UseAutoDisconnect);
            }

            // The range is applied only when both bounds read successfully; the && skips reading
            // portMax when portMin fails.
            if (TryRead(parameters, "portMin", out int portMin) && TryRead(parameters, "portMax", out int portMax))
            {
                manager.PortMin = portMin;
                manager.PortMax = portMax;
                Debug.LogFormat("Port range: [{0}, {1}]", portMin, portMax);
            }

            int maxPlayers;
            if (TryRead(parameters, "maxPlayers", out maxPlayers))
            {
                // When UseAutoDisconnect is true one extra connection is allowed, e.g. maxPlayers
                // 8 gives maxConnections 9; if that key was missing, TryRead left the flag false,
                // so the limit equals maxPlayers.
                manager.maxConnections = UseAutoDisconnect ? maxPlayers + 1 : maxPlayers;
                Debug.LogFormat("Max players: {0}", maxPlayers);
            }

            string serverToken;
            if (TryRead(parameters, "ServerToken", out serverToken))
            {
                ConnectManager.Instance.ServerToken = serverToken;
                Debug.LogFormat("Server token was set");
            }
            else
            {
                // A server config without ServerToken fails hard: the exception leaves Awake
                // before the init flag is set, after the earlier settings were already applied.
                throw new Exception("No ServerToken in config file");
            }

            List<string> compatibleVersions;
            if (TryReadList(parameters, "CompatibleVersions", out compatibleVersions))
            {
                // Quotation marks are removed from every entry before the list is stored.
                compatibleVersions = compatibleVersions.Select(item => item.Replace("\"", string.Empty)).ToList();
                GetComponent<ConnectManager>().CompatibleVersions = compatibleVersions;
                Debug.LogFormat("Compatible versions: {0}", string.Join(", ", compatibleVersions.ToArray()));
            }
        }
        else
        {
            ConnectManager.Instance.SetNetworkGameMode(ConnectManager.NetworkGameMode.Client);
            Debug.Log("Initializating client");

            bool autoControlledClient;
            if (TryRead(parameters, "AutoControlledClient", out autoControlledClient))
            {
                ConnectManager.Instance.AutoControlledClient = autoControlledClient;
                Debug.LogFormat("AutoControlledClient: {0}", autoControlledClient);
            }

            int BotBehaviourType;
            if (TryRead(parameters, "BotBehaviourType", out BotBehaviourType))
            {
                var controllerSimulators = FindObjectsOfType<PlayerControllerSimulator>();
                // The behaviour type is set only when exactly one simulator exists in the scene;
                // zero or several leave it unchanged. The integer is cast straight to the enum.
                if (controllerSimulators.Length != 1)
                {
                    Debug.Log("Multiple PlayerControllerSimulator found. BotBehaviourType was not set.");
                }
                else
                {
                    controllerSimulators[0].BehaviourType = (PlayerControllerSimulator.BotBehaviourType)BotBehaviourType;
                    Debug.LogFormat("BehaviourType: {0}", controllerSimulators[0].BehaviourType);
                }
            }

            string masterToken;
            if (TryRead(parameters, "MasterToken", out masterToken))
            {
                ConnectManager.Instance.MasterToken = masterToken;
                Debug.LogFormat("Master token was set");
            }
            else
            {
                // As with ServerToken on the server, a client config must carry MasterToken or
                // configuration stops here.
                throw new Exception("No MasterToken in config file");
            }
        }
    }

    private void FirebaseParamsHandler(JToken parameters)
    {
        var firebaseManager = GetComponent<FirebaseManager>();
        if (null == firebaseManager)
        {
            throw new Exception("FirebaseManager not found. FirebaseParams did not set");
        }

        // Missing or unparsable intervals fall back to 20 and 5, so both fields are written
        // whenever the section exists, unlike the function names and token below, which keep their
        // prior values when absent.
        float updateInterval;
        if (TryRead(parameters, "UpdateInterval", out updateInterval))
        {
            firebaseManager.UpdateInterval = updateInterval;
        }
        else
        {
            firebaseManager.UpdateInterval = 20;
        }

        float clientsCountUpdateInterval;
        if (TryRead(parameters, "ClientsCountUpdateInterval", out clientsCountUpdateInterval))
        {
            firebaseManager.ClientsCountUpdateInterval = clientsCountUpdateInterval;
        }
        else
        {
            firebaseManager.ClientsCountUpdateInterval = 5;
        }

        string getServerListFunction;
        if (TryRead(parameters, "GetServerListFunction", out getServerListFunction)) {
            firebaseManager.GetServerListFunction = getServerListFunction;
        }

        string getDataServerListFunction;
        if (TryRead(parameters, "GetDataServerListFunction", out getDataServerListFunction)) {
            firebaseManager.GetDataServerListFunction = getDataServerListFunction;
        }

        string updateServerFunction;
        if (TryRead(parameters, "UpdateServerFunction", out updateServerFunction)) {
            firebaseManager.UpdateServerFunction = updateServerFunction;
        }

        string funcToken;
        if (TryRead(parameters, "FuncToken", out funcToken)) {
            firebaseManager.FuncToken = funcToken;
        }

        int pingTimeout;
        if (TryRead(parameters, "PingTimeout", out pingTimeout)) {
            // PingTimeout is static on FirebaseManager, so it applies to the type as a whole
            // rather than only to the instance found above.
            FirebaseManager.PingTimeout = pingTimeout;
        }

        Debug.Log("Firebase parameters updated");
    }

    /// <summary>
    /// Returns false with default(T) in two cases. The key is absent and is logged as not found, or
    /// it is present but not convertible to T, e.g. "abc" for int, and the exception message is
    /// logged. Callers can rely on value being default(T) whenever false comes back.
    /// </summary>
    private bool TryRead<T>(JToken token, string key, out T value)
    {
        if (token[key] == null) {
            Debug.LogFormat("Key: \"{0}\", value not found", key);
            value = default(T);
            return false;
        }

        try {
            value = token.Value<T>(key);
            return true;
        } catch (Exception e) {
            value = default(T);
            Debug.LogFormat("Key: \"{0}\", {1} parse error. Exception message below:\n{2}", key, typeof(T), e.Message);
            return false;
        }
    }

    /// <summary>
    /// Each array child is turned into text and parsed with the TypeDescriptor converter for T, so
    /// [1, 2, 3] with T=int gives 1,2,3. One failing element fails the whole read with an empty
    /// list; only a missing key yields null.
    /// </summary>
    private bool TryReadList<T>(JToken token, string key, out List<T> value)
    {
        if (token[key] == null) {
            Debug.LogFormat("Key: \"{0}\", list not found", key);
            value = null;
            return false;
        }

        try {
            value = new List<T>();
            var children = token[key].Children().ToList();

            foreach (var child in children) {
                value.Add((T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(child.ToString()));
            }

            return true;
        } catch (Exception e) {
            value = new List<T>();
            Debug.LogFormat("Key: \"{0}\", {1} parse error. Exception message below:\n{2}", key, typeof(T), e.Message);
            return false;
        }
    }

    /// <summary>
    /// Returns null both when the file does not exist and when reading or JObject.Parse fails, e.g.
    /// a file holding a JSON array rather than an object; Awake treats both the same.
    /// </summary>
    private JObject ReadJson()
    {
        if (!File.Exists(PathToConfigFile))
        {
            Debug.Log("ConfigReader: No config file found");
            return null;
        }

        try
        {
            using (var sr = new StreamReader(PathToConfigFile))
            {
                var json = sr.ReadToEnd();
                if (json == null) throw new Exception("Empty config file");
                return JObject.Parse(json);
            }

        } catch (Exception ex)
        {
            Debug.Log("ConfigReader error: " + ex.Message);
            return null;
        }
    }

    private void HandleArgs()
    {
        // An empty result means the flag is absent or has no value, so the inspector path is kept.
        var newConfigPath = GetArgValue(ConfigPathArgument);
        if (newConfigPath != string.Empty)
        {
            PathToConfigFile = newConfigPath;
        }

        // Assigned unconditionally, so the title becomes empty when -title is missing.
        ConnectManager.Instance.ServerTitle = GetArgValue(TitleArgument);

        try
        {
            // int.Parse throws on the empty string returned for a missing value, so no -roundCount
            // or "-roundCount abc" lands in the catch and uses DefaultRoundCount, while
            // "-roundCount 3" sets 3.
            RoundManager.Instance.RoundCountToRestart = int.Parse(GetArgValue(RoundCountArgument));
        }
        catch (Exception e)
        {
            Debug.Log(string.Concat("Failed to get round count from args. Using default value: ", 
                DefaultRoundCount, "\n" , e.Message));
            RoundManager.Instance.RoundCountToRestart = DefaultRoundCount;
        }
    }

    /// <summary>
    /// Finds the first exact, case-sensitive match and returns the entry after it. A following
    /// entry starting with '-' counts as the next flag, so "-roundCount -1" yields empty; a key at
    /// the end of the array also yields empty.
    /// </summary>
    private string GetArgValue(string key)
    {
        var keyIndex = Array.FindIndex(args, s => s == key);
        if (keyIndex < 0)
            return string.Empty;
        
        keyIndex++;
        if (keyIndex < args.Length && !args[keyIndex].StartsWith("-"))
        {
            return args[keyIndex];
        }

        Debug.LogFormat("Config reader error: argument {0} has no value. Default value used.", key);
        return string.Empty;
    }
}
