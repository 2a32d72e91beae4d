using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs each Unity Test Tools integration test as UTT does: load its scene, add the test component,
// run frames until IntegrationTest.Pass or a failure (failed assert, Fail, logged error or exception) or its timeout.
public class IntegrationTestRunner
{
    // [Ignore]d tests are left out, as UTT skips them. The data-server tests run beside the backend stand-in.
    public static IEnumerable<object[]> Tests(bool backend)
    {
        return typeof(IntegrationTestRunner).Assembly.GetTypes()
            .Where(t => t.IsDefined(typeof(IntegrationTest.DynamicTestAttribute)) && !t.IsDefined(typeof(IntegrationTest.IgnoreAttribute)))
            .Where(t => (t.Namespace == "UnitTest.DataServer") == backend)
            .Select(t => new object[] { t.FullName });
    }

    [Theory]
    [MemberData(nameof(Tests), false)]
    public void Run(string testName)
    {
        RunTest(testName, BackendFixture.DeadUrl);
    }

    internal static void RunTest(string testName, string functionsUrl)
    {
        var type = typeof(IntegrationTestRunner).Assembly.GetType(testName);
        var failures = IntegrationTest.Results.Failures;
        float timeout = type.GetCustomAttribute<IntegrationTest.TimeoutAttribute>()?.timeout ?? 5f;
        BackendFixture.NewWorld(functionsUrl);
        IntegrationTest.Results.Reset();
        Application.QuietLog = true;
        Application.logMessageReceived += OnLog;
        try
        {
            SceneManager.LoadScene(type.GetCustomAttribute<IntegrationTest.DynamicTestAttribute>().SceneName);
            // The load happens on the next frame; the test is added to the loaded scene, as UTT's runner does.
            EngineLoop.Step();
            new GameObject(type.Name).AddComponent(type);
            var watch = Stopwatch.StartNew();
            while (!IntegrationTest.Results.Passed && failures.Count == 0 && watch.Elapsed.TotalSeconds < timeout)
            {
                EngineLoop.Step();
            }
            if (functionsUrl != BackendFixture.DeadUrl)
            {
                BackendFixture.Settle();
            }
        }
        finally
        {
            Application.logMessageReceived -= OnLog;
        }
        Assert.True(failures.Count == 0, failures.Count + " failures:\n" + string.Join("\n", failures.Take(10)));
        Assert.True(IntegrationTest.Results.Passed, "no IntegrationTest.Pass within " + timeout + " s");
    }

    private static void OnLog(string message, string stackTrace, LogType logType)
    {
        if (logType == LogType.Error || logType == LogType.Exception || logType == LogType.Assert)
        {
            IntegrationTest.Results.Failures.Add(logType + ": " + message);
        }
    }
}

[Collection("Backend")]
public class BackendIntegrationTestRunner
{
    [Theory]
    [MemberData(nameof(IntegrationTestRunner.Tests), true, MemberType = typeof(IntegrationTestRunner))]
    public void Run(string testName)
    {
        IntegrationTestRunner.RunTest(testName, BackendFixture.FunctionsUrl);
    }
}
