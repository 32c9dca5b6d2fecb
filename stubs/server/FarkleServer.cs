// Stand-in for the dice game's server and for Facebook, written for local play and tests.
using System.Collections.Specialized;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace FarkleStandIn;

public partial class FarkleServer
{
    public bool TamperSignatures;
    public Dictionary<long, User> Users = new();
    public List<Post> Posts = new();
    public Dictionary<string, Table> Tables = new();
    public List<string[]> Registrations = new();
    readonly Dictionary<string, string> pending = new();
    readonly HttpListener listener = new();
    readonly int port;

    string Base => $"http://127.0.0.1:{port}/";
    static int Today => (int)(DateTime.UtcNow - DateTime.UnixEpoch).TotalDays;

    public FarkleServer(int port, string usersFile)
    {
        this.port = port;
        var friends = new List<(User, string)>();
        foreach (var line in File.ReadAllLines(usersFile))
        {
            var f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (f.Length < 12 || f[0].StartsWith('#')) continue;
            var u = new User
            {
                Name = f[0], Uid = long.Parse(f[1]), FirstName = f[2], Token = f[3],
                Chips = int.Parse(f[4]), Score = int.Parse(f[5]), Rating = int.Parse(f[6]), Wins = int.Parse(f[7]),
                Plays = f[8] == "1", Expired = f[9] == "1", BannerLink = f[10] == "-" ? null : f[10],
            };
            Users[u.Uid] = u;
            friends.Add((u, f[11]));
        }
        foreach (var (u, list) in friends)
            foreach (var n in list.Split(','))
                if (ByName(n) is User v && v != u)
                {
                    if (!u.Friends.Contains(v.Uid)) u.Friends.Add(v.Uid);
                    if (!v.Friends.Contains(u.Uid)) v.Friends.Add(u.Uid);
                }
    }

