/*
 * Plays the offline game without logging in: the tutorial's scripted steps, a ten-round solo game,
 * the help slides and the error window. Throws are fixed through Play.Throw, and dice are picked
 * by clicking their places. Progress is read from the screen text or from the tutorial and desk
 * objects.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SoloGameTests
{
    [Fact]
    public void TutorialRunsItsThirteenStepsWithTheScriptedThrowsIntoTheNormalGame()
    {
        // A fresh install, so the Tutorial button is offered.
        using (Play play = new Play(returning: false))
        {
            play.Do("tap Tutorial");
            TrainingController tutorial = play.Desk._training;
            Assert.Equal(13, tutorial.Steps.Count);
            // The tutorial supplies its own throws, so no ManuallyGenerated is set. The five lands
            // on place 3, at x = -30 + 10 × 3 = 0, and picking it moves the tutorial to step 2.
            play.Do("tap Roll");
            play.Run(1.1f);
            Assert.Contains("Die5 die 5 at (0.0, 5.0)", play.Look());
            play.Pick(3);
            Assert.Equal(2, tutorial.TrainingStep);
            play.Do("tap Roll");
            play.Run(1.1f);
            play.Pick(0, 1, 2, 3);
            Assert.Equal(4, tutorial.TrainingStep);
            play.Do("tap Save");
            play.Do("tap Roll");
            play.Run(1.1f);
            play.Pick(0, 1, 2, 3);
            Assert.Equal(7, tutorial.TrainingStep);
            play.Do("tap Save");
            Assert.Equal(1, play.Desk.CurrentMinilevel);
            play.Do("tap Roll");
            // The scripted farkle needs 2.7 seconds, the same as Play.Farkle's 1.1 plus 1.6, for
            // its animation to end the round.
            play.Run(2.7f);
            Assert.Equal(8, tutorial.TrainingStep);
            Assert.Contains("\"Farkle\"", play.Look());
            play.Do("tap Roll");
            play.Run(1.1f);
            play.Pick(0, 1, 2, 3, 5, 6);
            Assert.Equal(10, tutorial.TrainingStep);
            play.Run(1.1f);
            play.Do("tap CloseCombination");
            play.Do("tap Roll");
            play.Run(1.1f);
            play.Pick(1, 2);
            play.Do("tap Save");
            Assert.Equal(12, tutorial.TrainingStep);
            play.Do("tap Roll");
            play.Run(1.1f);
            Assert.Equal(13, tutorial.TrainingStep);
            // At the end all six dice are either still among the thrown dice or on the first
            // combination line.
            Assert.Equal(6, play.Desk.ThrowCubics.Count + play.Desk.PointsOnComboLine[0].Cubics.Count);
        }
    }

    [Fact]
    public void SoloGameRollsPicksSavesAndEndsAfterTenRoundsWithTheOfferOnce()
    {
        using (Play play = new Play())
        {
            play.Do("tap PlaySolo");
            Assert.False(Display.InView(Controllers.mainMenuController.gameObject));
            // Play.Throw fixes both the values and places 0 to 5, so places 0 to 4 hold 1, 1, 1, 5
            // and 2.
            play.Throw(1, 1, 1, 5, 2, 3);
            play.Pick(0, 1, 2, 3, 4);
            // With the 2 among the picks, Save stays off.
            Assert.False(play.Enabled("Save"));
            play.Do("click 5 -8");
            // 1050 is three ones (1000) plus a five (50).
            Assert.Contains("Line1Score \"1050\"", play.Look());
            play.Do("tap Save");
            // Rounds 2 to 10 all farkle, which ends the ten-round game with an offer of an extra
            // round, declined below with No.
            for (int round = 2; round <= 10; round++) play.Farkle();
            Assert.Contains("BuyOneRound [button]", play.Look());
            play.Do("tap No");
            Assert.Contains("Score \"-1950\"", play.Look());
            // PlayAgain resets the total to 0 and gives the dice back.
            play.Do("tap PlayAgain");
            Assert.Contains("Total \"0\"", play.Look());
            Assert.True(play.Enabled("Roll"));
            play.Do("tap Back");
            Assert.True(Display.InView(Controllers.mainMenuController.gameObject));
        }
    }

    [Fact]
    public void HelpSlidesStopAtTheEndsAndCloseToTheMenu()
    {
        using (Play play = new Play())
        {
            play.Do("tap HelpRight");
            // HelpRight from the menu opens the help on its last page, where Right is disabled.
            Assert.Contains("Help page 5 of 5", play.Look());
            Assert.Equal("Right is disabled", play.Do("tap Right"));
            play.Do("tap Left");
            play.Do("tap HelpLeft");
            Assert.Contains("Help page 4 of 5", play.Look());
            // Escape inside the help returns to the menu without asking to quit.
            play.Do("key escape");
            Assert.True(Display.InView(Controllers.mainMenuController.gameObject));
            Assert.False(Host.QuitRequested);
            play.Do("tap HelpLeft");
            play.Do("tap Left");
            play.Do("tap Left");
            // On the first page Left refuses the tap.
            Assert.Equal("Left is disabled", play.Do("tap Left"));
            play.Do("tap CloseHelp");
            Assert.Contains("PlaySolo [button]", play.Look());
        }
    }

    [Fact]
    public void ErrorWindowShowsItsTextAndClosesByButtonOrEscape()
    {
        using (Play play = new Play())
        {
            play.Do("tap MoreChips");
            Assert.Contains("Message \"You must login with Facebook first.\"", play.Look());
            Assert.Contains("Caption \"Error\"", play.Look());
            play.Do("tap CloseError");
            Assert.DoesNotContain("login with Facebook first", play.Look());
            play.Do("tap MoreChips");
            // Escape closes the open error window first. Only a second escape, with nothing open,
            // asks to quit.
            play.Do("key escape");
            Assert.DoesNotContain("login with Facebook first", play.Look());
            Assert.False(Host.QuitRequested);
            play.Do("key escape");
            Assert.True(Host.QuitRequested);
        }
    }
}
