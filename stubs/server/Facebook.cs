// Stand-in for the dice game's server and for Facebook, written for local play and tests.
using System.Buffers.Binary;
using System.Collections.Specialized;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;

namespace FarkleStandIn;

public partial class FarkleServer
{
    const string ExpiredError = "{\"error\":{\"message\":\"Error validating access token: Session has expired.\",\"type\":\"OAuthException\"}}";
    const string Sel = "selectuid,first_name,picfromuserwhere";
    const string FriendsOf = "(uidin(selectuid2fromfriendwhereuid1=me())andis_app_user=";

    User Owner(string token) => token == null ? null : Users.Values.FirstOrDefault(x => x.Token == token);

    /// <summary>
    /// Unlike Facebook's FQL, which parses general queries, this stub lowercases the query, strips
    /// all whitespace and accepts only a few fixed shapes; anything else gets an Unsupported query
    /// error.
    /// </summary>
    Reply Fql(string query, string token)
    {
        var me = Owner(token);
        // Expiry comes only from the user's Expired flag in the users file, never from elapsed
        // time as with Facebook tokens.
        if (me == null || me.Expired) return Json(ExpiredError);
        var s = Regex.Replace(query.ToLowerInvariant(), @"\s+", "");
        var friends = me.Friends.Select(Users.GetValueOrDefault).Where(x => x != null);
        IEnumerable<User> r;
        Match m;
        if (s == Sel + "(uid=me())") r = [me];
        else if (s == Sel + FriendsOf + "1)oruid=me()") r = friends.Where(x => x.Plays).Prepend(me);
        else if (s == Sel + FriendsOf + "0)") r = friends.Where(x => !x.Plays);
        else if ((m = Regex.Match(s, "^" + Sel + @"uidin\(([\d',""]*)\)$")).Success)
            r = m.Groups[1].Value.Split(',').Select(x => long.TryParse(x.Trim('\'', '"'), out var v) ? Users.GetValueOrDefault(v) : null).Where(x => x != null);
        else if ((m = Regex.Match(s, @"^selectfirst_namefromuserwhereuid=['""]?(\d+)['""]?$")).Success)
            return Json("{\"data\":[" + (Users.GetValueOrDefault(long.Parse(m.Groups[1].Value)) is User f ? $"{{\"first_name\":{J(f.FirstName)}}}" : "") + "]}");
        else return Json("{\"error\":{\"message\":\"Unsupported query\",\"type\":\"QueryException\"}}");
        return Json("{\"data\":[" + string.Join(",", r.Select(x =>
            $"{{\"uid\":{x.Uid},\"first_name\":{J(x.FirstName)},\"pic\":\"{Base}pic/{x.Uid}.png\"}}")) + "]}");
    }

    Reply Feed(string target, NameValueCollection form, NameValueCollection query)
    {
        var me = Owner(form["access_token"] ?? query["access_token"]);
        if (me == null || me.Expired) return Json(ExpiredError, 400);
        long to = target == "me" ? me.Uid : long.TryParse(target, out var v) ? v : -1;
        if (to != me.Uid && !me.Friends.Contains(to))
            return Json("{\"error\":{\"message\":\"(#200) The user hasn't authorized the application to perform this action\",\"type\":\"OAuthException\"}}", 400);
        Posts.Add(new Post { From = me.Uid, To = to, Message = form["message"], Link = form["link"] });
        return Json($"{{\"id\":\"{to}_{Posts.Count}\"}}");
    }

    Reply OAuth(string uri, string name)
    {
        // Unlike Facebook, no login or consent step happens: a user cookie naming a known user is
        // redirected at once with that user's fixed token.
        if (uri == null || ByName(name) is not User u)
            return Text("<html><head><title>Log in to Facebook</title></head><body><h1>Log in to Facebook</h1></body></html>", 200, "text/html");
        return new Reply { Status = 302, Location = uri + (uri.Contains('?') ? "&" : "?") + "access_token=" + u.Token };
    }

    static string Cookie(string header, string name) =>
        header?.Split(';').Select(p => p.Trim().Split('=', 2)).FirstOrDefault(p => p.Length == 2 && p[0] == name)?[1];

    // A blank white 8-bit grayscale PNG.
    static byte[] Png(int w, int h)
    {
        var raw = new byte[(w + 1) * h];
        Array.Fill(raw, (byte)255);
        for (int y = 0; y < h; y++) raw[y * (w + 1)] = 0;
        var z = new MemoryStream();
        using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw);
        var ihdr = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(ihdr, w);
        BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), h);
        ihdr[8] = 8;
        var o = new MemoryStream();
        o.Write([137, 80, 78, 71, 13, 10, 26, 10]);
        void Chunk(string type, byte[] data)
        {
            var td = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            var n = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(n, data.Length); o.Write(n);
            o.Write(td);
            BinaryPrimitives.WriteUInt32BigEndian(n, Crc(td)); o.Write(n);
        }
        Chunk("IHDR", ihdr);
        Chunk("IDAT", z.ToArray());
        Chunk("IEND", []);
        return o.ToArray();
    }

    static uint Crc(byte[] d)
    {
        uint c = ~0u;
        foreach (var b in d)
        {
            c ^= b;
            for (int k = 0; k < 8; k++) c = (c >> 1) ^ (0xEDB88320u & (0u - (c & 1)));
        }
        return ~c;
    }
}
