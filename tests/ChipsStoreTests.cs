/*
 * Drives the game client end to end against the local server through Play, which the tests build
 * for one user from the server's list or for no user at all. Each test taps controls by name,
 * reads the screen text with Look, and checks both what is shown and the User, Post and Table
 * records held by play.Server. The client's requests finish on their own schedule, so chip, score
 * and subscription values are awaited with Until instead of being read at once. Direct writes to
 * server records happen under a lock on the server object, the same lock Serve takes around each
 * request, so they never interleave with request handling.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class ChipsStoreTests
{
    /// <summary>
    /// Whole days since the Unix epoch in UTC, counted the same way as the server's Today, so a
    /// LastDay set from it equals the dt that the login reply carries.
    /// </summary>
    static int Today { get { return (int)(DateTime.UtcNow - DateTime.UnixEpoch).TotalDays; } }

    /// <summary>
    /// Throws six ones, keeps all six and runs the client on; CloseCombination is tapped only if
    /// the client enabled it, so the helper works whether or not that step appears.
    /// </summary>
    static void HotDiceOfOnes(Play play)
    {
        play.Throw(1, 1, 1, 1, 1, 1);
        play.Pick(0, 1, 2, 3, 4, 5);
        play.Run(1.1f);
        if (play.Enabled("CloseCombination")) play.Do("tap CloseCombination");
    }

    [Fact]
    public void AChipsGameWonOnSavePaysTheBetTimesItsMultiplierThenContinuesToTheTopScoreChips()
    {
        using (Play play = new Play("alice"))
        {
            play.Login();
            play.Do("tap PlayChips");
            play.Do("tap BetUp");
            play.Do("tap BetUp");
            play.Do("tap TargetUp");
            play.Do("tap StartChipsGame");
            // Traced from alice's 1600 chips after login, as the purchase test shows: the bet
            // starts at 10 and rises 10 per BetUp, so two taps make it 30, and 1600 minus 30
            // leaves 1570 once the server stores the new count.
            play.Until(() => play.User("alice").Chips == 1570);
            HotDiceOfOnes(play);
            HotDiceOfOnes(play);
            play.Do("tap Save");
            // Saving wins with the multiplier 2, and 1570 plus twice the bet of 30 gives the 1630
            // awaited next.
            Assert.Contains("Multiplied \"My bet was multiplied 2 times!\"", play.Look());
            Assert.False(play.Enabled("Save") || play.Enabled("Roll"));
            play.Until(() => play.User("alice").Chips == 1630);
            play.Do("tap Share");
            play.Until(() => play.Server.Posts.Count == 1);
            // The share goes to alice's own feed, since Feed stores her uid as To when the target
            // is me or her uid.
            Assert.Equal(play.User("alice").Uid, play.Server.Posts[0].To);
            Assert.False(play.Enabled("Share"));
            play.Do("tap Continue");
            Assert.Equal(GameType.ON_CHIPS_CONTINUE, play.Desk.typeOfGame);
            // Rounds 2 to 10 are nine farkled rounds, after which the continued game ends with
            // 5000 as the top score.
            for (int round = 2; round <= 10; round++) play.Farkle();
            Assert.Contains("Top1 \"5000\"", play.Look());
            play.Do("tap TakeChips");
            // Taking the top-score chips adds 100 to the 1630, and the server stores the 5000 as
            // her Score.
            play.Until(() => play.User("alice").Chips == 1730);
            Assert.Equal(5000, play.User("alice").Score);
        }
    }

    [Fact]
    public void AChipsGameLostByRoundsShowsTheBadWindowAndLeadsBackToTheBetScreen()
    {
        using (Play play = new Play("alice"))
        {
            play.Login();
            play.Do("tap PlayChips");
            play.Do("tap StartChipsGame");
            // Ten farkled rounds use up every round without reaching the target, which produces
            // the losing window.
            for (int round = 1; round <= 10; round++) play.Farkle();
            Assert.Contains("You did not reach the target score", play.Look());
            play.Do("tap PlayAgain");
            Assert.Contains("StartChipsGame [button]", play.Look());
            play.Do("tap StartChipsGame");
            play.Do("tap Back");
            Assert.Contains("StartChipsGame [button]", play.Look());
            play.Do("tap BackToMenu");
            Assert.Contains("PlaySolo [button]", play.Look());
            // 1580 equals 1600 less two bets of 10, one for each StartChipsGame tap, even though
            // the second game is left at once with Back.
            play.Until(() => play.User("alice").Chips == 1580);
        }
    }

    [Fact]
    public void TheBetStaysBetweenTenAndTheChipsAndEachTargetPaysItsMultiple()
    {
        using (Play play = new Play("alice"))
        {
            // The write is locked because Serve handles every request under the same lock; LastDay
            // equal to Today makes the login reply's d and dt the same day, and the 35 chips set
            // the bet's upper bound.
            lock (play.Server) { play.User("alice").Chips = 35; play.User("alice").LastDay = Today; }
            play.Login();
            play.Do("tap PlayChips");
            // BetDown from the starting 10 stays at 10, the lower bound.
            play.Do("tap BetDown");
            Assert.Contains("BetValue \"10\"", play.Look());
            // Four taps from 10 give 20, then 30, then stop at the 35 chips twice.
            for (int i = 0; i < 4; i++) play.Do("tap BetUp");
            Assert.Contains("BetValue \"35\"", play.Look());
            // Going down from 35 gives 25 and then 15, so the steps stay 10 apart from the clamped
            // value instead of snapping back to multiples of 10.
            play.Do("tap BetDown");
            play.Do("tap BetDown");
            Assert.Contains("BetValue \"15\"", play.Look());
            // With a bet of 15 these are the bet times 1.5, 2, 2.5, 5, 10 and 25 with fractions
            // dropped, so 22.5 shows as 22 and 37.5 as 37.
            foreach (string prize in new[] { "22", "30", "37", "75", "150", "375" })
            {
                Assert.Contains("PrizeValue \"" + prize + "\"", play.Look());
                play.Do("tap TargetUp");
            }
            Assert.Contains("TargetValue \"9000\"", play.Look());
        }
    }

    [Fact]
    public void WithFewerThanTenChipsNoChipsGameStartsAndNoTableOverTheChipsIsCreatedOrJoined()
    {
        using (Play play = new Play("carol"))
        {
            // Dave's open table with a bet of 50 gives carol a table she cannot afford to join.
            new Rival(play, "dave").CreateTable(50, false);
            lock (play.Server) play.User("carol").LastDay = Today;
            play.Login();
            Assert.Equal("PlayChips is disabled", play.Do("tap PlayChips"));
            Assert.Equal("PlayMulti is disabled", play.Do("tap PlayMulti"));
            play.Do("tap JoinVIP");
            play.Do("tap Room50");
            play.Until(() => play.Shows("Name \"Dave\""));
            play.Do("tap Dave");
            Assert.Contains("Message \"You do not have enough chips for this bet.\"", play.Look());
            play.Do("tap CloseError");
            play.Do("tap Create table");
            play.Do("tap CreateTable");
            Assert.Contains("Message \"You do not have enough chips for this bet.\"", play.Look());
            // One table means carol's attempt created none and only dave's remains, and her 5
            // chips are untouched.
            lock (play.Server) Assert.True(play.User("carol").Chips == 5 && play.Server.Tables.Count == 1);
        }
    }

    [Fact]
    public void BuyingChipsUnpaidShowsTheErrorAndGrantsNothing()
    {
        using (Play play = new Play("alice"))
        {
            play.Login();
            play.Do("tap MoreChips");
            play.Do("tap Chips1000");
            play.Do("tap Buy");
            Assert.Contains("Message \"The purchase was not paid.\"", play.Look());
            Assert.DoesNotContain("Chips1000", play.Look());
            // An unpaid purchase leaves the client's own count at alice's 1600.
            Assert.Equal(1600, Controllers.PLController.Me.ChipsCount);
            play.Do("tap CloseError");
            play.Do("tap MoreChips");
            play.Do("tap CloseStore");
            Assert.DoesNotContain("Chips1000", play.Look());
        }
    }

    [Fact]
    public void ExtraRoundsAskTheStoreUnpaidKeepsTheOfferAndAPaidOneAddsItsRoundsOnce()
    {
        using (Play play = new Play())
        {
            play.Do("tap PlaySolo");
            for (int round = 1; round <= 10; round++) play.Farkle();
            foreach (string buy in new[] { "BuyOneRound", "BuyTwoRounds", "BuyThreeRounds" })
            {
                play.Do("tap " + buy);
                Assert.Contains("Message \"The purchase was not paid.\"", play.Look());
                play.Do("tap CloseError");
            }
            // Only the next purchase is paid, so the three earlier buys all stay unpaid.
            BillingAndroid.PayNextPurchaseForTest();
            play.Do("tap BuyTwoRounds");
            // The paid two-round purchase raises the 10 rounds to 12 exactly once, and the two
            // farkles after it end the game with no further offer.
            Assert.Equal(12, play.Desk.RoundsCount);
            Assert.True(play.Enabled("Roll"));
            play.Farkle();
            play.Farkle();
            Assert.DoesNotContain("BuyOneRound", play.Look());
            Assert.Contains("Caption \"Game over\"", play.Look());
        }
    }

    [Fact]
    public void SilverForTenThousandChipsOpensTheRoomAndUnpaidVipGrantsNothing()
    {
        using (Play play = new Play("alice"))
        {
            play.Login();
            play.Do("tap JoinVIP");
            // 8400 is what alice's 1600 chips lack of the 10000 that Silver costs in chips.
            Assert.Contains("ChipsNeeded \"8400\"", play.Look());
            Assert.DoesNotContain("SilverForChips", play.Look());
            Assert.Contains("GetChips [button]", play.Look());
            play.Do("tap BuySilver");
            play.Do("tap CloseError");
            play.Do("tap Gold");
            play.Do("tap BuyGold");
            play.Do("tap CloseError");
            play.Do("tap BuyPlatinum");
            play.Do("tap CloseError");
            Assert.Equal(ServerClasses.SubscribeType.None, Controllers.PLController.Me.Subscribe);
            play.Launch("bob");
            play.Login();
            play.Do("tap JoinVIP");
            play.Do("tap SilverForChips");
            // Silver for chips shows on the server as Subscribe 1 together with bob's reduced chip
            // count, so both are awaited together.
            play.Until(() => play.User("bob").Subscribe == 1 && play.User("bob").Chips == 2100);
            Assert.Contains("Name \"Create table\"", play.Look());
            Assert.DoesNotContain("SilverForChips", play.Look());
        }
    }

    [Fact]
    public void APaidPurchaseGrantsExactlyItsProduct()
    {
        using (Play play = new Play("alice"))
        {
            play.Login();
            play.Do("tap MoreChips");
            play.Do("tap Chips10000");
            BillingAndroid.PayNextPurchaseForTest();
            play.Do("tap Buy");
            // 1600 plus the 10000 bought gives 11600.
            play.Until(() => play.User("alice").Chips == 11600);
            Assert.Equal(0, play.User("alice").Subscribe);
            play.Do("tap JoinVIP");
            play.Do("tap Platinum");
            BillingAndroid.PayNextPurchaseForTest();
            play.Do("tap BuyPlatinum");
            play.Until(() => play.User("alice").Subscribe == 4);
            // The paid Platinum purchase sets Subscribe to 4 and leaves the chips at 11600.
            Assert.Equal(11600, play.User("alice").Chips);
            Assert.Contains("Name \"Create table\"", play.Look());
        }
    }
}
