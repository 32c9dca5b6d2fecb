// Test helper: the scene of the start (Scene.Start) with the server stand-in in process, driven by
// the start's own commands, with frames in virtual time.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FarkleStandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Play : IDisposable
{
    public readonly FarkleServer Server;
    public readonly string Address;
    public readonly string Prefs = Path.GetTempFileName();
    public readonly StringWriter Log = new StringWriter(), Out = new StringWriter();

    /// <summary>A new launch with its own server stand-in; a returning player has launched the game before (the same PlayerPrefs file).</summary>
    public Play(string user = null, bool returning = true, bool tamper = false)
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        Server = new FarkleServer(port, Path.Combine(AppContext.BaseDirectory, "users.txt")) { TamperSignatures = tamper };
        Server.Start();
        Address = "http://127.0.0.1:" + port + "/";
        File.Delete(Prefs);
        if (returning) File.WriteAllText(Prefs, "IsFirstPlay\t1\nFlurryOK\t1\n");
        Launch(user);
    }

    public void Launch(string user, string serverAddress = null)
    {
        Host.Reset();
        FB_Controller.OnAuthCallback = FB_Controller.OnAuthError = FB_Controller.OnAuthTimeout = null;
        FB_Controller.IsLoggedIn = false;
        Controllers.PLController = null;
        Host.Log = Log;
        Host.Out = Out;
        Scene.Start(serverAddress ?? Address, Address, user, Prefs);
        Run(0.5f);
    }

    /// <summary>Logs in through the menu's button, waits for the player's data and the leaderboard, and closes the daily bonus.</summary>
    public void Login()
    {
        Do("tap LoginWithFB");
        Until(() => Controllers.PLController.Me != null && Controllers.PLController.ShowHideBtn.controlIsEnabled);
        Run(2);
        if (Enabled("CloseBonus")) Do("tap CloseBonus");
    }

    public User User(string name)
    {
        lock (Server) return Server.Users.Values.First(u => u.Name == name);
    }

    public string Do(string command)
    {
        string result = Display.Command(command);
        Run(0.2f);
        return result;
    }

    /// <summary>Runs frames of 50 ms of game time; the clock waits while HTTP requests are out.</summary>
    public void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += 0.05f)
        {
            for (int wait = 0; WWW.InFlight > 0 && wait < 5000; wait++) Thread.Sleep(1);
            Host.Frame(0.05f);
        }
    }

    public void Until(Func<bool> condition, float seconds = 20)
    {
        for (float t = 0; t < seconds && !condition(); t += 0.05f)
        {
            Run(0.05f);
            Thread.Sleep(1);
        }
        Assert.True(condition(), "timed out; log:\n" + Log);
    }

    public string Look() { return Display.Look(); }

    public DeskController Desk { get { return Controllers.Desk; } }

    /// <summary>Throws these numbers onto the desk places 0, 1, 2... through the desk's ManuallyGenerated and ManuallyPlaces.</summary>
    public void Throw(params int[] numbers)
    {
        Desk.ManuallyGenerated.Clear();
        Desk.ManuallyPlaces.Clear();
        Desk.ManuallyGenerated.AddRange(numbers.Select(n => n - 1));
        Desk.ManuallyPlaces.AddRange(Enumerable.Range(0, numbers.Length));
        Assert.Equal("tapped Roll", Do("tap Roll"));
        Run(1.1f);
    }

    /// <summary>A throw without scoring dice, then the farkle's animation that ends the round.</summary>
    public void Farkle()
    {
        Throw(2, 2, 3, 4, 6, 3);
        Run(1.6f);
    }

    /// <summary>Clicks the dice on these desk places.</summary>
    public void Pick(params int[] places)
    {
        foreach (int p in places) Do("click " + (-30 + 10 * p) + " 5");
    }

    public bool Enabled(string button) { return Look().Contains(" " + button + " [button]"); }

    public bool Shows(string text) { return Look().Contains(text); }

    public void Dispose()
    {
        string errors = string.Join("\n", Host.Exceptions);
        Host.Reset();
        Server.Stop();
        File.Delete(Prefs);
        Assert.True(errors.Length == 0, errors);
    }
}
