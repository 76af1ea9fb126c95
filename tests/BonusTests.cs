/*
 * Checks the bonus mark: an eat of more than twenty balls gives the next shooter ball an x2 mark,
 * eating with that marked ball doubles the score and shows x2 until it hides, and recycling the
 * ball strips the mark.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BonusTests
{
    // one eat of 21 balls: rows 2 and 3 and the ball at [1,0]
    static BallScript Streak()
    {
        Game.Load("GameScenes");
        // Here i / 10 picks row 2 or 3 and i % 10 the column, so i = 13 gives (3, 3); with (1, 0)
        // that makes 21 cells.
        Game.Paint(0, Enumerable.Range(0, 20).Select(i => (2 + i / 10, i % 10)).Append((1, 0)).ToArray());
        Game.Manager.CheckEat(Game.Manager.Balls[2, 0]);
        return Game.Field<BallScript>("_firstBall");
    }

    [Fact]
    public void AStreakOverTwentyMarksTheShooterBallAndEatingItDoublesThatEat()
    {
        BallScript marked = Streak();
        Assert.Equal(2, marked.BonusIndex);
        Assert.Equal("x2", marked.transform.GetChild(0).GetComponentInChildren<SpriteRenderer>().sprite.name);
        Game.Paint(5, (1, 1), (1, 2));
        marked.SetId(5, 2, 2);
        Game.Manager.Balls[2, 2] = marked;
        Game.Manager.CheckEat(marked);
        Assert.Equal("50", Game.Manager.TopBar.Score.text);
        Assert.True(Game.Manager.x2.activeSelf);
        // After the show time, Hide has set Bonus2 back to 1 and hidden x2.
        Game.Frames(251);
        Assert.Equal((false, 1), (Game.Manager.x2.activeSelf, Game.Manager.Bonus2));
    }

    [Fact]
    public void ARecycledBallComesBackWithoutItsMark()
    {
        BallScript marked = Streak();
        marked.gameObject.Recycle();
        // Spawn hands back the very object just recycled, so the mark must have been cleared on
        // the way.
        Assert.Same(marked.gameObject, Game.Manager.BallPrefab.Spawn());
        Assert.Equal((0, 0), (marked.BonusIndex, marked.transform.childCount));
    }
}
