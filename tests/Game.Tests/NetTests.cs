using System;
using System.IO;
using UnityEngine;
using Xunit;

public class NetTests
{
    const string DownloadDialog = "press Canvas/UIEditorMenu DownloadDialogue True";

    // A player named on the map, with the tournament info and its course downloaded.
    static Play Named(string _name, string _gameData = null, string _serverData = null)
    {
        Play play = new Play(_gameData: _gameData, _serverData: _serverData);
        play.TapOn("cube Map");
        if (_gameData == null)
        {
            play.WaitFor(() => play.Screen().Contains("[UIChangeName]"));
            play.Do("type Canvas/UIChangeName/nameField " + _name, "press Canvas/UIChangeName Change", "press Canvas/UIDialogue okClick");
        }
        play.WaitFor(() => GameState.currentTournamentId > 0 && File.Exists(play.gameData + "/downloaded/102.jpg"));
        return play;
    }

    // A pull from the screen centre along the course's _angle (0 up the rows, 90 along the columns), then the roll.
    static void Shoot(Play _play, float _angle, float _pull)
    {
        float a = (_angle - 30f - GameState.Instance.mainCamera.GetComponent<MainCamera>().GetCameraYAngle()) * Mathf.Deg2Rad;
        _play.Do(FormattableString.Invariant($"drag 540 960 {540 - Mathf.Sin(a) * _pull} {960 - Mathf.Cos(a) * _pull}"));
        _play.WaitFor(() => GameState.Instance.ball.GetComponent<Ball>().resting || GameState.currentGameState != gameState.Game);
    }

    static string Row(string _field) => "scrollViewContent/LeaderboardLine(Clone)/" + _field;

    // Job 8: tournament 1 on course 102 is joined, played (the rank and the leaderboard from the server), raced
    // against the leader's ghost by a second player, and once over, its prize is a chest given once.
    [Fact]
    public void ATournamentIsPlayedRankedRacedAgainstTheLeadersGhostAndItsPrizeClaimedOnce()
    {
        string aliceData, serverData;
        int alice;
        using (Play play = Named("Alice"))
        {
            play.Do("press Canvas/UIMap TournamentButton");
            play.WaitFor(() => play.Screen().Contains("Can't load leaderboard"));
            Assert.Contains("timerText: Ends in 71h", play.Screen());
            play.Do("press Canvas/UITournament PlayButton");
            play.WaitFor(() => GameState.currentGameState == gameState.Game && GameState.Instance.ball.GetComponent<Ball>().resting);
            Shoot(play, 0f, 250f);
            Shoot(play, 90f, 250f);
            Assert.Contains("Best: ", play.Screen());
            play.Do("press Canvas/UIGameOver MapButton");
            play.WaitFor(() => play.Screen().Contains(Row("positionText: #1")));
            alice = GameState.Instance.playerId;
            string shown = play.Screen();
            Assert.Contains("positionText: #1", shown);
            Assert.Contains(shown.Split('\n'), l => l.TrimEnd('\r').EndsWith(Row("nameText: Player" + alice)));
            Assert.Contains(Row("shotsText: 2"), shown);
            Assert.Equal(TrackManager.Instance.currentPlaythrough.totalTime, GameState.currentTournamentTime);
            serverData = play.serverData;
            aliceData = play.gameData;
            Assert.Equal(File.ReadAllBytes(aliceData + "/downloaded/downloaded_replay_000102.bytes"), File.ReadAllBytes(serverData + "/tournament/1/replay_1_" + alice + ".bytes"));
        }
        using (Play play = Named("Bob", _serverData: serverData))
        {
            play.Do("press Canvas/UIMap TournamentButton");
            play.WaitFor(() => File.Exists(play.gameData + "/downloaded/tournament_replay_1_" + alice + ".bytes"));
            Assert.Contains(Row("nameText: Player" + alice), play.Screen());
            play.Do("press Canvas/UITournament PlayButton");
            play.WaitFor(() => GameState.currentGameState == gameState.Game && GameState.Instance.ball.GetComponent<Ball>().resting);
            GameObject ghost = GameState.Instance.replayBall[0];
            Assert.False(ghost.activeSelf);
            Vector3 start = ghost.transform.position;
            Shoot(play, 0f, 250f);
            Assert.True(ghost.activeSelf && Vector3.Distance(ghost.transform.position, start) > 0.5f, "ghost at " + ghost.transform.position);
        }
        // Three days on (the save's end date moved back): the final rank gives a chest, once.
        Environment.SetEnvironmentVariable("GAME_DATA", aliceData);
        EngineLoop.Reset();
        PlayerPrefs.SetString("tournament_end", DateTime.UtcNow.AddMinutes(-1).ToBinary().ToString());
        using (Play play = Named("Alice", aliceData, serverData))
        {
            play.Do("press Canvas/UIMap TournamentButton");
            play.WaitFor(() => play.host.Find("Canvas/UITournament/prizeButton").activeSelf);
            Assert.Contains("positionLabelText: Final position", play.Screen());
            play.Do("press Canvas/UITournament ClaimPrize");
            Assert.Contains("countText: 7", play.Screen());
            for (int i = 0; i < 10 && GameState.currentGameState == gameState.OpenChest; i++)
            {
                play.Do("press Canvas/UIOpenChest Open", "wait 60");
            }
            play.WaitFor(() => play.Screen().Contains("New tournament is not ready yet."));
            Assert.False(play.host.Find("Canvas/UITournament/prizeButton").activeSelf);
            Assert.True(GameState.gemsCount >= 6);
        }
    }

