/*
 * Drives the game through a Play session by tapping menu cubes and pressing named UI controls,
 * then checks the text dump that Screen returns. Several tests open two Play sessions in a row and
 * pass the first one's gameData directory to the second, so the second starts from what the first
 * left on disk. This is how the tests check that the name, the audio and quality settings, the
 * What's New flag and game progress survive a restart. Besides the screen text, results are read
 * directly from GameState statics, PlayerPrefs and the mix controller. Each session sits in a
 * using block, so it is disposed before the next one opens on the same data.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class MenuTests
{
    [Fact]
    public void FirstLaunchAsksForANameOnTheMapAndKeepsIt()
    {
        // Declared outside the first using block so the directory is still available to the second
        // session after the first is disposed.
        string gameData;
        // Offline: the server isn't told, and the name is kept all the same.
        using (Play play = new Play(false))
        {
            Assert.Contains("state: MainMenu", play.Screen());
            // The rename dialogue is looked for only after the Map cube is tapped, and WaitFor
            // keeps polling the screen until it appears.
            play.TapOn("cube Map");
            play.WaitFor(() => play.Screen().Contains("[UIChangeName]"));
            play.Rename("Alice");
            string shown = play.Screen();
            // The screen dump is passed as the failure message, so a failing run prints what was
            // actually shown rather than only False.
            Assert.True(shown.Contains("Your new name is Alice"), shown);
            Assert.Contains("playerNameText: Alice", play.Screen());
            gameData = play.gameData;
        }
        // Because the name was kept, tapping Map in the reopened session must not bring up
        // UIChangeName, and the name must still be shown.
        using (Play again = new Play(_gameData: gameData))
        {
            again.TapOn("cube Map");
            Assert.DoesNotContain("[UIChangeName]", again.Screen());
            Assert.Contains("playerNameText: Alice", again.Screen());
        }
    }

    [Fact]
    public void RenameFromTheSettingsScreen()
    {
        using (Play play = new Play())
        {
            play.TapOn("cube Map");
            // The test waits for both the first course and the dialogue, so the map is fully built
            // before the rename.
            play.WaitFor(() => play.Screen().Contains("map course 1") && play.Screen().Contains("[UIChangeName]"));
            play.Rename("Alice");
            // Do runs its steps in order: it opens the settings from the map, then presses the
            // change-name button inside the settings.
            play.Do("press Canvas/UIMap/SettingsButton onClick", "press Canvas/UISettings/ChangeNameButton onClick");
            Assert.Contains("currentNameText: Current name: Alice", play.Screen());
            play.Rename("Bob");
            string shown = play.Screen();
            Assert.True(shown.Contains("Your new name is Bob") && shown.Contains("playerNameText: Bob"), shown);
            Assert.DoesNotContain("[UIChangeName]", shown);
            // Checking the player_name key shows that the rename was stored, not only displayed.
            Assert.Equal("Bob", PlayerPrefs.GetString("player_name"));
        }
    }

    [Fact]
    public void MenuCubesLeadToTheMapEditorMenuAndOutfitsAndBack()
    {
        using (Play play = new Play())
        {
            play.TapOn("cube Map");
            Assert.Contains("[UIMap]", play.Screen());
            play.Do("press Canvas/UIMap/ShopButton onClick");
            Assert.Contains("[UIShop]", play.Screen());
            // The Shop closes back to the map, and the map's back button then returns to the
            // MainMenu state before the next cube is tapped.
            play.Do("press Canvas/UIShop/CloseButton onClick", "press Canvas/UIMap/BackButton onClick");
            Assert.Contains("state: MainMenu", play.Screen());
            play.TapOn("cube EditorMenu");
            Assert.Contains("headerText: My levels", play.Screen());
            play.Do("press Canvas/UIEditorMenu/BackButton onClick");
            play.TapOn("cube Costumes");
            Assert.Contains("buttonHolder/Hat-Cap", play.Screen());
            play.Do("press Canvas/UICostumes/BackButton onClick");
            string shown = play.Screen();
            // The final check needs both the main menu state and its screen, and also that the
            // costumes screen is gone.
            Assert.True(shown.Contains("state: MainMenu") && shown.Contains("[UIMainMenu]") && !shown.Contains("[UICostumes]"), shown);
        }
    }

    [Fact]
    public void SettingsSetTheMixBatterySaverAndAntiAliasingAndSurviveARestart()
    {
        string gameData;
        // log collects console output only while the settings are pressed; console keeps the
        // original writer so it can be put back.
        StringWriter log = new StringWriter();
        TextWriter console = Console.Out;
        using (Play play = new Play(_server: false))
        {
            play.TapOn("cube Map");
            play.Rename("Alice");
            play.Do("press Canvas/UIMap/SettingsButton onClick");
            // The redirect starts after the settings screen is open, so the log holds only what
            // these presses write, including the OpenURL line from the store link.
            Console.SetOut(log);
            // The sliders set sfx to 0.25, vox to 0 and bgm to 0.5. The battery button turns the
            // saver on, and an AA slider value of 2 is expected below to give 4x anti-aliasing.
            play.Do("press Canvas/UISettings/sfxSlider onValueChanged 0.25", "press Canvas/UISettings/voxSlider onValueChanged 0", "press Canvas/UISettings/bgmSlider onValueChanged 0.5",
                "press Canvas/UISettings/batteryButton onClick", "press Canvas/UISettings/AASlider onValueChanged 2", "press Canvas/UISettings/StoreLinkButton onClick");
            // The console is restored before the asserts, so a failure reports through the real
            // console.
            Console.SetOut(console);
            Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=", log.ToString());
            // Mix returns its values in sfx, vox, bgm order, which matches the order of the slider
            // presses above.
            Assert.Equal(new[] { 0.25f, 0f, 0.5f }, Mix());
            Assert.Contains("batteryText: Conserve\nBattery\nis ON", play.Screen());
            OnPrePostRender post = GameState.Instance.mainCamera.GetComponent<OnPrePostRender>();
            // The same 4x setting is checked in three places: the post-render component's MSAA
            // value, its render texture and QualitySettings.
            Assert.True(post._MSAA == MSAA.X4 && post.mainRT.antiAliasing == 4 && QualitySettings.antiAliasing == 4);
            play.Do("press Canvas/UISettings/CloseButton onClick");
            gameData = play.gameData;
        }
        using (Play again = new Play(_server: false, _gameData: gameData))
        {
            Assert.Equal(new[] { 0.25f, 0f, 0.5f }, Mix());
            // With the battery saver saved as on, the reopened game is expected to start with the
            // post-render component disabled.
            Assert.False(GameState.Instance.mainCamera.GetComponent<OnPrePostRender>().enabled);
            again.TapOn("cube Map");
            again.Do("press Canvas/UIMap/SettingsButton onClick");
            string shown = again.Screen();
            Assert.True(shown.Contains("sfxSlider (slider): 0.25") && shown.Contains("bgmSlider (slider): 0.5") && shown.Contains("Conserve\nBattery\nis ON"), shown);
        }
    }

    /// <summary>
    /// Reads the three mixer parameters by name, in the fixed order sfx, vox, bgm, so callers can
    /// compare the result to a literal array.
    /// </summary>
    static float[] Mix()
    {
        float[] values = new float[3];
        string[] names = { "sfxVolume", "voxVolume", "bgmVolume" };
        for (int i = 0; i < 3; i++)
        {
            // Only the first out value is kept; final is discarded.
            GameState.Instance.mixController.getParameterValue(names[i], out values[i], out float final);
        }
        return values;
    }

    [Fact]
    public void WhatsNewShowsOnceAfterAnUpdateNeverOnAFirstInstall()
    {
        string gameData;
        using (Play play = new Play(_server: false))
        {
            play.TapOn("cube Map");
            play.Rename("Alice");
            Assert.DoesNotContain("What's New", play.Screen());
            gameData = play.gameData;
        }
        // Writing the version key between sessions makes the second session start with a stored
        // version that differs from the one the first session wrote.
        PlayerPrefs.SetString("version", "0.9");
        using (Play updated = new Play(_server: false, _gameData: gameData))
        {
            updated.TapOn("cube Map");
            Assert.Contains("WhatsNewText: What's New", updated.Screen());
            // The What's New dialogue is closed through its own CloseButton, and the screen must
            // then be clear of it.
            updated.Do("press Canvas/UIMap/UIWhatsNew/UIWhatsNewDialogue/CloseButton onClick");
            Assert.DoesNotContain("What's New", updated.Screen());
        }
        // A third session on the same data must not show the dialogue again, so closing it once is
        // enough.
        using (Play again = new Play(_server: false, _gameData: gameData))
        {
            again.TapOn("cube Map");
            Assert.DoesNotContain("What's New", again.Screen());
        }
    }

    // SaveBase's keys against LoadBase's: a fresh save reads back as a fresh game, a played one as played.
    [Fact]
    public void ProgressComesBackAfterARestart()
    {
        // A fixed UTC instant lets the reloaded tournament end and chest times be compared for
        // exact equality.
        DateTime end = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        string gameData;
        using (Play play = new Play(_server: false))
        {
            // Nothing is changed in this session, so its save stands for a brand-new game.
            gameData = play.gameData;
        }
        using (Play fresh = new Play(_server: false, _gameData: gameData))
        {
            // A fresh save must read back as defaults: the name None, zero gems, path slot and
            // tournament id, and no What's New.
            Assert.Equal("None 0 0 0 False", GameState.Instance.playerName + " " + GameState.gemsCount + " " + GameState.currentPathButton + " " + GameState.currentTournamentId + " " + GameState.Instance.showWhatsNew);
            // The tournament time is expected at float.MaxValue, and the tournament end and main
            // chest time must already lie in the past.
            Assert.True(GameState.currentTournamentTime == float.MaxValue && GameState.currentTournamentEnd < DateTime.UtcNow && GameState.Instance.timeOfMainChest < DateTime.UtcNow);
            // Each field gets a different value, so a key swapped between two fields on save or
            // load shows up as a wrong position in the joined strings below.
            GameState.gemsCount = 7;
            GameState.starsCount = 5;
            GameState.commonTokenCount = 1;
            GameState.rareTokenCount = 2;
            GameState.epicTokenCount = 3;
            GameState.currentPathButton = 4;
            GameState.pathChestOpened = true;
            GameState.starChestType = 1;
            GameState.adsChestType = 2;
            GameState.expCount = 9;
            GameState.currentTournamentId = 3;
            GameState.tournamentSecret = "k7r2p9";
            GameState.tournamentPrizeClaimed = true;
            GameState.currentTournamentPosition = 11;
            GameState.currentTournamentTime = 12.5f;
            GameState.currentTournamentEnd = end;
            GameState.Instance.editorLevels.Add(new GameState.LevelInfo { type = levelType.Shared, levelCode = "abcde", fileId = 2, levelName = "Mine", levelMode = 1 });
            // The three chest timestamps are set one, two and three hours before end so that none
            // of them can be mistaken for another.
            GameState.Instance.WriteTimestamp("unbiasedmain", end.AddHours(-1));
            GameState.Instance.WriteTimestamp("unbiasedstar", end.AddHours(-2));
            GameState.Instance.WriteTimestamp("unbiasedads", end.AddHours(-3));
        }
        using (Play again = new Play(_server: false, _gameData: gameData))
        {
            // The joined values follow the order in which they were set above, so the expected
            // string reads 7, 5, 1, 2, 3 and so on.
            Assert.Equal("7 5 1 2 3 4 True 1 2 9", string.Join(" ", GameState.gemsCount, GameState.starsCount, GameState.commonTokenCount, GameState.rareTokenCount, GameState.epicTokenCount,
                GameState.currentPathButton, GameState.pathChestOpened, GameState.starChestType, GameState.adsChestType, GameState.expCount));
            Assert.Equal("3 k7r2p9 True 11 12.5", string.Join(" ", GameState.currentTournamentId, GameState.tournamentSecret, GameState.tournamentPrizeClaimed, GameState.currentTournamentPosition, GameState.currentTournamentTime));
            Assert.Equal(end, GameState.currentTournamentEnd);
            Assert.Equal(new[] { end.AddHours(-1), end.AddHours(-2), end.AddHours(-3) }, new[] { GameState.Instance.timeOfMainChest, GameState.Instance.timeOfStarsChest, GameState.Instance.timeOfAdsChest });
            // Assert.Single fails if the level was lost or duplicated; otherwise it returns the
            // level for the field check below.
            GameState.LevelInfo level = Assert.Single(GameState.Instance.editorLevels);
            Assert.Equal("Shared abcde 2 Mine 1", string.Join(" ", level.type, level.levelCode, level.fileId, level.levelName, level.levelMode));
        }
    }

    [Fact]
    public void TutorialShowsOnTheFirstCourseUntilTheFirstTouch()
    {
        using (Play play = new Play())
        {
            play.TapOn("cube Map");
            play.WaitFor(() => play.Screen().Contains("map course 1") && play.Screen().Contains("[UIChangeName]"));
            play.Rename("Alice");
            play.Do("press Canvas/UIDialogue okClick");
            // The test waits for course 101's image to reach the downloaded folder before the
            // course is tapped.
            play.WaitFor(() => File.Exists(Path.Combine(play.gameData, "downloaded", "101.jpg")));
            play.TapOn("map course 1");
            play.WaitFor(() => play.Screen().Contains("state: Game"));
            Assert.Contains("UITutorial/TutorialText: Press inside the circle", play.Screen());
            // A tap at the screen centre (540, 960) is the first touch, after which the tutorial
            // text must be gone.
            play.Do("tap 540 960");
            Assert.DoesNotContain("TutorialText", play.Screen());
        }
    }
}
