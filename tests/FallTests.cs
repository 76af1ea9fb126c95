/*
 * Drives the falling grid frame by frame. Rows step down roughly every 430 frames while a new row
 * enters at the top, and time mode falls faster. A ball reaching the line ends the game at once in
 * map mode. In the other modes it stops the fall, sounds the alarm and ends the game after a
 * delay, unless the line is cleared first.
 */
using UnityEngine;
using Xunit;

public class FallTests
{
    /// <summary>
    /// The tests use (-3, -4) as a point the game counts as on the line.
    /// </summary>
    static void PutOnTheLine(BallScript ball) => ball.transform.position = new Vector2(-3, -4);

    [Fact]
    public void RowsFallAndANewRowComesInEveryBallHeight()
    {
        Game.Load("GameScenes");
        BallScript top = Game.Manager.Balls[0, 0];
        int frames = 0;
        // Counts frames until another ball takes cell [0, 0]; the 1000 cap stops the loop if that
        // never happens.
        for (; Game.Manager.Balls[0, 0] == top && frames < 1000; frames++)
        {
            Game.Frames(1);
        }
        Assert.InRange(frames, 425, 435);
        Assert.Equal(1, top.Row);
        Assert.Equal(new[] { 10, 10, 10, 10, 10 }, new[] { Game.Count(0), Game.Count(1), Game.Count(2), Game.Count(3), Game.Count(4) });
    }

    [Fact]
    public void TimeModeFallsFaster()
    {
        Game.Load("GameScenes", "TypePlay=2");
        float y = Game.Manager.Balls[3, 0].transform.position.y;
        Game.Frames(50);
        Assert.Equal(y - 0.15f, Game.Manager.Balls[3, 0].transform.position.y, 3);
    }

    [Fact]
    public void NoRoomForANewRowEndsTheGame()
    {
        Game.Load("GameScenes");
        // A ball placed in row 15 is what leaves the next new row no room when the rows step down
        // about 440 frames later.
        Game.Manager.Balls[15, 0] = Game.Manager.Balls[3, 0];
        Game.Manager.Balls[3, 0] = null;
        Game.Frames(440);
        Assert.True(GameBoard.Instance.GameOver.activeSelf);
    }

    [Fact]
    public void BallOnTheLineSoundsTheAlarmStopsTheFallAndEndsTheGameThreeSecondsLater()
    {
        var output = Game.Load("GameScenes");
        PlayerPrefs.SetInt("Score", 70);
        PutOnTheLine(Game.Manager.Balls[3, 0]);
        // At 140 frames the fall has stopped but the game is not over yet; 20 more frames end it.
        Game.Frames(140);
        Assert.False(Game.Manager.IsMoveDown);
        Assert.False(GameBoard.Instance.GameOver.activeSelf);
        Game.Frames(20);
        Assert.Equal("70", GameBoard.Instance.GameOver.GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(0, Game.Count(3));
        Assert.Equal(1, output.ToString().Split("Sound: Aooga").Length - 1);
        // A null prefs string keeps PlayerPrefs, so the score of 70 saved before the end shows as
        // the best score after the reload.
        Game.Load("GameScenes", null);
        Assert.Equal("70", Game.Manager.TopBar.BestScore.text);
    }

    [Fact]
    public void ClearingTheLineInTimeLetsTheGameGoOn()
    {
        Game.Load("GameScenes");
        BallScript ball = Game.Manager.Balls[3, 0];
        PutOnTheLine(ball);
        Game.Frames(10);
        // Both the grid cell and the object go, so nothing is left on the line.
        Game.Manager.Balls[3, 0] = null;
        ball.gameObject.Recycle();
        Game.Frames(200);
        Assert.False(GameBoard.Instance.GameOver.activeSelf);
        Assert.True(Game.Manager.IsMoveDown);
    }

    [Fact]
    public void InMapModeABallOnTheLineEndsTheGameAtOnceButTheFlyingBallNever()
    {
        Game.Load("GameScenes", "TypePlay=3 Level=1");
        Game.Shoot(0, 2);
        // The flying ball crosses the line without ending the game; only a grid ball on it does.
        Game.Frames(10);
        Assert.False(GameBoard.Instance.GameOver.activeSelf);
        PutOnTheLine(Game.Manager.Balls[1, 0]);
        Game.Frames(2);
        Assert.True(GameBoard.Instance.GameOver.activeSelf);
    }
}
