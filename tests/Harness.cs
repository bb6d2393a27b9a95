/*
 * Runs a server and game clients as separate dotnet processes. Commands go to each process's
 * standard input, and a background thread queues each client's output lines. Show marks the end of
 * one `show` dump with a click on a unique unknown name; WaitFor and WaitGone repeat Show every
 * 200 ms until a regex matches or stops matching. Session builds states in steps: Lobby logs
 * clients in, Room has the second client join the first one's room, and Match starts the game. The
 * assembly attribute turns off parallel test collections.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A server and example clients as processes, driven through standard input and read through `show`.
/// </summary>
public sealed class Session : IDisposable
{
    public static readonly string[] Names = { "Alice", "Bob" };

    private readonly Process server;
    private readonly List<Client> clients = new List<Client>();
    public int Port { get; }

    private Session(int count)
    {
        // Binding to port 0 makes the system pick a free port, which is read and released for the
        // server to use.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        server = Client.Run("PhotonServer.dll", Port.ToString(), null);
        string line;
        // Clients are started only once the server prints a line starting with "listening", or
        // once its output closes.
        while ((line = server.StandardOutput.ReadLine()) != null && !line.StartsWith("listening"))
        {
        }
        for (int i = 0; i < count; i++)
        {
            clients.Add(new Client(Port));
        }
    }

    public Client this[int i] => clients[i];

    public static Session Start(int clients)
    {
        return new Session(clients);
    }

    public static Session Lobby(int count)
    {
        // `count` can be at most two, the length of Names.
        var session = new Session(count);
        for (int i = 0; i < count; i++)
        {
            session[i].Send("type LoginInput " + Names[i]);
            session[i].Send("click Login");
        }
        for (int i = 0; i < count; i++)
        {
            session[i].WaitFor(@"^Text .*playersInLobby = \d");
        }
        return session;
    }

    public static Session Room()
    {
        var session = Lobby(2);
        session[0].Send("click CreateRoom");
        session[0].WaitFor(@"roomName = Room N\. \d+");
        session[1].WaitFor(@"^Text .*lobbyRoomListing/.* = Room N\.");
        session[1].Send("click Room(Clone)");
        session[0].WaitFor(@"^Button .*startGameButton = interactable");
        return session;
    }

    public static Session Match()
    {
        var session = Room();
        session[0].Send("click startGameButton");
        for (int i = 0; i < 2; i++)
        {
            session[i].WaitFor("^scene Game");
            session[i].WaitFor("^player ");
        }
        return session;
    }

    public void Dispose()
    {
        foreach (var client in clients)
        {
            client.Dispose();
        }
        // Clients are stopped before the server.
        Client.Kill(server);
    }
}

public sealed class Client : IDisposable
{
    private readonly Process process;
    private readonly BlockingCollection<string> lines = new BlockingCollection<string>();
    private int marks;

    public Client(int port)
    {
        process = Run("Example.dll", "", "127.0.0.1:" + port);
        var reader = new Thread(() =>
        {
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        });
        reader.IsBackground = true;
        reader.Start();
    }

    internal static Process Run(string dll, string args, string server)
    {
        var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, dll) + " " + args)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = false,
            UseShellExecute = false,
            WorkingDirectory = AppContext.BaseDirectory,
        };
        if (server != null)
        {
            // Only clients get the variable; the server gets its port as an argument.
            info.Environment["PHOTON_SERVER"] = server;
        }
        return Process.Start(info);
    }

    internal static void Kill(Process process)
    {
        try
        {
            // After a quit the process has 3 s to exit before it is killed together with its child
            // processes.
            if (!process.WaitForExit(3000))
            {
                process.Kill(true);
            }
        }
        catch (InvalidOperationException)
        {
        }
    }

    public void Send(string command)
    {
        try
        {
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
        }
        catch (IOException)
        {
        }
    }

    /// <summary>
    /// One `show` output; a click on a name that does not exist marks where it ends.
    /// </summary>
    public string Show(string name = null)
    {
        string mark = "__mark" + (++marks);
        Send(name == null ? "show" : "show " + name);
        Send("click " + mark);
        var screen = new List<string>();
        var deadline = DateTime.Now.AddSeconds(30);
        // Every take waits only for the time left before a shared 30 s deadline. Lines left in the
        // queue by earlier commands are included too.
        while (lines.TryTake(out string line, deadline - DateTime.Now > TimeSpan.Zero ? deadline - DateTime.Now : TimeSpan.Zero))
        {
            // The client's reply to the unknown click carries the mark, so everything before it
            // belongs to this dump.
            if (line.Contains(mark))
            {
                break;
            }
            screen.Add(line);
        }
        return string.Join("\n", screen);
    }

    public string WaitFor(string regex, int seconds = 30, string showName = null)
    {
        var deadline = DateTime.Now.AddSeconds(seconds);
        string screen;
        do
        {
            screen = Show(showName);
            var match = screen.Split('\n').FirstOrDefault(l => Regex.IsMatch(l, regex));
            if (match != null)
            {
                return match;
            }
            Thread.Sleep(200);
        }
        while (DateTime.Now < deadline && !process.HasExited);
        throw new Xunit.Sdk.XunitException("no line matches " + regex + " in:\n" + screen);
    }

    public void WaitGone(string regex, int seconds = 30, string showName = null)
    {
        var deadline = DateTime.Now.AddSeconds(seconds);
        string screen;
        do
        {
            screen = Show(showName);
            if (!screen.Split('\n').Any(l => Regex.IsMatch(l, regex)))
            {
                return;
            }
            Thread.Sleep(200);
        }
        while (DateTime.Now < deadline);
        throw new Xunit.Sdk.XunitException("a line still matches " + regex + " in:\n" + screen);
    }

    public bool WaitExit(int seconds)
    {
        return process.WaitForExit(seconds * 1000);
    }

    public void Dispose()
    {
        Send("quit");
        Kill(process);
    }
}
