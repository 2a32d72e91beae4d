using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;

// The program (Host.dll, copied beside the tests) started in a scene (Game unless named) in its own working folder, which
// holds its PlayerPrefs.txt (its login); driven by typed lines and read through its output lines.
public sealed class GameProcess : IDisposable
{
    public readonly string Folder;
    private readonly Process process;
    private readonly List<string> lines = new List<string>();

    public GameProcess(string config, string folder = null, string scene = "Game")
    {
        Folder = folder ?? Directory.CreateTempSubdirectory("telrario-").FullName;
        var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            WorkingDirectory = Folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        foreach (var argument in new[] { Path.Combine(AppContext.BaseDirectory, "Host.dll"), scene, "-configFile", config })
        {
            info.ArgumentList.Add(argument);
        }
        process = new Process { StartInfo = info };
        process.OutputDataReceived += (s, e) =>
        {
            lock (lines)
            {
                lines.Add(Regex.Replace(e.Data ?? string.Empty, "<[^>]+>", string.Empty));
            }
        };
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    // A config in ConfigReader's format for a server or a client of 127.0.0.1:port.
    public static string Config(int port, bool isServer, string compatibleVersion = "")
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "{'network-params': {'ip': '127.0.0.1', 'port': " + port + ", 'isServer': " + isServer.ToString().ToLower() + ", 'portMin': " + port + ", 'portMax': " + port + ", 'maxPlayers': 8, 'ServerToken': 'server', 'MasterToken': 'qwerty', 'CompatibleVersions': [" + compatibleVersion + "]}, 'firebase-params': {'UpdateInterval': 1, 'ClientsCountUpdateInterval': 1, 'FuncToken': 'func-token'}}");
        return path;
    }

    // A free port below the system's ephemeral range, so that no socket another process opens meanwhile takes it before
    // the server binds it.
    public static int FreePort()
    {
        var random = new Random();
        while (true)
        {
            int port = random.Next(20000, 32000);
            try
            {
                using (new UdpClient(port))
                {
                    return port;
                }
            }
            catch (SocketException)
            {
            }
        }
    }

    public int Count(string pattern)
    {
        lock (lines)
        {
            return lines.Count(line => Regex.IsMatch(line, pattern));
        }
    }

    // The last output line matching the pattern, or null.
    public string Last(string pattern)
    {
        lock (lines)
        {
            return lines.LastOrDefault(line => Regex.IsMatch(line, pattern));
        }
    }

    // Steps the in-process engine until the output has count lines matching the pattern.
    public bool WaitFor(string pattern, int count = 1, float seconds = 20f)
    {
        return BackendFixture.StepUntil(() => Count(pattern) >= count, seconds);
    }

    // Types "screen" until a line of it contains the text.
    public bool Shows(string text, float seconds = 20f)
    {
        return Shows(line => line.Contains(text), seconds);
    }

    // Types "screen" until a line of it matches the pattern.
    public bool ShowsMatch(string pattern, float seconds = 20f)
    {
        return Shows(line => Regex.IsMatch(line, pattern), seconds);
    }

    private bool Shows(Func<string, bool> match, float seconds)
    {
        var watch = Stopwatch.StartNew();
        while (watch.Elapsed.TotalSeconds < seconds)
        {
            int start;
            lock (lines)
            {
                start = lines.Count;
            }
            Type("screen");
            if (BackendFixture.StepUntil(() => { lock (lines) { return lines.Skip(start).Any(match); } }, 0.5f))
            {
                return true;
            }
        }
        return false;
    }

    public override string ToString()
    {
        lock (lines)
        {
            // Its last lines besides the screens it printed.
            return string.Join("\n", lines.Where(line => !line.StartsWith("Canvas")).TakeLast(30));
        }
    }

    public void Type(string line)
    {
        process.StandardInput.WriteLine(line);
        process.StandardInput.Flush();
    }

    public void Kill()
    {
        process.Kill(true);
        process.WaitForExit();
    }

    public void Dispose()
    {
        if (!process.HasExited)
        {
            Kill();
        }
        try
        {
            Directory.Delete(Folder, true);
        }
        catch (IOException)
        {
        }
    }
}
