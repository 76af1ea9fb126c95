/*
 * Plays free mode from a fresh scene: the starting grid, a shot that bounces off the wall,
 * swapping the shooter balls, eating, the neighbour rule of offset rows, balls dropping once cut
 * off from the top, and combos. Each test loads its own scene. Most eats are forced by painting
 * cells with Game.Paint and then calling CheckEat directly instead of shooting.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class FreePlayTests
{
    [Fact]
    public void FreePlayStartsWithFourRowsOfTenAndScoreZero()
    {
        Game.Load("GameScenes");
        Assert.Equal(new[] { 10, 10, 10, 10, 0 }, new[] { Game.Count(0), Game.Count(1), Game.Count(2), Game.Count(3), Game.Count(4) });
        Assert.Equal("0", Game.Manager.TopBar.Score.text);
        // NumTypeBall=7 lets colour 7 into the grid.
        Game.Load("GameScenes", "NumTypeBall=7");
        Assert.Contains(Game.Manager.Balls.Cast<BallScript>(), ball => ball?.Id == 7);
    }

    [Fact]
    public void ShotAimedAtTheSideBouncesOffTheWallSticksAndTheNextBallMovesUp()
    {
        Game.Load("GameScenes");
        BallScript second = Game.Field<BallScript>("_secondBall");
        // A point low and far to the left makes the aim angle steep, over 60 degrees, so the ball
        // reaches the left wall before the grid.
        Game.Shoot(-5, -6);
        BallScript shot = Game.Manager.FlyingBall;
        Assert.True(Game.Manager.DirectObj.eulerAngles.z > 60);
        bool bounced = false;
        for (int i = 0; i < 200 && Game.Manager.IsMoving; i++)
        {
            Game.Frames(1);
            // The shot starts out moving left, so a positive x velocity at any frame means it has
            // bounced.
            bounced |= shot.GetComponent<Rigidbody2D>().velocity.x > 0;
        }
        Assert.True(bounced);
        Assert.Same(shot, Game.Manager.Balls[shot.Row, shot.Coll]);
        Assert.True(shot.GetComponent<Rigidbody2D>().isKinematic);
        Assert.Same(second, Game.Field<BallScript>("_firstBall"));
        // The old second ball moves up to the shooting spot at y -8, and a new second ball appears
        // at x -2.
        Assert.Equal(-8, second.transform.position.y, 3);
        Assert.Equal(-2, Game.Field<BallScript>("_secondBall").transform.position.x);
    }

    [Fact]
    public void SpaceSwapsTheColoursOfTheShooterBalls()
    {
        Game.Load("GameScenes", seed: 3);
        int first = Game.Field<BallScript>("_firstBall").Id, second = Game.Field<BallScript>("_secondBall").Id;
        Input.spaceDown = true;
        Game.Frames(1);
        Assert.Equal((second, first), (Game.Field<BallScript>("_firstBall").Id, Game.Field<BallScript>("_secondBall").Id));
    }

    [Fact]
    public void ShotJoiningTwoOfItsColourRemovesThemAndScores()
    {
        var output = Game.Load("GameScenes");
        Game.Shoot(-0.25f, 2);
        // The cells are painted after the shot has left, so the two cells next to where it lands
        // share its colour and no other ball does.
        Game.Paint(Game.Manager.FlyingBall.Id, (3, 4), (2, 4));
        Game.Frames(100);
        Assert.Null(Game.Manager.Balls[3, 4]);
        Assert.Null(Game.Manager.Balls[2, 4]);
        Assert.Equal("10", Game.Manager.TopBar.Score.text);
        Assert.Contains("Sound: Boom", output.ToString());
    }

    [Fact]
    public void SetNewBallColoursTheBallAtRowOneColumnFiveAndAddsTheColour()
    {
        Game.Load("GameScenes");
        Game.Manager.SetNewBall(6);
        Assert.Equal(6, Game.Manager.Balls[1, 5].Id);
        Assert.Contains(6, Game.Field<List<int>>("lsNumBall"));
    }

    [Fact]
    public void CheckFollowsTheOffsetOfEvenAndOddRows()
    {
        Game.Load("GameScenes");
        // In even row 2, column 4 touches column 3 of rows 1 and 3. In odd row 3, column 7 touches
        // column 8 of row 2, which touches column 8 of row 1.
        Game.Paint(0, (2, 4), (1, 3), (3, 3));
        Game.Manager.CheckEat(Game.Manager.Balls[2, 4]);
        Assert.Null(Game.Manager.Balls[1, 3]);
        Assert.Null(Game.Manager.Balls[3, 3]);
        Game.Paint(0, (3, 7), (2, 8), (1, 8));
        Game.Manager.CheckEat(Game.Manager.Balls[3, 7]);
        Assert.Null(Game.Manager.Balls[2, 8]);
        Assert.Null(Game.Manager.Balls[1, 8]);
    }

    [Fact]
    public void BallsNoLongerHangingFromTheTopFallAndScoreOneEach()
    {
        Game.Load("GameScenes");
        // Eating all of row 1 cuts rows 2 and 3 off from row 0.
        Game.Paint(0, (1, 0), (1, 1), (1, 2), (1, 3), (1, 4), (1, 5), (1, 6), (1, 7), (1, 8), (1, 9));
        BallScript orphan = Game.Manager.Balls[3, 0];
        Game.Manager.CheckEat(Game.Manager.Balls[1, 0]);
        Assert.Equal(new[] { 10, 0, 0, 0 }, new[] { Game.Count(0), Game.Count(1), Game.Count(2), Game.Count(3) });
        Assert.Equal("50", Game.Manager.TopBar.Score.text);
        // Cut-off balls stop being kinematic so that they fall. After 51 frames the object is
        // destroyed, and Unity's bool test of a destroyed object gives false.
        Assert.False(orphan.GetComponent<Rigidbody2D>().isKinematic);
        Game.Frames(51);
        Assert.False(orphan);
    }

    [Fact]
    public void CombosCountEatsInARowAndAMissResetsThem()
    {
        var output = Game.Load("GameScenes");
        // Paint gives every other ball a colour from 1 to 6 that differs from its neighbours', so
        // colour 0 marks exactly the balls to eat.
        Game.Paint(0, (3, 0), (3, 1), (3, 2));
        Game.Manager.CheckEat(Game.Manager.Balls[3, 0]);
        Game.Paint(0, (3, 4), (3, 5), (3, 6));
        Game.Manager.CheckEat(Game.Manager.Balls[3, 4]);
        Assert.Contains("Sound: XCombo", output.ToString());
        // Ball [2, 0] has no neighbour of its colour, so this is a miss that resets the combo.
        Game.Manager.CheckEat(Game.Manager.Balls[2, 0]);
        Assert.Contains("Sound: BoomFail", output.ToString());
        output.GetStringBuilder().Clear();
        Game.Paint(0, (2, 4), (2, 5), (2, 6));
        Game.Manager.CheckEat(Game.Manager.Balls[2, 4]);
        // After the miss, a single eat plays no combo sound.
        Assert.DoesNotContain("XCombo", output.ToString());
    }
}
