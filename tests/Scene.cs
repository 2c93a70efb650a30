/*
 * Builds a fresh mascot scene for each test, drives it with player commands and captures all
 * console output in a buffer. The constructor redirects the console and resets the mouse. It gives
 * persistent data a new temp directory and points web requests at a shared test server or a dead
 * port. It also clears both singletons' cached instances so nothing carries over from an earlier
 * scene. Next clears the buffer first, so its result holds only its own commands' output. Dispose
 * must run to unload the scene and restore stdout and the time zone.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The mascot scene as the example's player builds it, driven with the player's commands, each
// followed by a frame; what the player prints is kept in log.
public sealed class Scene : IDisposable
{
    static readonly TextWriter stdout = Console.Out;
    static readonly string timeZone = Environment.GetEnvironmentVariable("TZ");
    /// <summary>
    /// The test server starts once per process, on the first scene that needs it; later scenes
    /// reuse its port.
    /// </summary>
    static readonly Lazy<int> server = new Lazy<int>(() =>
    {
        int port = FreePort();
        Server.Start(port);
        return port;
    });
    readonly StringWriter output = new StringWriter();

    public Scene(string savedSettings = null, bool serverUp = true)
    {
        Console.SetOut(output);
        Input.mousePosition = default;
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        if (savedSettings != null) File.WriteAllText(SettingsFile, savedSettings);
        Environment.SetEnvironmentVariable("UNITY_WEB_REDIRECT", $"http://127.0.0.1:{(serverUp ? server.Value : FreePort())}");
        foreach (Type singleton in new[] { typeof(SaveManager), typeof(DownloadManager) }) singleton.GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Player.Load("mascot");
    }

    /// <summary>
    /// Port 0 lets the system pick a free port; the listener stops at once, so the port is only
    /// likely to stay free.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    // DateTime.Now at the given hour, by choosing the time zone; null for the machine's own.
    public static void SetLocalHour(int? hour)
    {
        // Example: at UTC hour 10, asking for hour 3 gives (3 - 10 + 24) % 24 = 17, which is over
        // 14 and becomes -7. TZ is then Etc/GMT+7, which is UTC-7, so the local hour is 3.
        int offset = ((hour ?? 0) - DateTime.UtcNow.Hour + 24) % 24;
        if (offset > 14) offset -= 24;
        Environment.SetEnvironmentVariable("TZ", hour == null ? timeZone : $"Etc/GMT{-offset:+0;-0;+0}");
        // Clearing the cache makes DateTime.Now pick up the new TZ.
        TimeZoneInfo.ClearCachedData();
    }

    public static string SettingsFile => Path.Combine(Application.persistentDataPath, "appsettings.json");
    public static AppSettings Saved => JsonUtility.FromJson<AppSettings>(File.ReadAllText(SettingsFile));
    public string log => output.ToString();
    public Character character => Get<Character>("Character");

    /// <summary>
    /// Returns the most recently added object with that name. Get throws when no object matches,
    /// since Find returns null.
    /// </summary>
    public static GameObject Find(string name) => PlayerLoop.objects.LastOrDefault(o => o.name == name);
    public static T Get<T>(string name) => Find(name).GetComponent<T>();

    public void Run(params string[] commands)
    {
        foreach (string command in commands)
        {
            Player.Command(command);
            PlayerLoop.RunFrame(1f / 60);
        }
    }

    public string Next(params string[] commands)
    {
        output.GetStringBuilder().Clear();
        Run(commands);
        return log;
    }

    public void Dispose()
    {
        PlayerLoop.Unload();
        Console.SetOut(stdout);
        SetLocalHour(null);
    }
}
