using Xunit;

public class StartTests
{
    [Fact]
    public void runTestsRunsTheGamesOwnSuite()
    {
        var run = PlayerRun.run("", "--", "run_tests");
        Assert.Contains("all tests passed successfully!", run.output);
        Assert.Contains("EXIT SUCCESS", run.output);
        Assert.Equal(0, run.exitCode);
    }

    [Fact]
    public void inGameWorldStartsEmptyAndTicks()
    {
        var world = TestGame.newWorld();
        ulong before = world.data.currentTick;
        world.update();
        Assert.Equal(before + 1, world.data.currentTick);
    }
}
