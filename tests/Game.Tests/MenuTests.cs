using Xunit;

public class MenuTests
{
    [Fact]
    public void FirstLaunchAsksForANameOnTheMapAndKeepsIt()
    {
        string gameData;
        using (Play play = new Play())
        {
            Assert.Contains("state: MainMenu", play.Screen());
            play.TapOn("cube Map");
            play.WaitFor(() => play.Screen().Contains("map course 1") && play.Screen().Contains("[UIChangeName]"));
            play.Do("type Canvas/UIChangeName/nameField Alice", "press Canvas/UIChangeName Change");
            string shown = play.Screen();
            Assert.True(shown.Contains("Your new name is Alice"), shown);
            Assert.Contains("playerNameText: Alice", play.Screen());
            gameData = play.gameData;
        }
        using (Play again = new Play(_gameData: gameData))
        {
            again.TapOn("cube Map");
            Assert.DoesNotContain("[UIChangeName]", again.Screen());
            Assert.Contains("playerNameText: Alice", again.Screen());
        }
    }
}