    public void Start()
    {
        listener.Prefixes.Add(Base);
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext c;
                try { c = listener.GetContext(); } catch { break; }
                ThreadPool.QueueUserWorkItem(_ => Serve(c));
            }
        }) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        try { listener.Stop(); listener.Close(); } catch { }
    }

    class Reply { public int Status = 200; public string Type = "text/plain", Location; public byte[] Body = []; }
    static Reply Text(string s, int status = 200, string type = "text/plain") => new() { Status = status, Type = type, Body = Encoding.UTF8.GetBytes(s) };
    static Reply Json(string s, int status = 200) => Text(s, status, "application/json");

    void Serve(HttpListenerContext c)
    {
        var res = c.Response;
        try
        {
            string form = "";
            if (c.Request.HasEntityBody) using (var r = new StreamReader(c.Request.InputStream)) form = r.ReadToEnd();
            Reply rep;
            lock (this) rep = Route(c.Request, form);
            res.StatusCode = rep.Status;
            res.ContentType = rep.Type;
            if (rep.Location != null) res.AddHeader("Location", rep.Location);
            res.ContentLength64 = rep.Body.Length;
            res.OutputStream.Write(rep.Body);
        }
        catch (Exception e)
        {
            try { res.StatusCode = 500; res.OutputStream.Write(Encoding.UTF8.GetBytes(e.Message)); } catch { }
        }
        finally { try { res.Close(); } catch { } }
    }

    Reply Route(HttpListenerRequest rq, string form)
    {
        var q = rq.QueryString;
        var path = rq.Url.AbsolutePath;
        switch (path)
        {
            case "/farkle.php": return Game(q);
            case "/auth.php": pending[q["id"] ?? ""] = q["access_token"]; return Text("Logged in, return to the game.");
            case "/fl": Registrations.Add([q["a"], q["u"], q["p"]]); return Text("ok");
            case "/login": return ByName(q["user"]) is User u ? Text(u.Token) : Text("no such user", 404);
            case "/fql": return Fql(q["q"] ?? "", q["access_token"]);
            // The Facebook login dialog is answered here by OAuth, with the user taken from the
            // user cookie.
            case "/dialog/oauth": return OAuth(q["redirect_uri"], Cookie(rq.Headers["Cookie"], "user"));
        }
        // Unlike Facebook's real pictures, every picture here is the same blank white PNG, 100 by
        // 40 for the banner and 50 by 50 for any user.
        if (path.StartsWith("/pic/") && path.EndsWith(".png"))
            return new Reply { Type = "image/png", Body = path == "/pic/banner.png" ? Png(100, 40) : Png(50, 50) };
        var m = Regex.Match(path, @"^/(\w+)/feed$");
        if (m.Success && rq.HttpMethod == "POST") return Feed(m.Groups[1].Value, HttpUtility.ParseQueryString(form), q);
        return Text("not found", 404);
    }

    Reply Game(NameValueCollection q)
    {
        string S(string k) => q[k] ?? "";
        int I(string k) => int.TryParse(q[k], out var v) ? v : 0;
        User U(string k) => long.TryParse(q[k], out var v) ? Users.GetValueOrDefault(v) : null;
        bool Ok(User x, string k) => x != null && S("k") == Md5(Sec(x) + k);
        var u = U("uid");
        switch (S("m"))
        {
            case "10":
                var t = RandomNumberGenerator.GetString(Alnum, 14) + "." + RandomNumberGenerator.GetString(Alnum, 8);
                pending[t] = null;
                return Text(t);
            case "0":
                return Text(pending.GetValueOrDefault(S("id")) is string x ? "access_token=" + x : "");
            case "1":
            {
                if (u == null || u.Token != S("token")) return Json("{}");
                u.Secret = SecretOf(u.Token);
                if (!u.Plays) { u.Plays = true; u.Chips = 1000; }
                int dt = Today;
                var k = Md5((TamperSignatures ? "TAMPERED" : "SIGNATURE_SALT_PLACEHOLDER") + u.Chips + u.Subscribe + u.Wins + u.Score + u.LastDay + u.Rating + dt);
                var js = $"{{\"c\":{u.Chips},\"s\":{u.Score},\"r\":{u.Rating},\"w\":{u.Wins},\"d\":{u.LastDay},\"s2\":{u.Subscribe},\"dt\":{dt},\"k\":\"{k}\"}}";
                u.LastDay = dt;
                return Json(js);
            }
            case "2":
            {
                var list = q["uids"] == null ? Users.Values : S("uids").Split(',')
                    .Select(s => long.TryParse(s.Trim(' ', '\'', '"'), out var v) ? Users.GetValueOrDefault(v) : null)
                    .Where(p => p != null).Distinct();
                return Json("{\"data\":[" + string.Join(",", list.Where(p => p.Plays).Select(p =>
                    $"{{\"uid\":{p.Uid},\"ChipsCount\":{p.Chips},\"Score\":{p.Score},\"Raiting\":{p.Rating},\"TotalWins\":{p.Wins}}}")) + "]}");
            }
            case "3" or "4":
                if (!Ok(u, S("c") + S("uid")) || !int.TryParse(S("c"), out var c)) return Text("bad key");
                if (S("m") == "4") u.Chips = c; else u.Score = c;
                return Text(Md5(Sec(u) + S("c") + "hello world"));
            case "41":
                if (u == null || S("k") != Md5("YOUR_RATING_SALT" + S("c") + S("w") + S("uid"))) return Text("bad key");
                u.Rating = I("c"); u.Wins = I("w");
                return Text("ok");
            case "11":
                if (!Ok(u, S("r") + S("uid") + S("st"))) return Text("bad key");
                u.Subscribe = I("st");
                return Text("");
            case "12":
            {
                User from = U("fu"), to = U("tu");
                if (to == null || !Ok(from, S("r") + S("fu") + S("tu"))) return Text("bad key");
                if (from.Chips < 100) return Text("not enough chips");
                from.Chips -= 100; to.Chips += 100;
                return Text("");
            }
            case "7":
                return Json("{\"Data\":[" + string.Join(",", Tables.Values.Where(b => b.RivalUid == 0 && b.Type == I("t")).Select(b =>
                    $"{{\"oid\":{J(b.Oid)},\"bet\":{b.Bet},\"opic\":{J(b.Opic)},\"ona\":{J(b.Ona)},\"bli\":{(b.Blitz ? "true" : "false")}}}")) + "]}");
            case "8":
                Tables[S("oid")] = new Table { Oid = S("oid"), Bet = I("bet"), Type = I("t"), Blitz = S("bli") == "1", Ona = S("ona"), Opic = S("opic") };
                return Text("ok");
            case "81":
                Tables.Remove(S("oid"));
                return Text("ok");
            case "82":
            {
                if (!Tables.TryGetValue(S("oid"), out var b) || b.RivalUid != 0 || !long.TryParse(S("uid"), out var j)) return Text("");
                b.RivalUid = j; b.RivalChips = I("c"); b.RivalPic = S("pic");
                var owner = U("oid");
                owner?.Reset(); u?.Reset();
                return Text((owner?.Chips ?? 0).ToString());
            }
            case "83":
            {
                if (!Tables.TryGetValue(S("oid"), out var b) || b.RivalUid == 0) return Text("");
                Tables.Remove(b.Oid);
                return Text($"{b.RivalUid},{b.RivalChips},{b.RivalPic},{Md5(b.RivalUid + b.RivalPic + b.RivalChips + "YOUR_LOBBY_SALT")}");
            }
            case "5":
            {
                var to = U("uid2");
                if (to == null || !Ok(u, S("uid2") + S("q") + S("t")) || !int.TryParse(S("t"), out var n)) return Text("bad key");
                // Messages ahead of the expected sequence number wait in Held until the gap is filled.
                if (n >= u.NextSeq) u.Held[n] = (to, S("q"));
                while (u.Held.Remove(u.NextSeq, out var h)) { h.To.Queue.Add(h.Msg); u.NextSeq++; }
                return Text("ok");
            }
            case "6":
            {
                if (!Ok(u, S("uid"))) return Json("{\"Error\":\"bad key\"}");
                var js = "{\"Data\":[" + string.Join(",", u.Queue.Select(J)) + "]}";
                u.Queue.Clear();
                return Json(js);
            }
            case "9":
                return Text(u?.BannerLink is string link ? $"{Base}pic/banner.png,{link}" : "");
        }
        return Text("unknown m", 404);
    }

    const string Alnum = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
    static string Md5(string s) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s)));
    static string SecretOf(string t) => "v" + t[9] + "r" + t[22] + "a" + t[40] + "g" + t[27] + "o" + t[5] + "v" + t[1];
    static string Sec(User u) => u.Secret ?? SecretOf(u.Token);
    User ByName(string name) => Users.Values.FirstOrDefault(x => x.Name == name);

    static string J(string s)
    {
        if (s == null) return "null";
        var b = new StringBuilder("\"");
        foreach (var ch in s)
            b.Append(ch switch { '"' => "\\\"", '\\' => "\\\\", < ' ' => $"\\u{(int)ch:x4}", _ => ch.ToString() });
        return b.Append('"').ToString();
    }
}
