using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the game as the example host joins it, against the stand-in server started here on a free
/// loopback port, with the HTTP proxy pointed at it and a throwaway PlayerPrefs file.
/// </summary>
public abstract class GameTest : IDisposable
{
    /// <summary>
    /// Holds the files that Serve writes, so the game's web requests read them through the proxy
    /// that Boot sets.
    /// </summary>
    protected static readonly string www = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// The static initializers run in the order they are written, so www exists before Boot opens
    /// the server on it. The server is started once and then shared by every test in the process,
    /// which is why test parallelization is turned off.
    /// </summary>
    protected static readonly PhotonStandInServer server = Boot();
    protected readonly StringWriter log = new StringWriter();
    readonly TextWriter console = Console.Out;
    readonly List<Process> games = new List<Process>();

    static PhotonStandInServer Boot()
    {
        PhotonStandInServer started = new PhotonStandInServer(0, www);
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + started.Port);
        Scenes.Register();
        return started;
    }

    protected GameTest()
    {
        Serve("menureklam.txt", "1");
        Serve("olureklam.txt", "1");
        Serve("versionAndroid.txt", "v2.0");
        Serve("servermessage.txt", "Double money this weekend");
        Engine.Reset();
        PhotonNetwork.Disconnect();
        // Disconnect only asks to leave, so this polls until the server has dropped our player.
        // Otherwise a player from the last test would still be counted here.
        Until(() => ServerHolds(s => s.players.Count == 0));
        // Clears under the same lock that ServerHolds takes.
        lock (server) server.rooms.Clear();
        PhotonNetwork.isMessageQueueRunning = true;
        PhotonNetwork.PhotonServerSettings.ServerPort = server.Port;
        GameSettings.errorText = string.Empty;
        PlayerPrefs.file = Path.Combine(www, Guid.NewGuid() + ".json");
        // Redirected last, so log only holds output written during the test itself.
        Console.SetOut(log);
    }

    public void Dispose()
    {
        Console.SetOut(console);
        // Kills any SecondGame processes so they do not outlive the test.
        games.ForEach(g => g.Kill());
    }

    protected static void Serve(string file, string text) => File.WriteAllText(Path.Combine(www, file), text);

    /// <summary>Loads the first scene and runs until the menu has connected.</summary>
    protected static void Start()
    {
        Engine.Load("_Version");
        Engine.Run(2);
    }

    protected static ConnectMenu Menu => Object.FindObjectOfType<ConnectMenu>();
    protected static RoomNGUI_Controller Hud => Object.FindObjectOfType<RoomNGUI_Controller>();

    /// <summary>
    /// Searches every root's whole tree on a snapshot of the roots. When names repeat, the last
    /// match wins. Linq's Last throws when no object has the name.
    /// </summary>
    protected static GameObject Find(string name) =>
        Engine.roots.ToArray().SelectMany(r => r.GetComponentsInChildren<Transform>()).Last(t => t.name == name).gameObject;

    protected static string Text(string name) => Find(name).GetComponent<UILabel>().text;

    /// <summary>The text of each row under the grid, its labels joined by '|'.</summary>
    protected static string[] Rows(string grid) =>
        Find(grid).transform.Cast<Transform>().Select(r => string.Join("|", r.GetComponentsInChildren<UILabel>().Select(l => l.text))).ToArray();

    protected static void ClickGui(string text, int index = 0)
    {
        // Matches a control by its text or by its kind, and index picks the nth match. The click
        // lands one pixel inside the top-left corner of the control.
        Rect r = GUI.controls.Where(c => c.text == text || c.kind == text).ElementAt(index).rect;
        Engine.Click(r.x + 1, r.y + 1);
    }

    protected static void CreateRoom(string name, string mode)
    {
        Menu.act_JoinServer(0);
        Engine.Run(1);
        Menu.act_CreateRoom();
        Menu.act_CreateGameMode(mode);
        Find("lbl_RoomName").GetComponent<UILabel>().text = name;
        Menu.act_CreateBattle();
        Engine.Run(2);
    }

    /// <summary>Starts a second game, the example host in its own process, with these commands.</summary>
    protected void SecondGame(string commands)
    {
        // The second game finds the shared server through PHOTON_PORT. It gets its own
        // PLAYERPREFS_FILE so its stored name and settings do not mix with ours.
        ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true };
        start.Environment["PHOTON_PORT"] = server.Port.ToString();
        start.Environment["PLAYERPREFS_FILE"] = Path.Combine(www, Guid.NewGuid() + ".json");
        Process game = Process.Start(start);
        games.Add(game);
        // Drains the child's output without waiting, so a full pipe cannot stall it.
        game.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
        // WriteLine sends the whole string, so each '\n' inside it starts a new command line.
        game.StandardInput.WriteLine(commands);
        game.StandardInput.Flush();
    }

    /// <summary>Waits in real time until the server holds what the condition asks.</summary>
    protected static void Until(Func<bool> condition)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!condition())
        {
            // Polls every 50 ms and fails the test once 30 real seconds have passed.
            Assert.True(watch.Elapsed.TotalSeconds < 30, "timed out");
            Thread.Sleep(50);
        }
    }

    protected static T ServerHolds<T>(Func<PhotonStandInServer, T> condition)
    {
        lock (server) return condition(server);
    }
}
