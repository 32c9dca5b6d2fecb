/*
 * A launch with no saved prefs offers the tutorial and starts the music track. A second Launch on
 * the same prefs file goes straight to the menu with the chips counter in view.
 */
using UnityEngine;
using Xunit;

public class LaunchTests
{
    [Fact]
    public void FirstLaunchShowsTheFirstPlayDialogAndTheNextOneTheMenu()
    {
        using (Play play = new Play(returning: false))
        {
            Assert.Contains("Tutorial [button]", play.Look());
            Assert.Contains("[audio] music music 0", play.Log.ToString());
            play.Launch(null);
            Assert.Contains("PlaySolo [button]", play.Look());
            Assert.DoesNotContain("Tutorial", play.Look());
            Assert.True(Display.InView(Controllers.director.ChipsText.gameObject));
        }
    }
}
