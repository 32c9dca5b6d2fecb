/*
 * Drives the multiplayer lobby and matches end to end: the player taps through the game while
 * Rival objects act as the opposing client over the server's HTTP protocol. Tests usually prepare
 * the server first, by setting a subscription or having rivals create tables, then log in, open
 * PlayMulti and compare Look's screen text with the server's records. Join is the shared opening
 * of the match tests: bob creates a blitz table with a 50 bet, and the player taps it until a
 * MultiDeskController exists. RivalPolls briefly points Controllers.ServerAddress at a silent
 * local listener, counts how often the client polls for a rival, then restores the address.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

public class MultiplayerTests
{
    const string Farkle = "0,1_0,1_1,2_2,3_3,5_4,2_5";

    [Fact]
    public void LobbyRoomsApplyTheirAccessRules()
    {
        using (Play play = new Play("alice"))
        {
            // Subscribe is written under the same lock that Play.User takes on the server. 2 is
            // the value ChangeSubscribe(Gold) stores in OnlineTests, so below the Gold room opens
            // while Platinum offers only purchases.
            lock (play.Server) play.User("alice").Subscribe = 2;
            play.Login();
            Assert.Contains("ChipsText \"1800\"", play.Look());
            play.Do("tap PlayMulti");
            play.Run(1);
            Assert.Contains("Name \"Create table\"", play.Look());
            play.Do("tap Silver");
            Assert.Contains("ChipsNeeded \"8200\"", play.Look());
            Assert.DoesNotContain("Create table", play.Look());
            // In the Silver room a panel lies over Refresh, so Display.Command refuses the tap and
            // reports the cover instead.
            Assert.Equal("Refresh is covered", play.Do("tap Refresh"));
            play.Do("tap Gold");
            play.Run(1);
            Assert.Contains("Name \"Create table\"", play.Look());
            Assert.DoesNotContain("BuyGold", play.Look());
            play.Do("tap Platinum");
            Assert.Contains("BuyGold [button, disabled]", play.Look());
            Assert.Contains("BuyPlatinum [button]", play.Look());
            play.Do("tap Free");
            play.Run(1);
            Assert.Contains("Name \"Create table\"", play.Look());
            // Free is the room of type -1, the room value grace's table is created with in the
            // next test.
            Assert.Equal(-1, Controllers.multiplayerLobby.TableType);
        }
    }

    [Fact]
    public void TablesComeInLinesOfFourAfterTheCreateSlotAndRefreshShowsNewOnes()
    {
        using (Play play = new Play("alice"))
        {
            // These four tables go to room 0, the room the lobby opens on.
            foreach (string name in new[] { "bob", "carol", "dave", "erin" }) new Rival(play, name).CreateTable(10, false);
            // Grace's table sits in room -1, so the default lobby must not list it.
            new Rival(play, "grace").CreateTable(10, false, -1);
            play.Login();
            play.Do("tap PlayMulti");
            play.Run(1);
            string look = play.Look();
            // A line holds four slots 22 units apart, starting at x -33, and the create slot takes
            // the first one. Bob, carol and dave fill the rest of the first line at y 23.5, and
            // erin opens the second line at y 15.5, so TablesList has 2 entries.
            Assert.Contains("Name \"Create table\" at (-33.0, 23.5)", look);
            Assert.Contains("Name \"Erin\" at (-33.0, 15.5)", look);
            Assert.Equal(2, Controllers.multiplayerLobby.TablesList.Count);
            Assert.DoesNotContain("Grace", look);
            // A table created after the lobby has loaded stays unseen through a second of frames.
            // Only Refresh fetches it, and it lands next to erin at x -11.
            new Rival(play, "frank").CreateTable(10, true);
            play.Run(1);
            Assert.DoesNotContain("Frank", play.Look());
            play.Do("tap Refresh");
            play.Run(1);
            Assert.Contains("Name \"Frank\" at (-11.0, 15.5)", play.Look());
            play.Do("tap BackToMenu");
            Assert.Contains("PlaySolo [button]", play.Look());
        }
    }

    [Fact]
    public void ACreatedTableWaitsForItsRivalWhoseJoinStartsTheMatchAsFirstPlayer()
    {
        using (Play play = new Play("alice"))
        {
            play.Login();
            play.Do("tap PlayMulti");
            play.Run(1);
            play.Do("tap Create table");
            play.Do("tap TableBetDown");
            play.Do("tap Blitz");
            play.Do("tap CreateTable");
            // The key is the server's name for this table. One TableBetDown tap and the Blitz tap
            // show up as a 40 bet, blitz on and room type 0.
            FarkleStandIn.Table table = play.Server.Tables["100001000000001"];
            Assert.True(table.Bet == 40 && table.Blitz && table.Type == 0);
            Assert.Contains("Waiting for an opponent", play.Look());
            // While the table waits, its panel covers BackToMenu, so CancelTable is the way out.
            // Until then waits for the cancel request to empty the server's tables.
            Assert.Equal("BackToMenu is covered", play.Do("tap BackToMenu"));
            play.Do("tap CancelTable");
            play.Until(() => play.Server.Tables.Count == 0);
            play.Do("tap BackToMenu");
            play.Do("tap PlayMulti");
            play.Do("tap Create table");
            play.Do("tap CreateTable");
            Rival bob = new Rival(play, "bob");
            // Bob joins with the m=82 request, which carries the table key, his chips and his
            // picture, and the server answers 1600. The player's own polling then finds the join
            // and opens the match desk.
            Assert.Equal("1600", bob.Get("m=82&oid=100001000000001&uid=" + bob.Me.Uid + "&c=12000&pic=" + play.Address + "pic/2.png"));
            play.Until(() => Controllers.MultiDesk != null);
            play.Run(1.5f);
            // Alice's 1600 after login loses the 40 bet when the match starts: 1600 - 40 = 1560.
            Assert.Equal(1560, play.User("alice").Chips);
            Assert.False(Display.InView(Controllers.multiplayerLobby.gameObject));
            Assert.DoesNotContain("Waiting for an opponent", play.Look());
            // The creator throws first. Bob's first message has type 5, and the next is a throw of
            // seven comma fields: a lead field, then six value_place dice.
            List<string> got = bob.Receive();
            Assert.StartsWith("5,", got[0]);
            Assert.Equal(7, got[1].Split(',').Length);
        }
    }

    /// <summary>Points the game server's address at a listener that answers nothing for these seconds, and counts the polls for a rival (m=83).</summary>
    static int RivalPolls(Play play, float seconds)
    {
        // Binding to port 0 makes the system pick a free port. The port is read and then released
        // so HttpListener can take it.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        string address = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/", server = Controllers.ServerAddress;
        free.Stop();
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(address);
        listener.Start();
        int polls = 0;
        // Each request is counted if it is a rival poll (m=83) and closed with an empty answer.
        // Stop makes GetContext throw HttpListenerException, which ends the thread.
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    HttpListenerContext c = listener.GetContext();
                    if (c.Request.QueryString["m"] == "83") Interlocked.Increment(ref polls);
                    c.Response.Close();
                }
            }
            catch (HttpListenerException) { }
        }) { IsBackground = true }.Start();
        // The address is swapped only for this run and restored before the listener stops, so
        // later requests reach the real server again.
        Controllers.ServerAddress = address;
        play.Run(seconds);
        Controllers.ServerAddress = server;
        listener.Stop();
        return polls;
    }

    [Fact]
    public void ATableLeftFromAnEarlierLaunchIsWaitedForByOnePollAndNoMoreAfterSwitchingToALockedRoom()
    {
        using (Play play = new Play("alice"))
        {
            // A Rival named alice creates a 50 table under alice's own id, as if it were left over
            // from an earlier launch, so the lobby finds her table already created.
            new Rival(play, "alice").CreateTable(50, false);
            play.Login();
            play.Do("tap PlayMulti");
            play.Run(1);
            Assert.True(Controllers.multiplayerLobby.TableIsCreated);
            play.Do("tap Refresh");
            // With only empty answers coming back, the client polls for a rival just once in 4
            // seconds.
            Assert.Equal(1, RivalPolls(play, 4));
            // Switching to the Gold room, which is locked for alice, removes her table from the
            // server. The next 7 seconds bring no poll.
            play.Do("tap Gold");
            Assert.Empty(play.Server.Tables);
            Assert.Equal(0, RivalPolls(play, 7));
        }
    }

    /// <summary>
    /// Bob's blitz table with a 50 bet is made before login. The player waits until it shows in the
    /// first line's second slot (x -11, after the create slot), taps it, waits for the match desk
    /// and then runs half a second of frames.
    /// </summary>
    static MultiDeskController Join(Play play, Rival bob, bool blitz)
    {
        bob.CreateTable(50, blitz);
        play.Login();
        play.Do("tap PlayMulti");
        play.Until(() => play.Look().Contains("\"Bob\" at (-11.0, 23.5)"));
        play.Do("tap Bob");
        play.Until(() => Controllers.MultiDesk != null);
        play.Run(0.5f);
        return Controllers.MultiDesk;
    }

    [Fact]
    public void TheSecondPlayerMirrorsTheRivalsThrowPicksSaveAndTimeoutsAndSendsHisOwn()
    {
        using (Play play = new Play("alice"))
        {
            Rival bob = new Rival(play, "bob");
            MultiDeskController desk = Join(play, bob, true);
            long alice = play.User("alice").Uid;
            // The player who joins does not throw first.
            Assert.False(desk.Throwing);
            // Alice's chips drop by the 50 bet on joining: 1600 - 50 = 1550.
            play.Until(() => play.User("alice").Chips == 1550);
            string signed = bob.Get("m=83&oid=" + bob.Me.Uid);
            Assert.StartsWith(alice + ",1600,", signed);
            bob.Send(alice, "5,1");
            // In a throw message each field after the first is value_place with a 0-based value,
            // so 4_2 is a five on place 2. Places sit at x = -30 + 10 × place, which puts that
            // five at -10.
            bob.Send(alice, "0,0_0,0_1,4_2,1_3,2_4,3_5");
            play.Run(2.5f);
            Assert.Contains("Die5 die 5 at (-10.0, 5.0)", play.Look());
            bob.Send(alice, "1,0");
            bob.Send(alice, "1,2");
            bob.Send(alice, "2,1");
            play.Run(2);
            Assert.Contains("Die1 die 1 scoring at (-25.0, -8.0)", play.Look());
            Assert.Contains("Die5 die 5 at (-10.0, 5.0)", play.Look());
            Assert.Equal(100, desk.ScoreTable2.Score);
            // Alice sends her own save as type 3 further down, and after bob's type 3 Roll comes
            // on for alice and bob's 100 shows as the right-hand total.
            bob.Send(alice, "3,7");
            play.Run(2);
            Assert.True(play.Enabled("Roll"));
            Assert.Contains("Total \"100\" at (45.0, 35.0)", play.Look());
            Assert.Equal("Bob", desk.Player2Name);
            Assert.Equal(1610, desk.Player2Rating);
            // In blitz the turn timer runs 10 counts.
            Assert.Equal(10, desk.TimerLeft.MaxCount);

            // ManuallyGenerated takes 0-based values, so this throw is three ones followed by a
            // two, a three and a four. The three ones make the 1000 asserted below.
            desk.ManuallyGenerated.AddRange(new[] { 0, 0, 0, 1, 2, 3 });
            play.Do("tap Roll");
            play.Run(1.1f);
            // Cleared so that later throws are random again.
            desk.ManuallyGenerated.Clear();
            string thrown = bob.Receive().Last();
            // The last message bob received is alice's throw. Every die with value 0, a one, is
            // clicked on its place.
            foreach (string die in thrown.Split(',').Skip(1).Where(d => d.StartsWith("0_"))) play.Pick(int.Parse(die.Substring(2)));
            play.Do("tap Save");
            play.Run(1);
            List<string> got = bob.Receive();
            // The three picks go out as type 1 messages and the save as type 3, in that order.
            Assert.Equal(new[] { "1", "1", "1", "3" }, got.Select(m => m.Split(',')[0]));
            Assert.Contains("Total \"1000\" at (-45.0, 35.0)", play.Look());

            // Each pass sends bob's type 4 message and then runs 13 seconds, more than the
            // 10-count timer. Across three passes bob's line goes from 100 to -900, and bob
            // receives three type 4 messages from alice's client.
            for (int i = 0; i < 3; i++)
            {
                bob.Send(alice, "4," + i);
                play.Run(13);
            }
            Assert.Equal(-900, desk.ScoreTable2.Score);
            Assert.Equal(3, bob.Receive().Count(m => m.StartsWith("4,")));
        }
    }

    [Fact]
    public void ReachingTheTargetOnSaveEndsTheMatchAndPaysTheWinner()
    {
        using (Play play = new Play("alice"))
        {
            Rival bob = new Rival(play, "bob");
            MultiDeskController desk = Join(play, bob, true);
            long alice = play.User("alice").Uid;
            // Bob's type 5 and type 4 messages leave the turn with alice, who rolls in the loop
            // below.
            bob.Send(alice, "5,1");
            bob.Send(alice, "4,1");
            play.Run(3);
            for (int i = 0; i < 2; i++)
            {
                // Six values of 0 are six ones. The picks of both rolls together reach the target,
                // so the Save below ends the match.
                desk.ManuallyGenerated.AddRange(new[] { 0, 0, 0, 0, 0, 0 });
                play.Do("tap Roll");
                play.Run(1.1f);
                desk.ManuallyGenerated.Clear();
                // The regex collects the place of every value-0 die in alice's latest throw
                // message.
                play.Pick(Regex.Matches(bob.Receive().Last(), @"0_(\d)").Select(m => int.Parse(m.Groups[1].Value)).ToArray());
                play.Run(1.2f);
            }
            play.Do("tap Save");
            Assert.Contains("Result \"You win!\"", play.Look());
            // Alice paid 50 at the join and ends on 1550 + 100 = 1650, while bob's rating drops
            // from 1610 to 1609.
            play.Until(() => play.User("alice").Chips == 1650 && play.User("bob").Rating == 1609);
            Assert.Equal(1451, play.User("alice").Rating);
            Assert.Equal(13, play.User("alice").Wins);
            play.Do("tap Continue");
            Assert.Contains("PlaySolo [button]", play.Look());
        }
    }

    [Fact]
    public void ARivalSilentPastHisTimerHasLeftTheGame()
    {
        using (Play play = new Play("alice"))
        {
            Rival bob = new Rival(play, "bob");
            Join(play, bob, true);
            bob.Send(play.User("alice").Uid, "5,1");
            // Twenty seconds after bob's type 5 message the desk still waits for him. By 28
            // seconds it declares him gone.
            play.Run(20);
            Assert.DoesNotContain("has left", play.Look());
            play.Run(8);
            Assert.Contains("Message \"Your opponent has left the game.\"", play.Look());
        }
    }

    [Fact]
    public void AFailingServerDuringTheMatchReturnsToTheMenu()
    {
        using (Play play = new Play("alice"))
        {
            Join(play, new Rival(play, "bob"), true);
            // The test expects this address to refuse connections, and it is set only after the
            // match has begun.
            Controllers.ServerAddress = "http://127.0.0.1:9/";
            play.Run(2);
            Assert.Contains("Message \"Cannot connect to the server\"", play.Look());
            Assert.True(Display.InView(Controllers.mainMenuController.gameObject));
            Assert.Null(Controllers.MultiDesk);
        }
    }
}
