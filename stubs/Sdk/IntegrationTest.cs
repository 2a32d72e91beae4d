// Stand-in for Unity Test Tools' IntegrationTest: logs Pass/Fail as UTT does and records them in Results for the runner in tests/.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class IntegrationTest
{
    public const string PassMessage = "IntegrationTest Pass";
    public const string FailMessage = "IntegrationTest Fail";

    public static class Results
    {
        public static bool Passed;
        public static readonly List<string> Failures = new List<string>();

        public static void Reset()
        {
            Passed = false;
            Failures.Clear();
        }
    }

    public static void Pass(GameObject go)
    {
        Results.Passed = true;
        Debug.Log(PassMessage + " (" + go.name + ")");
    }

    public static void Fail(string reason)
    {
        Results.Failures.Add(reason);
        Debug.Log(FailMessage + ": " + reason);
    }

    public static void Fail(GameObject go, string reason)
    {
        Fail(reason + " (" + go.name + ")");
    }

    public static void Assert(bool condition, string message)
    {
        if (condition)
        {
            Debug.Log(PassMessage);
        }
        else
        {
            Fail(message);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DynamicTestAttribute : Attribute
    {
        public readonly string SceneName;

        public DynamicTestAttribute(string sceneName)
        {
            SceneName = sceneName;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SucceedWithAssertions : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TimeoutAttribute : Attribute
    {
        public float timeout;

        public TimeoutAttribute(float seconds)
        {
            timeout = seconds;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class IgnoreAttribute : Attribute
    {
    }
}
