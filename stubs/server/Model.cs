// Stand-in for the dice game's server and for Facebook, written for local play and tests.
namespace FarkleStandIn;

public class User
{
    public string Name, FirstName, Token, BannerLink, Secret;
    public long Uid;
    public int Chips, Score, Rating, Wins, LastDay, Subscribe, NextSeq;
    public bool Plays, Expired;
    public List<long> Friends = new();
    public List<string> Queue = new();
    public Dictionary<int, (User To, string Msg)> Held = new();

    public void Reset() { Queue.Clear(); Held.Clear(); NextSeq = 0; }
}

public class Post { public long From, To; public string Message, Link; }

public class Table
{
    public string Oid, Ona, Opic, RivalPic;
    public int Bet, Type, RivalChips;
    public bool Blitz;
    public long RivalUid;
}

public static class Program
{
    public static void Main(string[] args)
    {
        int port = 8765;
        var env = Environment.GetEnvironmentVariable("FARKLE_SERVER");
        if (!string.IsNullOrEmpty(env))
        {
            var m = System.Text.RegularExpressions.Regex.Match(env, @":(\d+)");
            if (m.Success) port = int.Parse(m.Groups[1].Value);
            else if (int.TryParse(env, out var p)) port = p;
        }
        string users = Path.Combine(AppContext.BaseDirectory, "users.txt");
        bool tamper = false;
        for (int i = 0; i < args.Length; i++)
            switch (args[i])
            {
                case "--port": port = int.Parse(args[++i]); break;
                case "--users": users = args[++i]; break;
                case "--tamper": tamper = true; break;
            }
        var server = new FarkleServer(port, users) { TamperSignatures = tamper };
        server.Start();
        Console.WriteLine($"stand-in server listening on http://127.0.0.1:{port}/");
        var done = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; done.Set(); };
        AppDomain.CurrentDomain.ProcessExit += (_, _) => done.Set();
        done.Wait();
        server.Stop();
    }
}
