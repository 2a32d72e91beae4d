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
    // [Ignore]d tests are left out, as UTT skips them.
    public static IEnumerable<object[]> Tests()
    {
        return typeof(IntegrationTestRunner).Assembly.GetTypes()
            .Where(t => t.IsDefined(typeof(IntegrationTest.DynamicTestAttribute)) && !t.IsDefined(typeof(IntegrationTest.IgnoreAttribute)))
            .Select(t => new object[] { t.FullName });
    }

    [Theory]
    [MemberData(nameof(Tests))]
    public void Run(string testName)
    {
        var type = typeof(IntegrationTestRunner).Assembly.GetType(testName);
        var failures = IntegrationTest.Results.Failures;
        float timeout = type.GetCustomAttribute<IntegrationTest.TimeoutAttribute>()?.timeout ?? 5f;
        EngineLoop.Reset();
        IntegrationTest.Results.Reset();
        Application.QuietLog = true;
        Application.logMessageReceived += OnLog;
        try
        {
            Scenes.SceneBuilders.RegisterAll();
            SceneManager.LoadScene(type.GetCustomAttribute<IntegrationTest.DynamicTestAttribute>().SceneName);
            // The load happens on the next frame; the test is added to the loaded scene, as UTT's runner does.
            EngineLoop.Step();
            new GameObject(type.Name).AddComponent(type);
            var watch = Stopwatch.StartNew();
            while (!IntegrationTest.Results.Passed && failures.Count == 0 && watch.Elapsed.TotalSeconds < timeout)
            {
                EngineLoop.Step();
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
