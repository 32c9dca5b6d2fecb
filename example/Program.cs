// The start: reads the settings, starts the server stand-in when none runs at the default address,
// builds the scene and runs frames in real time while it reads one command a line.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

/// <summary>
/// Runs the game without a device. It reads its settings from environment variables and, when the
/// default address is in use and nothing answers on port 8765, starts a local FarkleServer. It then
/// loads the scene and runs frames in real time. A background thread queues console lines, and the
/// frame loop takes at most one line per frame, handles wait and quit itself and passes any other
/// line to Display.Command.
/// </summary>
public static class Program
{
    const string DefaultServer = "http://127.0.0.1:8765/";

    static string Setting(string name, string fallback)
    {
        string value = Environment.GetEnvironmentVariable(name);
        // A variable that is set but empty counts as unset and yields the fallback.
        return string.IsNullOrEmpty(value) ? fallback : value;
    }

    public static void Main()
    {
        string server = Setting("FARKLE_SERVER", DefaultServer);
        string log = Setting("FARKLE_LOG", null);
        if (log != null) Host.Log = new StreamWriter(log, true) { AutoFlush = true };
        // The addresses are compared as strings, so another spelling of the same address starts no
        // server.
        if (server == DefaultServer && !Listening(8765))
        {
            new FarkleStandIn.FarkleServer(8765, Path.Combine(AppContext.BaseDirectory, "users.txt")).Start();
            Console.WriteLine("started the server stand-in at " + server);
        }
        Scene.Start(server, Setting("FARKLE_FACEBOOK", server), Setting("FARKLE_USER", null), Setting("FARKLE_PREFS", "farkle.prefs"));

        BlockingCollection<string> lines = new BlockingCollection<string>();
        // When input ends, quit is queued, so a piped script still stops the loop.
        new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.Add("quit"); }) { IsBackground = true }.Start();

        Stopwatch clock = Stopwatch.StartNew();
        double last = 0, waitUntil = 0;
        while (!Host.QuitRequested)
        {
            double now = clock.Elapsed.TotalSeconds;
            // The step is capped, so a 0.5 s stall reaches the scripts as 0.1 s.
            Host.Frame((float)Math.Min(now - last, 0.1));
            last = now;
            // One command a frame, after it, as a player's touches come in frames.
            if (now >= waitUntil && lines.TryTake(out string line))
            {
                Console.WriteLine("> " + line);
                string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 0 && words[0] == "quit") break;
                // "wait 2" holds the queue for two seconds while frames keep running. A wait line
                // with any other word count falls through to Display.Command, which answers with
                // the command list.
                if (words.Length == 2 && words[0] == "wait") waitUntil = now + double.Parse(words[1], CultureInfo.InvariantCulture);
                else Console.Write(Display.Command(line).TrimEnd('\n') + "\n");
            }
            Thread.Sleep(15);
        }
        Console.WriteLine("bye");
        // Exits the whole process, which also ends the reader thread and the server threads.
        Environment.Exit(0);
    }

    static bool Listening(int port)
    {
        try { using (TcpClient c = new TcpClient()) { c.Connect("127.0.0.1", port); return true; } }
        catch (SocketException) { return false; }
    }
}
