/*
 * Tests the solo game's rules end to end through a Play harness. Each test taps PlaySolo, forces
 * the dice with Throw, picks dice by their index with Pick and advances time with Run. It then
 * checks the desk's score table, which buttons are enabled, and the text returned by Look.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SoloRulesTests
{
    /// <summary>
    /// Each case picks every thrown die and reads the first combo line. Roll is expected on only
    /// when mayThrow holds and fewer than six dice were picked, so the six-die 750 case expects
    /// Roll off.
    /// </summary>
    [Theory]
    [InlineData(new[] { 1, 1 }, 200, true)]
    [InlineData(new[] { 1, 1, 1, 1 }, 2000, true)]
    [InlineData(new[] { 5 }, 50, true)]
    [InlineData(new[] { 5, 5, 5 }, 500, true)]
    [InlineData(new[] { 4, 4, 4, 4 }, 800, true)]
    [InlineData(new[] { 2, 2, 3, 3, 6, 6 }, 750, true)]
    [InlineData(new[] { 3, 3, 3, 2, 2, 1 }, 400, false)]
    public void ScoringOfThePickedDice(int[] dice, int score, bool mayThrow)
    {
        using (Play play = new Play())
        {
            play.Do("tap PlaySolo");
            play.Throw(dice);
            play.Pick(Enumerable.Range(0, dice.Length).ToArray());
            Assert.Equal(score, play.Desk.ScoreTable.ComboLineScore[0]);
            Assert.Equal(mayThrow && dice.Length < 6, play.Enabled("Roll"));
        }
    }

    [Fact]
    public void SixDifferentGiveAGuaranteedThousandAndHotDice()
    {
        using (Play play = new Play())
        {
            play.Do("tap PlaySolo");
            play.Throw(1, 2, 3, 4, 5, 6);
            play.Pick(0, 1, 2, 3, 4, 5);
            Assert.Contains("Guaranteed \"+1000\"", play.Look());
            Assert.Equal(1000, play.Desk.ScoreTable.Score);
            // Running 1.1 seconds lets the combination name appear. The second six-different still
            // adds 1000, for 2000, but its name is no longer expected to show.
            play.Run(1.1f);
            Assert.Contains("Name \"Six different\"", play.Look());
            play.Do("tap CloseCombination");
            play.Throw(1, 2, 3, 4, 5, 6);
            play.Pick(0, 1, 2, 3, 4, 5);
            play.Run(1.1f);
            Assert.DoesNotContain("Six different", play.Look());
            Assert.Equal(2000, play.Desk.ScoreTable.Score);
        }
    }

    /// <summary>
    /// 6,6,6 and three pairs are expected to score, so only the first case should count as a
    /// farkle.
    /// </summary>
    [Theory]
    [InlineData(new[] { 2, 2, 3, 4, 6, 3 }, true)]
    [InlineData(new[] { 2, 3, 4, 6, 5, 3 }, false)]
    [InlineData(new[] { 6, 6, 6, 4, 2, 3 }, false)]
    [InlineData(new[] { 2, 2, 3, 3, 4, 4 }, false)]
    public void AThrowWithoutScoringDiceIsAFarkle(int[] dice, bool farkle)
    {
        using (Play play = new Play())
        {
            play.Do("tap PlaySolo");
            play.Throw(dice);
            play.Run(1.6f);
            // A farkle is seen as CurrentMinilevel becoming 1 after 1.6 seconds.
            Assert.Equal(farkle ? 1 : 0, play.Desk.CurrentMinilevel);
            Assert.Equal(farkle, play.Look().Contains("\"Farkle\""));
        }
    }

    [Fact]
    public void SaveNeedsThreeHundredOnTheRoundLine()
    {
        using (Play play = new Play())
        {
            play.Do("tap PlaySolo");
            // The 5 and the three 2s make 250 (50 plus 200), which is below 300, so Save stays
            // off. The next 5 brings the line to 300.
            play.Throw(5, 2, 2, 2, 3, 4);
            play.Pick(0, 1, 2, 3);
            Assert.False(play.Enabled("Save"));
            play.Throw(5, 3);
            play.Pick(0);
            Assert.True(play.Enabled("Save"));
            play.Do("tap Save");
            Assert.Equal(1, play.Desk.CurrentMinilevel);
            Assert.Equal(300, play.Desk.ScoreTable.Score);
        }
    }

    [Fact]
    public void TheThirdFarkleInARowTakesAThousandAndSaveStartsTheCountAgain()
    {
        using (Play play = new Play())
        {
            play.Do("tap PlaySolo");
            // The save after two farkles restarts the count. Only the third farkle after it, the
            // throw known from the farkle theory, takes the 1000 away, leaving 0.
            for (int i = 0; i < 2; i++) play.Farkle();
            play.Throw(1, 1, 1, 2, 3, 4);
            play.Pick(0, 1, 2);
            play.Do("tap Save");
            for (int i = 0; i < 2; i++) play.Farkle();
            Assert.Equal(1000, play.Desk.ScoreTable.Score);
            play.Throw(2, 2, 3, 4, 6, 3);
            Assert.Equal(0, play.Desk.ScoreTable.Score);
            Assert.Contains("Guaranteed \"-1000\"", play.Look());
        }
    }

    [Fact]
    public void ANewScoreEntersTheTopThreeAtItsPlaceAndIsKept()
    {
        using (Play play = new Play())
        {
            // The three high scores are seeded in the prefs file before Launch so the game loads
            // them.
            File.AppendAllText(play.Prefs, "HighScore_0\t5000\nHighScore_1\t2000\nHighScore_2\t100\n");
            play.Launch(null);
            play.Do("tap PlaySolo");
            // Ten rounds each save 300 from the three 3s, totalling 3000, which lands between 5000
            // and 2000. The old 100 is dropped.
            for (int round = 1; round <= 10; round++) { play.Throw(3, 3, 3, 2, 4, 6); play.Pick(0, 1, 2); play.Do("tap Save"); }
            play.Do("tap No");
            Assert.Contains("Top2 \"3000\"", play.Look());
            Assert.Equal(new[] { 5000, 3000, 2000 }, new[] { PlayerPrefs.GetInt("HighScore_0"), PlayerPrefs.GetInt("HighScore_1"), PlayerPrefs.GetInt("HighScore_2") });
        }
    }
}
