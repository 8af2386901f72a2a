using System;
using System.IO;
using System.Linq;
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
            play.Rename(_name);
            play.Do("press Canvas/UIDialogue okClick");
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

    static void InPlay(Play _play) => _play.WaitFor(() => GameState.currentGameState == gameState.Game && GameState.Instance.ball.GetComponent<Ball>().resting);

    static string Row(string _field) => "scrollViewContent/LeaderboardLine(Clone)/" + _field;

    // A leaderboard row, first or not, under the name.
    static bool HasRow(Play _play, string _name) => _play.Screen().Split('\n').Any(l => l.TrimEnd('\r').EndsWith("/nameText: " + _name));

    // Tournament 1 on course 102 is joined, played (the rank and the leaderboard from the server), raced
    // against the leader's ghost by a second player, and once over, its prize is a chest given once.
    [Fact]
    public void ATournamentIsPlayedRankedRacedAgainstTheLeadersGhostAndItsPrizeClaimedOnce()
    {
        string annData, serverData;
        int annId;
        using (Play play = Named("Ann Lee"))
        {
            play.Do("press Canvas/UIMap TournamentButton");
            play.WaitFor(() => play.Screen().Contains("Can't load leaderboard"));
            Assert.Contains("timerText: Ends in 71h", play.Screen());
            play.Do("press Canvas/UITournament PlayButton");
            InPlay(play);
            Shoot(play, 0f, 250f);
            Shoot(play, 90f, 250f);
            Assert.Contains("Best: ", play.Screen());
            play.Do("press Canvas/UIGameOver MapButton");
            play.WaitFor(() => play.Screen().Contains(Row("positionText: #1")));
            annId = GameState.Instance.playerId;
            string shown = play.Screen();
            Assert.Contains("positionText: #1", shown);
            Assert.Contains(Row("nameText: Ann Lee"), shown);
            Assert.Contains(Row("shotsText: 2"), shown);
            Assert.Equal(TrackManager.Instance.currentPlaythrough.totalTime, GameState.currentTournamentTime);
            serverData = play.serverData;
            annData = play.gameData;
            Assert.Equal(File.ReadAllBytes(annData + "/downloaded/downloaded_replay_000102.bytes"), File.ReadAllBytes(serverData + "/tournament/1/replay_1_" + annId + ".bytes"));
        }
        using (Play play = Named("Bob", _serverData: serverData))
        {
            play.Do("press Canvas/UIMap TournamentButton");
            play.WaitFor(() => File.Exists(play.gameData + "/downloaded/tournament_replay_1_" + annId + ".bytes"));
            Assert.True(HasRow(play, "Ann Lee"));
            play.Do("press Canvas/UITournament PlayButton");
            InPlay(play);
            GameObject ghost = GameState.Instance.replayBall[0];
            Assert.False(ghost.activeSelf);
            Vector3 start = ghost.transform.position;
            Shoot(play, 0f, 250f);
            Assert.True(ghost.activeSelf && Vector3.Distance(ghost.transform.position, start) > 0.5f, "ghost at " + ghost.transform.position);
            // Both rows under the names typed; a rename from the settings shows on the next visit.
            Shoot(play, 90f, 250f);
            play.Do("press Canvas/UIGameOver MapButton");
            play.WaitFor(() => HasRow(play, "Bob") && HasRow(play, "Ann Lee"));
            play.Do("press Canvas/UITournament/BackButton onClick", "press Canvas/UIMap/SettingsButton onClick", "press Canvas/UISettings/ChangeNameButton onClick");
            play.Rename("Bobby Tables");
            play.Do("press Canvas/UIDialogue okClick", "press Canvas/UISettings/CloseButton onClick", "press Canvas/UIMap TournamentButton");
            play.WaitFor(() => HasRow(play, "Bobby Tables") && HasRow(play, "Ann Lee"));
        }
        // Three days on (the save's end date moved back): the final rank gives a chest, once.
        Environment.SetEnvironmentVariable("GAME_DATA", annData);
        EngineLoop.Reset();
        PlayerPrefs.SetString("tournament_end", DateTime.UtcNow.AddMinutes(-1).ToBinary().ToString());
        using (Play play = Named("Ann Lee", annData, serverData))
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

    // A course's code (101 is "aaadc") gives its level in the Downloaded tab; an unused code says so.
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

    // Past the fourth slot the map offers test level 201 (the test pack); played, it is rated up on the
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
            InPlay(play);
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

    const string Slot = "Canvas/UIEditorMenu/trackSlotsHolder/TrackSlot(Clone)/";

    // A new level (three tiles, a hole, the start) built in the editor, named, test-played into the hole, then Go Live.
    static void BuildTestAndPublish(Play _play)
    {
        _play.TapOn("cube EditorMenu");
        _play.Do("press " + Slot + "EditButton PointerDown", "press " + Slot + "EditButton PointerClick", "wait 60",
            "drag 281 70 540 960 20", "drag 281 70 540 1024 20", "drag 281 70 540 1024 20", "drag 841 70 540 1024 20",
            "press Canvas/UIEditor TabButtonPressed 2", "drag 71 70 540 776 20", "press Canvas/UIEditorPause Show",
            "type Canvas/UIEditorPause/levelNameField Long Putt", "press Canvas/UIEditorPause LevelNameInputOnEndEdit Long Putt",
            "press Canvas/UIEditorPause Share", "press Canvas/UIEditorPause Test");
        InPlay(_play);
        Shoot(_play, 0f, 380f);
        _play.Do("press Canvas/UIGameOver PublishButton", "press Canvas/UIPublish GoLiveButton");
    }

    // A level built in the editor, test-played and published (its code shown, its card rated through
    // /getrating), downloads by that code into another player's fresh game, where a vote on it reaches its card.
    [Fact]
    public void ALevelBuiltInTheEditorIsPublishedDownloadedByItsCodeElsewhereAndRatedOnItsCard()
    {
        string code, aliceData, serverData;
        byte[] level;
        using (Play play = new Play())
        {
            BuildTestAndPublish(play);
            play.WaitFor(() => play.Screen().Contains("shareInfoText: Level code is "));
            code = GameState.Instance.editorLevels[0].levelCode;
            Assert.Contains("shareInfoText: Level code is " + code.ToUpper(), play.Screen());
            level = File.ReadAllBytes(play.gameData + "/editor_track_000000.bytes");
            Assert.Equal(level, File.ReadAllBytes(play.serverData + "/levels/" + TrackManager.LevelCodeToLevelId(code) + ".bytes"));
            play.Do("press Canvas/UIPublish DoneButton", "press Canvas/UIEditorMenu SelectFilterShared");
            play.WaitFor(() => play.Screen().Contains(Slot + "upvotesText: 0"));
            string shown = play.Screen();
            Assert.Contains(Slot + "nameText: Long Putt", shown);
            Assert.Contains(Slot + "codeText: " + code.ToUpper(), shown);
            aliceData = play.gameData;
            serverData = play.serverData;
        }
        using (Play play = new Play(_serverData: serverData))
        {
            play.TapOn("cube EditorMenu");
            play.Do(DownloadDialog, "type Canvas/UIEditorMenu/levelCodeField " + code.ToUpper(), "press Canvas/UIEditorMenu DownloadLevel");
            play.WaitFor(() => play.Screen().Contains("downloadInfoText: Downloaded"));
            Assert.Equal(level, File.ReadAllBytes(play.gameData + "/downloaded/" + TrackManager.LevelCodeToLevelId(code) + ".bytes"));
            play.Do("press " + Slot + "PlayButton PointerDown", "press " + Slot + "PlayButton PointerClick");
            InPlay(play);
            Shoot(play, 0f, 380f);
            play.Do("press Canvas/UIGameOver RateButton 1");
            play.WaitFor(() => File.Exists(serverData + "/server/ratings/" + TrackManager.LevelCodeToLevelId(code) + ".txt"));
        }
        using (Play play = new Play(_gameData: aliceData, _serverData: serverData))
        {
            play.TapOn("cube EditorMenu");
            play.Do("press Canvas/UIEditorMenu SelectFilterShared");
            play.WaitFor(() => play.Screen().Contains(Slot + "upvotesText: 1"));
        }
    }

    // A finished course's replay is saved (the shot's path up to the hole) and uploaded; the server keeps
    // the same file under the course and the player. (Its playback as a ghost is in the tournament test.)
    [Fact]
    public void AFinishedRoundsReplayIsSavedAndTheServerStoresIt()
    {
        using (Play play = Named("Alice"))
        {
            play.WaitFor(() => File.Exists(play.gameData + "/downloaded/101.jpg"));
            play.TapOn("map course 1");
            InPlay(play);
            Shoot(play, 0f, 380f);
            Assert.Contains("state: GameOver", play.Screen());
            string saved = play.gameData + "/replay/replay_000101.bytes";
            string stored = play.serverData + "/server/replays/101_" + GameState.Instance.playerId + "_0.bytes";
            play.WaitFor(() => File.Exists(stored));
            Assert.Equal(File.ReadAllBytes(saved), File.ReadAllBytes(stored));
            TrackManager.Playthrough replay = new TrackManager.Playthrough();
            Assert.True(replay.LoadFromFile(saved));
            Assert.Equal((101, 1, GameState.Instance.playerId), (replay.levelCode, replay.strokes, replay.playerId));
            Assert.Equal(TrackManager.CalculateMD5(play.gameData + "/downloaded/101.bytes"), replay.levelHash);
            Assert.True(replay.events.Count > 2);
            Assert.True(Vector3.Distance(replay.events[replay.events.Count - 1].playerPos, GameState.Instance.ball.transform.position) < 0.3f);
        }
    }

    // A publish that can't reach the server shows the error with its OK button, which leads back to the
    // results; the level stays unpublished (no code, still in My levels).
    [Fact]
    public void APublishWithoutTheServerShowsTheErrorAndKeepsTheLevelUnpublished()
    {
        using (Play play = new Play(false))
        {
            BuildTestAndPublish(play);
            play.WaitFor(() => play.Screen().Contains("shareInfoText: Error: "));
            Assert.True(play.host.Find("Canvas/UIPublish/errorOkButton").activeSelf);
            Assert.False(play.host.Find("Canvas/UIPublish/successUI").activeSelf);
            play.Do("press Canvas/UIPublish UploadErrorOKButton");
            Assert.Contains("state: GameOver", play.Screen());
            Assert.Equal((levelType.WIP, ""), (GameState.Instance.editorLevels[0].type, GameState.Instance.editorLevels[0].levelCode));
        }
    }

    // The rank request fails both without the server and when the server no longer knows the tournament
    // (a "fail" reply); either way the screen says so and shows no rank.
    [Fact]
    public void TheTournamentRankSaysNoConnectionOfflineAndOnAFailReply()
    {
        string gameData, serverData;
        using (Play play = Named("Alice"))
        {
            gameData = play.gameData;
            serverData = play.serverData;
        }
        using (Play play = new Play(false, gameData))
        {
            play.TapOn("cube Map");
            play.Do("press Canvas/UIMap TournamentButton");
            play.WaitFor(() => play.Screen().Contains("infoText: No internet connection."));
            Assert.Contains("positionText: N/A", play.Screen());
        }
        File.WriteAllText(serverData + "/tournament.txt", "2 102 72 n3wt0r");
        using (Play play = new Play(_gameData: gameData, _serverData: serverData))
        {
            play.TapOn("cube Map");
            play.Do("press Canvas/UIMap TournamentButton");
            play.WaitFor(() => play.Screen().Contains("infoText: No internet connection."));
            Assert.EndsWith("tid=1&secret=k7r2p9\n", File.ReadAllText(serverData + "/server/tpos.log"));
        }
    }
}
