// Test helper: the other player of a match, driven through the server's protocol as a second client would.
using System.Collections.Generic;
using System.Net.Http;
using FarkleStandIn;

public sealed class Rival
{
    static readonly HttpClient http = new HttpClient();
    readonly Play play;
    public readonly User Me;
    /// <summary>
    /// Numbers each message. It goes into the signature and the t field, so no two Sends are signed
    /// alike.
    /// </summary>
    int sent;

    public Rival(Play play, string name)
    {
        this.play = play;
        Me = play.User(name);
    }

    string Secret
    {
        // Interleaves fixed letters with six characters of the user's token, the layout
        // OnlineTests checks against Controllers.Secret.
        get { string t = Me.Token; return "v" + t[9] + "r" + t[22] + "a" + t[40] + "g" + t[27] + "o" + t[5] + "v" + t[1]; }
    }

    public string Get(string query) { return http.GetStringAsync(play.Address + "farkle.php?" + query).Result; }

    public string CreateTable(int bet, bool blitz, int room = 0)
    {
        return Get("m=8&oid=" + Me.Uid + "&bet=" + bet + "&t=" + room + "&bli=" + (blitz ? 1 : 0) + "&ona=" + Me.FirstName + "&opic=" + play.Address + "pic/" + Me.Uid + ".png");
    }

    public void Send(long to, string message)
    {
        // Signed over the secret, the recipient, the message and the counter.
        Get("m=5&uid=" + Me.Uid + "&uid2=" + to + "&q=" + message + "&k=" + Director.MakeSignature(Secret + to + message + sent) + "&t=" + sent++);
    }

    public List<string> Receive()
    {
        // Signed over the secret and bob's own uid. Returns the Data list of messages.
        return new List<string>(LitJson.JsonMapper.ToObject<ServerClasses.MessageData>(Get("m=6&uid=" + Me.Uid + "&k=" + Director.MakeSignature(Secret + Me.Uid))).Data);
    }
}
