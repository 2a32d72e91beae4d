using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Assets.Code.Common.Firebase;
using TelraRio.GlobalComponent;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[CollectionDefinition("Backend")]
public class BackendCollection : ICollectionFixture<BackendFixture>
{
}

// Starts the backend stand-in (copied beside the tests) on the address the tests use, waits until it listens,
// and stops it when the collection's tests end. The address comes from the variables the backend itself reads.
public sealed class BackendFixture : IDisposable
{
    public static readonly string Host = Env("BACKEND_HOST", "127.0.0.1");
    public static readonly int DataPort = int.Parse(Env("BACKEND_PORT", "8080"));
    public static readonly string FunctionsUrl = "http://" + Host + ":" + Env("BACKEND_FUNCTIONS_PORT", "8090");
    // Nothing listens there.
    public const string DeadUrl = "http://127.0.0.1:1";

    // The FirebaseManager.FunctionsUrl every loaded scene gets.
    private static string sceneFunctionsUrl = FunctionsUrl;

    private readonly Process process;

    static BackendFixture()
    {
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (FirebaseManager.Instance)
            {
                FirebaseManager.Instance.FunctionsUrl = sceneFunctionsUrl;
            }
        };
    }

    public BackendFixture()
    {
        var info = new ProcessStartInfo(Env("DOTNET_HOST_PATH", "dotnet"), "Backend.dll")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        // The tests' servers update themselves every second: one a test has stopped leaves the list at once, so a
        // client's Play never picks it.
        info.Environment["BACKEND_SERVER_TIMEOUT"] = "3";
        var listening = new ManualResetEventSlim();
        process = new Process { StartInfo = info };
        process.OutputDataReceived += (s, e) =>
        {
            if (e.Data != null && e.Data.StartsWith("Backend on"))
            {
                listening.Set();
            }
        };
        process.Start();
        process.BeginOutputReadLine();
        var watch = Stopwatch.StartNew();
        while (!listening.Wait(100))
        {
            if (process.HasExited || watch.Elapsed.TotalSeconds > 30)
            {
                throw new Exception("Backend did not start on " + Host + ": " + (process.HasExited ? process.StandardError.ReadToEnd() : "no answer"));
            }
        }
    }

    public void Dispose()
    {
        process.Kill();
        process.WaitForExit();
    }

    private static string Env(string name, string fallback)
    {
        return Environment.GetEnvironmentVariable(name) ?? fallback;
    }

    // A clean engine with the project's scenes; scenes loaded next call the cloud functions at functionsUrl.
    public static void NewWorld(string functionsUrl, bool freshPrefs = true)
    {
        EngineLoop.Reset();
        sceneFunctionsUrl = functionsUrl;
        Scenes.SceneBuilders.RegisterAll();
        if (freshPrefs)
        {
            PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "telrario-prefs-" + Environment.ProcessId + ".txt");
            PlayerPrefs.DeleteAll();
        }
    }

    public static bool StepUntil(Func<bool> condition, float seconds = 20f)
    {
        var watch = Stopwatch.StartNew();
        while (!condition() && watch.Elapsed.TotalSeconds < seconds)
        {
            EngineLoop.Step();
            Thread.Sleep(5);
        }
        return condition();
    }

    // Lets the requests and callbacks the scene has started finish while it is loaded, so none reaches the next test.
    public static void Settle()
    {
        for (int i = 0; i < 4; i++)
        {
            var done = new ManualResetEventSlim();
            ExternalThreadExecuter.Instance.Run(done.Set);
            StepUntil(() => done.IsSet, 60f);
            for (int frame = 0; frame < 10; frame++)
            {
                EngineLoop.Step();
                Thread.Sleep(10);
            }
        }
    }
}
