/*
 * Covers the logged-in features against the in-process server: login and its failure windows, the
 * web token flow, the leaderboard, chip sending, invitations, signed uploads, subscription
 * recovery, install registration and the banner. Most tests log in through Play.Login and act by
 * tapping named controls. They then compare Look's screen text with the server's User records,
 * which are read under the server's lock. Several tests point Controllers.ServerAddress at an
 * unreachable local address to force the connection-failure path, then set it back.
 * ComparersSortHighestFirst runs the three FBUser comparers without any scene.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ServerClasses;
using UnityEngine;
using Xunit;

public class OnlineTests
{
    [Fact]
    public void LoginLoadsTheSignedDataUploadsTheHighScoreAndPaysTheDailyBonusOnce()
    {
        using (Play play = new Play("alice"))
        {
            // Prefs lines are a key and a value separated by a tab, as Play writes them. A saved
            // high score of 9000 has to reach the server during login.
            File.AppendAllText(play.Prefs, "HighScore_0\t9000\n");
            play.Launch("alice");
            // Called directly rather than through Do, so no frame runs before the logging-in text
            // is checked.
            Display.Command("tap LoginWithFB");
            Assert.Contains("Logging in with Facebook", play.Look());
            // 1600 includes the 100-chip daily bonus checked below.
            play.Until(() => Controllers.PLController.Me != null && Controllers.PLController.Me.ChipsCount == 1600);
            play.Run(1);
            // The client's signing secret takes its second character from character 9 of the
            // token, the same layout Rival.Secret builds.
            Assert.Equal(FB_Controller.Access_Token[9], Controllers.Secret[1]);
            Assert.Contains("ChipsText \"1600\"", play.Look());
            Assert.Contains("Chips \"100 chips!\"", play.Look());
            Assert.True(play.Enabled("PlayChips") && play.Enabled("PlayMulti") && play.Enabled("JoinVIP"));
            Assert.Equal(1600, play.User("alice").Chips);
            Assert.Equal(9000, play.User("alice").Score);
            // A second launch and login on the same prefs file pays no bonus and leaves the chips
            // at 1600.
            play.Launch("alice");
            play.Login();
            Assert.DoesNotContain("chips!", play.Look());
            Assert.Equal(1600, play.User("alice").Chips);
        }
    }

    [Fact]
    public void TheWebLoginFlowLogsInThroughTheOAuthDialog()
    {
        using (Play play = new Play("bob"))
        {
            // Starts the web login coroutine directly on the menu's MonoBehaviour instead of
            // through the LoginWithFB button.
            Controllers.mainMenuController.StartCoroutine(FB_Controller.FB_Auth());
            play.Until(() => Controllers.PLController.Me != null && Controllers.PLController.Me.ChipsCount > 0);
            // The token that arrives must be the one the server keeps for bob.
            Assert.Equal(play.User("bob").Token, FB_Controller.Access_Token);
            Assert.Equal("Bob", Controllers.PLController.Me.first_name);
        }
    }

    [Fact]
    public void TheWebLoginFlowTimesOutAfterTwelvePollsAndATokenOnTheTwelfthPollLogsIn()
    {
        using (Play play = new Play())
        {
            string server = Controllers.ServerAddress;
            Controllers.mainMenuController.StartCoroutine(FB_Controller.FB_Auth());
            // A non-empty Unity_Token means the flow has its id and is polling.
            play.Until(() => FB_Controller.Unity_Token != string.Empty);
            // With the server unreachable every poll fails, and 61 seconds takes the flow past its
            // limit, so the failure window shows.
            Controllers.ServerAddress = "http://127.0.0.1:9/";
            play.Run(61);
            Assert.Contains("Message \"Authentication failed!\"", play.Look());
            Controllers.ServerAddress = server;
            play.Do("tap CloseError");

            Controllers.mainMenuController.StartCoroutine(FB_Controller.FB_Auth());
            play.Until(() => FB_Controller.Unity_Token != string.Empty);
            // The second flow waits 52 seconds before the token is registered, so the login can
            // only be found by a poll within the next 10 seconds, the twelfth one.
            play.Run(52);
            // Registers bob's token under the flow's id through auth.php, the step the OAuth
            // dialog's page performs.
            new System.Net.Http.HttpClient().GetStringAsync(server + "auth.php?id=" + FB_Controller.Unity_Token + "&access_token=" + play.User("bob").Token).Wait();
            play.Run(10);
            Assert.True(FB_Controller.IsLoggedIn);
            Assert.DoesNotContain("Authentication failed!", play.Look());
        }
    }

    [Theory]
    [InlineData(null, false, false, "Authentication failed!")]
    [InlineData("alice", true, false, "Cannot connect to the server")]
    [InlineData("alice", false, true, "Invalid game data")]
    [InlineData("zed", false, false, "Facebook session has expired. Please restart application.")]
    public void LoginFailuresShowTheirWindows(string user, bool serverDown, bool tamper, string message)
    {
        // tamper sets TamperSignatures on the server, so the signed game data fails the client's
        // check. A null user never logs in, and zed ends in the expired-session window.
        using (Play play = new Play(user, tamper: tamper))
        {
            // Launch's first address is for game requests and the second stays the real one, so
            // only the game calls fail after login.
            if (serverDown) play.Launch(user, "http://127.0.0.1:9/");
            play.Do("tap LoginWithFB");
            play.Until(() => play.Look().Contains("Message \"" + message + "\""));
            play.Run(1);
            Assert.False(FB_Controller.IsLoggedIn);
            // After every failure the login button is offered again.
            Assert.True(play.Enabled("LoginWithFB"));
        }
    }

    [Fact]
    public void LeaderboardShowsFriendsAndAllPlayersInTheChosenOrder()
    {
        using (Play play = new Play("alice"))
        {
            play.Login();
            PlayersListController list = Controllers.PLController;
            Assert.Equal(new[] { "Bob", "Dave", "Alice", "Carol" }, list.FriendList.data.Select(u => u.first_name));
            Assert.Contains("Name \"Bob\" at (-45.0, -21.5)", play.Look());
            Assert.Contains("Avatar picture 50x50 at (-45.0, -25.0)", play.Look());
            // The friends view shows six InviteFriend buttons.
            Assert.Equal(6, play.Look().Split('\n').Count(l => l.Contains("InviteFriend [button]")));
            Assert.False(play.Enabled("ScrollAllLeft"));
            play.Do("tap AllPlayers");
            play.Do("tap ByRating");
            Assert.Equal("Heidi", list.AllList.data[0].first_name);
            Assert.Contains("Score \"1700\" at (-45.0, -28.5)", play.Look());
            play.Do("tap ByScore");
            Assert.Equal(new[] { "Judy", "Dave", "Heidi" }, list.AllList.data.Take(3).Select(u => u.first_name));
            Assert.True(play.Enabled("ScrollAllLeft"));
            Assert.Contains("Name \"Grace\" at (-4.0, -21.5)", play.Look());
            play.Do("tap ScrollAllLeft");
            // Entries sit 16 units apart starting at x -45, so one ScrollAllLeft moves Grace from
            // -4 to -20.
            Assert.Contains("Name \"Grace\" at (-20.0, -21.5)", play.Look());
            play.Do("tap Leaderboard");
            play.Run(1.5f);
            // The Leaderboard button folds the panel away, and 1.5 seconds lets the motion finish
            // before the sort buttons are checked gone.
            Assert.DoesNotContain("ByScore", play.Look());
        }
    }

    [Fact]
    public void SendingAHundredChipsMovesThemOnTheServerAndOnTheList()
    {
        using (Play play = new Play("alice"))
        {
            play.Login();
            // Nothing is selected yet, so SendChips refuses the tap.
            Assert.Equal("SendChips is disabled", play.Do("tap SendChips"));
            play.Do("tap Bob");
            play.Do("tap ByScore");
            play.Do("tap SendChips");
            // Bob's 12000 chips become 12100, and alice's 1600 become 1500.
            play.Until(() => play.User("bob").Chips == 12100);
            Assert.Equal(1500, play.User("alice").Chips);
            Assert.Contains("ChipsText \"1500\"", play.Look());
            play.Do("tap ByChips");
            Assert.Contains("Score \"12100\" at (-45.0, -28.5)", play.Look());
            // Sorted by chips, bob's 12100 comes first at x -45 and alice's 1500 next at -29.
            Assert.Contains("Score \"1500\" at (-29.0, -28.5)", play.Look());
        }
    }

    [Fact]
    public void InvitationsGoOneFeedPostPerTickedFriend()
    {
        using (Play play = new Play("alice"))
        {
            play.Login();
            play.Do("tap InviteFriend");
            play.Run(1.5f);
            Assert.Contains("Friend1 [button] at (-20.0, 12.0)", play.Look());
            Assert.DoesNotContain("Friend2 [button] at (-10.0, 12.0)", play.Look());
            play.Do("tap Friend2");
            play.Do("tap Friend3");
            // Tapping Friend3 twice ticks it and then unticks it, so the server records two posts,
            // one per ticked friend, in order.
            play.Do("tap Friend3");
            play.Do("tap Friend1 2");
            play.Do("tap SendInvites");
            play.Until(() => !play.Look().Contains("SendInvites"));
            // With no window left open, escape asks to quit.
            play.Do("key escape");
            Assert.True(Host.QuitRequested);
            lock (play.Server)
                Assert.Equal(new[] { play.User("peggy").Uid, play.User("wendy").Uid }, play.Server.Posts.Select(p => p.To));
        }
    }

    [Fact]
    public void UploadsAnswerZeroOneOrTwo()
    {
        using (Play play = new Play("alice"))
        {
            play.Login();
            List<int> answers = new List<int>();
            // Each upload calls back with a code. 0 means accepted, as here, where 1600 - 600 =
            // 1000 is stored.
            Controllers.director.UpdateChips(-600, answers.Add);
            play.Until(() => answers.Count == 1);
            Assert.Equal(1000, play.User("alice").Chips);
            string secret = Controllers.Secret;
            // A forged secret makes the signature wrong, so the server keeps the score at 3200 and
            // the callback gets 1.
            Controllers.Secret = "forged";
            Controllers.director.UpdateScore(20000, answers.Add);
            play.Until(() => answers.Count == 2);
            Assert.Equal(3200, play.User("alice").Score);
            Controllers.Secret = secret;
            // With the server unreachable the callback gets 2 and the error window opens.
            Controllers.ServerAddress = "http://127.0.0.1:9/";
            Controllers.director.UpdateChips(10, answers.Add);
            play.Until(() => answers.Count == 3);
            Assert.Equal(new[] { 0, 1, 2 }, answers);
            Assert.Contains("Cannot connect to the server", play.Look());
            Controllers.ServerAddress = play.Address;
            // UpdateRaiting takes no callback here, so the test waits on bob's stored rating
            // instead.
            Controllers.director.UpdateRaiting(play.User("bob").Uid, false, 1609, 30);
            play.Until(() => play.User("bob").Rating == 1609);
        }
    }

    [Fact]
    public void ASubscriptionTheServerMissedIsKeptSignedAndRestoredAtTheNextLogin()
    {
        using (Play play = new Play("alice"))
        {
            play.Login();
            Controllers.director.ChangeSubscribe(SubscribeType.Gold);
            play.Until(() => play.User("alice").Subscribe == 2);
            Controllers.ServerAddress = "http://127.0.0.1:9/";
            Controllers.director.ChangeSubscribe(SubscribeType.Silver);
            // A change that cannot reach the server is kept under the sbsc pref, which starts with
            // Silver's value, 3.
            play.Until(() => PlayerPrefs.HasKey("sbsc"));
            Assert.StartsWith("3:", PlayerPrefs.GetString("sbsc"));
            play.Launch("alice");
            // The next login sends the kept change and deletes the pref.
            play.Login();
            Assert.Equal(3, play.User("alice").Subscribe);
            Assert.False(PlayerPrefs.HasKey("sbsc"));
        }
    }

    [Fact]
    public void FlurryRegistersOncePerInstall()
    {
        using (Play play = new Play(returning: false))
        {
            play.Run(1.5f);
            // A fresh install registers once and then sets the FlurryOK pref. The relaunch finds
            // the pref and does not register again.
            play.Until(() => PlayerPrefs.HasKey("FlurryOK"));
            play.Launch(null);
            play.Run(1.5f);
            lock (play.Server)
            {
                Assert.Single(play.Server.Registrations);
                // The registration carries the key, the device's unique identifier and the
                // platform code AND.
                Assert.Equal(new[] { "FLURRY_ANDROID_KEY", SystemInfo.deviceUniqueIdentifier, "AND" }, play.Server.Registrations[0]);
            }
        }
    }

    [Fact]
    public void TheBannerOfThePlayerOpensTheWebViewAndNoBannerStaysHidden()
    {
        using (Play play = new Play("bob"))
        {
            // Bob has no banner, whether logged out or in.
            Assert.DoesNotContain("BannerBtn", play.Look());
            play.Login();
            Assert.DoesNotContain("BannerBtn", play.Look());
            play.Launch("alice");
            play.Login();
            Assert.Contains("AdPicture picture 100x40", play.Look());
            play.Do("tap BannerBtn");
            // The tap is logged to Out as a web view opening alice's BannerLink.
            Assert.Contains("[web view] Advertising: " + play.User("alice").BannerLink, play.Out.ToString());
        }
    }

    [Fact]
    public void ComparersSortHighestFirst()
    {
        // Chips, rating and score are ordered differently across the three users, so each comparer
        // gives its own order.
        List<FBUser> users = new List<FBUser>
        {
            new FBUser { uid = 1, ChipsCount = 5, Raiting = 30, Score = 200 },
            new FBUser { uid = 2, ChipsCount = 50, Raiting = 10, Score = 100 },
            new FBUser { uid = 3, ChipsCount = 20, Raiting = 20, Score = 300 },
        };
        users.Sort(new FBUChipsComparer());
        // Highest first: chips 50, 20, 5 give uids 2, 3, 1; ratings 30, 20, 10 give 1, 3, 2;
        // scores 300, 200, 100 give 3, 1, 2.
        Assert.Equal(new long[] { 2, 3, 1 }, users.Select(u => u.uid));
        users.Sort(new FBURaitingComparer());
        Assert.Equal(new long[] { 1, 3, 2 }, users.Select(u => u.uid));
        users.Sort(new FBUScoreComparer());
        Assert.Equal(new long[] { 3, 1, 2 }, users.Select(u => u.uid));
        // Equal chips compare as 0.
        Assert.Equal(0, new FBUChipsComparer().Compare(users[0], new FBUser { ChipsCount = users[0].ChipsCount }));
    }

    [Theory]
    [InlineData(5, 1, 5)]
    [InlineData(6, 2, 1)]
    [InlineData(3, 1, 3)]
    public void FriendsWhoDoNotPlayComeInRowsOfFive(int friends, int rows, int inLastRow)
    {
        using (Play play = new Play("alice"))
        {
            play.Login();
            // Replacing the list of non-playing friends after login makes the invite window build
            // its buttons from these friends.
            Controllers.PLController.NoAppFriendList = new FBFriendList
            {
                data = Enumerable.Range(0, friends).Select(i => new FBUser { uid = i, pic = play.Address + "pic/" + i + ".png" }).ToArray()
            };
            play.Do("tap InviteFriend");
            play.Run(1.5f);
            // Buttons are grouped by their y coordinate, so each group is one row.
            List<IGrouping<string, Match>> lines = Regex.Matches(play.Look(), @"Friend\d \[button\] at \((.*), (.*)\)").GroupBy(m => m.Groups[2].Value).ToList();
            Assert.Equal(rows, lines.Count);
            Assert.Equal(inLastRow, lines.Last().Count());
        }
    }
}
