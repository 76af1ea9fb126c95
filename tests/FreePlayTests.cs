using Xunit;

public class FreePlayTests
{
    [Fact]
    public void FreePlayStartsWithFourRowsOfTenAndScoreZero()
    {
        Game.Load("GameScenes");
        Assert.Equal(new[] { 10, 10, 10, 10, 0 }, new[] { Game.Count(0), Game.Count(1), Game.Count(2), Game.Count(3), Game.Count(4) });
        Assert.Equal("0", ManagerController.Instance.TopBar.Score.text);
    }
}
