// Test helper: the game built through the start, with the server stand-in on a free local port and a fresh data folder.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Play : IDisposable
{
    public GameHost host;
    public WebApplication server;
    public string gameData;
    public string serverData;

    public Play(bool _server = true, string _gameData = null, string _serverData = null)
    {
        gameData = _gameData ?? Temp("game");
        serverData = _serverData ?? Temp("server");
        Environment.SetEnvironmentVariable("GAME_DATA", gameData);
        // Without the server the game's calls go to a local port where nothing listens: offline.
        Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:" + FreePort());
        if (_server)
        {
            int port = FreePort();
            server = GameServer.Start(port, serverData);
            Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:" + port);
        }
        host = GameHost.Start();
    }

    static string Temp(string _name)
    {
        string dir = Path.Combine(Path.GetTempPath(), "golf-" + _name + "-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    // Runs typed input lines as the player types them, and returns what the last one printed.
    public string Do(params string[] _lines)
    {
        string output = "";
        foreach (string line in _lines)
        {
            output = host.Execute(line);
        }
        return output;
    }

    public string Screen()
    {
        return host.Execute("screen");
    }

    // Frames run until the condition holds, up to a limit (network replies come in real time).
    public void WaitFor(Func<bool> _condition, int _frames = 3000)
    {
        for (int i = 0; i < _frames && !_condition(); i++)
        {
            EngineLoop.Frame();
            System.Threading.Thread.Sleep(2);
        }
        Assert.True(_condition(), "condition not reached; screen:\n" + Screen());
    }

    // A name typed in the rename dialog and sent: the dialog answers once the server has replied.
    public void Rename(string _name)
    {
        Do("type Canvas/UIChangeName/nameField " + _name, "press Canvas/UIChangeName Change");
        WaitFor(() => GameState.Instance.playerName == _name);
    }

    // Where the screen says a 3D button is: "cube Map at X Y" or "map course 1 at X Y".
    public string TapOn(string _label)
    {
        string line = Screen().Split('\n').First(l => l.StartsWith(_label + " at ") || l.StartsWith(_label + " (locked) at "));
        string[] words = line.Trim().Split(' ');
        return Do("tap " + words[words.Length - 2] + " " + words[words.Length - 1]);
    }

    // A saved game as a player would have it: _setup sets the game's state, the game's own SaveBase writes it;
    // restart on it with new Play(_gameData: dir).
    public static string Saved(Action<Play> _setup)
    {
        using (Play play = new Play())
        {
            _setup(play);
            GameState.Instance.SaveBase();
            return play.gameData;
        }
    }

    public void Dispose()
    {
        host.Quit();
        if (server != null)
        {
            server.StopAsync().Wait();
            server.DisposeAsync().AsTask().Wait();
        }
    }
}