    // Job 12: a course's code (101 is "aaadc") gives its level in the Downloaded tab; an unused code says so.
    [Fact]
    public void ALevelDownloadsByItsCodeAndAnUnusedCodeSaysSo()
    {
        using (Play play = new Play())
        {
            play.TapOn("cube EditorMenu");
            play.Do(DownloadDialog, "type Canvas/UIEditorMenu/levelCodeField AAADC", "press Canvas/UIEditorMenu DownloadLevel");
            play.WaitFor(() => play.Screen().Contains("downloadInfoText: Downloaded"));
            string shown = play.Screen();
            Assert.Contains("headerText: Downloaded levels", shown);
            Assert.Contains("TrackSlot(Clone)/codeText: AAADC", shown);
            Assert.Equal(File.ReadAllBytes(play.serverData + "/levels/101.bytes"), File.ReadAllBytes(play.gameData + "/downloaded/101.bytes"));

            play.Do("type Canvas/UIEditorMenu/levelCodeField ZZZZZ", "press Canvas/UIEditorMenu DownloadLevel");
            play.WaitFor(() => play.Screen().Contains("downloadInfoText: Level with this code does not exist."));
            Assert.Single(GameState.Instance.editorLevels, l => l.type == levelType.Downloaded);
            Assert.False(File.Exists(play.gameData + "/downloaded/" + TrackManager.LevelCodeToLevelId("zzzzz") + ".bytes"));
        }
    }

    // Job 9: past the fourth slot the map offers test level 201 (the test pack); played, it is rated up on the
    // results, the server counts the vote, and the level is marked tested so the map offers it no more.
    [Fact]
    public void ATestLevelIsPlayedRatedCountedByTheServerAndThenMarkedTested()
    {
        string gameData;
        using (Play play = Named("Alice"))
        {
            gameData = play.gameData;
        }
        // A player who has got past the fourth slot of the path.
        PlayerPrefs.SetInt("path_button", 4);
        using (Play play = Named("Alice", gameData))
        {
            GameObject badge = play.host.Find("Canvas/UIMap/GoodOrBad");
            play.WaitFor(() => badge.activeSelf);
            play.Do("press Canvas/UIMap GoodOrBadButton");
            play.WaitFor(() => GameState.currentGameState == gameState.Game && GameState.Instance.ball.GetComponent<Ball>().resting);
            Assert.Contains("parText: Par 3", play.Screen());
            Shoot(play, 0f, 380f);
            play.WaitFor(() => play.Screen().Contains("upvotesText: 0"));
            Assert.True(play.host.Find("Canvas/UIGameOver/rateHolder").activeSelf);
            play.Do("press Canvas/UIGameOver RateButton 1");
            play.WaitFor(() => File.Exists(play.serverData + "/server/ratings/201.txt"));
            Assert.Equal(GameState.Instance.playerId + " 1\n", File.ReadAllText(play.serverData + "/server/ratings/201.txt"));
            Assert.False(play.host.Find("Canvas/UIGameOver/rateHolder").activeSelf);
            play.Do("press Canvas/UIGameOver MapButton", "wait 120");
            Assert.Contains("state: Map", play.Screen());
            Assert.False(badge.activeSelf);
            Assert.Equal(201, PlayerPrefs.GetInt("tested_0"));
        }
    }
}
