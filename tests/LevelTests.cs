/*
 * Covers map mode's saved list of 45 levels. In that list -1 shows as locked, 0 as open, and a
 * higher number as done with that many stars. The tests also cover the clicks that start a level
 * and what clearing level 1 writes back. Prefs writes the list, and ClearLevelOne plays level 1
 * with a chosen time on the clock.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LevelTests
{
    static void Prefs(params int[] levels)
    {
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetInt("TypePlay", 3);
        PlayerPrefs.SetInt("Level", 1);
        // Levels not given are padded with -1 up to 45.
        LevelController.WriteLevel(levels.Concat(Enumerable.Repeat(-1, 45 - levels.Length)).ToList());
    }

    // level 1 is two rows of colour 0: one shot of colour 0 clears it
    static StringWriter ClearLevelOne(float seconds)
    {
        // A null prefs string keeps the list that Prefs has just written.
        var output = Game.Load("GameScenes", null);
        Topbar.Ins._time = seconds;
        Game.Field<BallScript>("_firstBall").SetId(0, 0, 0);
        Game.Shoot(0, 2);
        Game.Frames(120);
        return output;
    }

    [Fact]
    public void LevelScreenShowsDoneOpenAndLockedLevels()
    {
        Prefs(2, 0);
        Game.Load("Levels", null);
        LevelItem done = GameObject.Find("1").GetComponent<LevelItem>();
        Assert.Equal("On", done.GetComponent<Image>().sprite.name);
        Assert.Equal(2, done.Stars.Count(star => star.activeSelf));
        Assert.Equal("Open", GameObject.Find("2").GetComponent<Image>().sprite.name);
        Assert.Equal("Lock", GameObject.Find("45").GetComponent<Image>().sprite.name);
    }

    [Fact]
    public void ClickingALockedLevelDoesNothingAndAnOpenOnePlaysItsMap()
    {
        // An empty prefs string clears the saved list; level 2 is then locked while level 1 still
        // plays.
        Game.Load("Levels");
        GameObject.Find("2").GetComponent<Button>().onClick.Invoke();
        Game.Frames(2);
        // The level screen is still loaded after the locked click.
        Assert.NotNull(GameObject.Find("LevelController"));
        GameObject.Find("1").GetComponent<Button>().onClick.Invoke();
        Game.Frames(2);
        Assert.Equal(new[] { 10, 10, 0 }, new[] { Game.Count(0), Game.Count(1), Game.Count(2) });
        Assert.Equal(3, PlayerPrefs.GetInt("TypePlay"));
    }

    [Fact]
    public void ClearingALevelSavesItsStarsUnlocksTheNextAndShowsTheAdAndThePanel()
    {
        Prefs(0);
        var output = ClearLevelOne(10);
        // Level 1 cleared at 10 seconds earns 3 stars, and level 2 goes from -1 to 0.
        Assert.Equal(new[] { 3, 0, -1 }, LevelController.ReadLevel().Take(3));
        Assert.Contains("Ad: ", output.ToString());
        Assert.True(GameBoard.Instance.LevelComplete.activeSelf);
    }

    [Fact]
    public void AWorseReplayKeepsTheBetterStars()
    {
        Prefs(3, 0);
        // At 100 seconds the replay earns fewer stars, yet the stored 3 stays.
        ClearLevelOne(100);
        Assert.Equal(3, LevelController.ReadLevel()[0]);
    }
}
