/*
 * Drives the level editor through the Play harness with text commands such as press, tap, drag and
 * type, then checks the text listing that Screen() returns and the files written under gameData.
 * The small helpers turn that listing into inputs: At reads a listed item's screen position, Slot
 * finds a level card's path, and Press, Place and Leave wrap the usual command sequences. NewLevel
 * starts every editor test from the same three pieces: a Tile01 as piece 0, a Hole as piece 1 and
 * a Start as piece 2. Several tests open a second Play on the same gameData to check what a
 * restart keeps.
 */
using System.IO;
using System.Linq;
using Xunit;

public class EditorTests
{
    /// <summary>
    /// Every pause-menu action goes through this object: Show opens it, and Share, Test,
    /// ThemeButton, the name field and its buttons are then addressed under it.
    /// </summary>
    const string Pause = "Canvas/UIEditorPause";

    // The screen line's last two words: where "sidebar Hole x1" or "piece 0 Tile01" is on screen.
    static string At(Play _play, string _label)
    {
        // First throws when no line starts with the label, so a missing item fails the test here
        // instead of sending input to a wrong spot; a line ending in "at 540 960" gives "540 960".
        string[] words = _play.Screen().Split('\n').First(l => l.StartsWith(_label)).Trim().Split(' ');
        return words[words.Length - 2] + " " + words[words.Length - 1];
    }

    // The card showing this name ("New Level" is the blank one) or "codeText: CODE", as a path.
    static string Slot(Play _play, string _text)
    {
        // Text that already holds a colon is used as a whole field, so "codeText: AAADC" stays as
        // it is while "Level 0" becomes "nameText: Level 0".
        _text = _text.Contains(':') ? _text : "nameText: " + _text;
        string line = _play.Screen().Split('\n').First(l => l.Contains("/" + _text)).Trim();
        // The card path is everything before the "/field" part, so a line "X/nameText: Level 0"
        // gives "X", and callers append "/EditButton", "/PlayButton" and so on.
        return line.Substring(0, line.IndexOf("/" + _text));
    }

    // A slot button is an EventTrigger: finger down, then the click.
    static void Press(Play _play, string _button)
    {
        // Both events go in one Do call and in this order; the click follows the finger going
        // down.
        _play.Do("press " + _button + " PointerDown", "press " + _button + " PointerClick");
    }

    static void Place(Play _play, string _piece, string _where)
    {
        // The trailing space after the piece name makes "Tile01" match only that whole word in the
        // sidebar line, and the drag starts at that entry's current screen position.
        _play.Do("drag " + At(_play, "sidebar " + _piece + " ") + " " + _where + " 20");
    }

    // From the main menu: a new level in the editor with a tile, the hole beyond it and the start on the tile.
    static void NewLevel(Play _play, int _mode)
    {
        // This assumes the main menu is showing; the mode goes to the blank card before its
        // EditButton is pressed.
        _play.TapOn("cube EditorMenu");
        _play.Do("press " + Slot(_play, "New Level") + " SetNewLevelMode " + _mode);
        Press(_play, Slot(_play, "New Level") + "/EditButton");
        // Pieces can only be dragged in once the editor state is reached, so this waits before the
        // first Place.
        _play.WaitFor(() => _play.Screen().Contains("state: Editor"));
        Place(_play, "Tile01", "540 960");
        // The hole is dropped 64 screen pixels below the tile.
        Place(_play, "Hole", "540 1024");
        _play.Do("press Canvas/UIEditor TabButtonPressed 2");
        // The Start entry is on tab 2, and it is dropped on wherever the tile is listed after
        // placement, not on the coordinates it was dragged to.
        Place(_play, "Start", At(_play, "piece 0 Tile01"));
    }

    static void Leave(Play _play)
    {
        // Leaving by the pause menu's exit button saves the level and returns to the editor menu,
        // as the next test's checks of "My levels" and the saved files show.
        _play.Do("press " + Pause + " Show", "press " + Pause + "/ExitButton onClick");
    }

    [Fact]
    public void EditorMenuMakesPlaysEditsSharesAndDeletesLevels()
    {
        using (Play play = new Play())
        {
            NewLevel(play, 0);
            Leave(play);
            Assert.Contains("headerText: My levels", play.Screen());
            // Saved files are named editor_track_ plus the file id in six digits, so the first
            // level's thumbnail is editor_track_000000.jpg.
            Assert.True(File.Exists(play.gameData + "/editor_track_000000.jpg"));

            Press(play, Slot(play, "Level 0") + "/PlayButton");
            play.WaitFor(() => play.Screen().Contains("state: Game"));
            // A level started from the editor menu returns to the editor menu, not the main menu,
            // when left through the pause menu.
            play.Do("press Canvas/UIGame PauseButton", "press Canvas/UIPause MenuButton");
            Assert.Contains("state: EditorMenu", play.Screen());

            Press(play, Slot(play, "Level 0") + "/EditButton");
            // Waiting for "piece 2 Start" shows all three pieces of the saved level were loaded
            // back.
            play.WaitFor(() => play.Screen().Contains("piece 2 Start"));
            Leave(play);

            // After a download the list switches to the downloaded filter, which is why the WIP
            // "Level 0" is no longer listed.
            play.Do("press Canvas/UIEditorMenu DownloadDialogue True", "type Canvas/UIEditorMenu/levelCodeField AAADC", "press Canvas/UIEditorMenu DownloadLevel");
            play.WaitFor(() => play.Screen().Contains("downloadInfoText: Downloaded"));
            string shown = play.Screen();
            Assert.Contains("headerText: Downloaded levels", shown);
            Assert.Contains("codeText: AAADC", shown);
            Assert.DoesNotContain("Level 0", shown);
            Press(play, Slot(play, "codeText: AAADC") + "/ShareButton");
            Assert.Matches(@"Share this code with your friends:\s+AAADC", play.Screen());
            // Under the shared filter the list is empty, so not a single nameText field is shown.
            play.Do("press Canvas/UIDialogue okClick", "press Canvas/UIEditorMenu SelectFilterShared");
            Assert.Contains("headerText: My Live levels", play.Screen());
            Assert.DoesNotContain("nameText", play.Screen());

            // The WIP filter must be chosen again first, because the "Level 0" card only exists in
            // that list.
            play.Do("press Canvas/UIEditorMenu SelectFilterWip");
            Press(play, Slot(play, "Level 0") + "/DeleteButton");
            Assert.Contains("\"Level 0\" will be deleted for good.", play.Screen());
            play.Do("press Canvas/UIDialogue yesClick");
            Assert.DoesNotContain("Level 0", play.Screen());
            Assert.False(File.Exists(play.gameData + "/editor_track_000000.bytes"));
            // Deleting the WIP level leaves the downloaded one; its file is named 101, which
            // "aaadc" gives as a base-33 code (3 × 33 + 2).
            Assert.True(File.Exists(play.gameData + "/downloaded/101.bytes"));
        }
    }

    static string Line(Play _play, string _start)
    {
        // Unlike At, this gives null when no line matches, which lets tests assert that an item is
        // absent.
        return _play.Screen().Split('\n').FirstOrDefault(l => l.StartsWith(_start));
    }

    [Fact]
    public void EditorPlacesMovesTurnsRaisesMirrorsClonesAndDeletesPieces()
    {
        using (Play play = new Play())
        {
            NewLevel(play, 0);
            play.Do("press Canvas/UIEditor TabButtonPressed 0");
            // The new level already holds its one allowed hole, so the Hole entry shows x0 and the
            // drag below places nothing, leaving id 3 free.
            Assert.NotNull(Line(play, "sidebar Hole x0 "));
            Place(play, "Hole", "800 1200");
            Assert.Null(Line(play, "piece 3 "));
            play.Do("press Canvas/UIEditor TabButtonPressed 1");
            Place(play, "Ramp", "540 1200");
            play.Do("press Canvas/UIEditor TabButtonPressed 3");
            Place(play, "Tree", "250 1300");
            // Ids continue from the refused hole: the ramp takes 3 and the tree 4.
            Assert.StartsWith("piece 3 Ramp (0 0 5) turned 0 at", Line(play, "piece 3 "));
            Assert.StartsWith("piece 4 Tree", Line(play, "piece 4 "));

            // The tap selects the ramp at its listed position; one rotation turns it from 0 to 270
            // and one height step raises it by 0.5.
            play.Do("tap " + At(play, "piece 3 "), "press Canvas/UIEditor RotateSelectedPiece", "press Canvas/UIEditor ChangeHeightForSelectedPiece 1");
            Assert.StartsWith("piece 3 Ramp (0 0.5 5) turned 270 at", Line(play, "piece 3 "));
            // Height -1 returns it to 0 before mirroring; the 140 px drag then leaves the ramp at
            // x 2.
            play.Do("press Canvas/UIEditor ChangeHeightForSelectedPiece -1", "press Canvas/UIEditor MirrorSelectedPiece", "drag 540 960 680 960 20");
            Assert.StartsWith("piece 3 Ramp (2 0 5) turned 270 mirrored at", Line(play, "piece 3 "));
            play.Do("press Canvas/UIEditor CloneSelectedPiece");
            // The clone takes the next free id, 5, one unit along x from the original, keeping its
            // turn and mirror.
            Assert.StartsWith("piece 5 Ramp (3 0 5) turned 270 mirrored", Line(play, "piece 5 "));
            // The clone is what gets deleted, so it is the selected piece after cloning.
            play.Do("press Canvas/UIEditor DeleteSelectedPiece");
            Assert.Null(Line(play, "piece 5 "));

            string before = At(play, "piece 0 ");
            play.Do("pinch 540 960 200 600");
            // Split(' ')[1] is the screen y of piece 0; the pinch has to lift it by more than 100
            // px.
            Assert.True(int.Parse(At(play, "piece 0 ").Split(' ')[1]) < int.Parse(before.Split(' ')[1]) - 100, before + " -> " + At(play, "piece 0 "));
            before = At(play, "piece 0 ");
            play.Do("drag 900 1700 900 1500");
            // The upward drag in an empty area pans the view, lifting piece 0 by more than 150 px.
            Assert.True(int.Parse(At(play, "piece 0 ").Split(' ')[1]) < int.Parse(before.Split(' ')[1]) - 150, before + " -> " + At(play, "piece 0 "));
            Leave(play);
            // Five pieces remain: tile, hole, start, ramp and tree, with the clone gone.
            Assert.Equal(5, ReadPieces(0));

            // Opened again in landscape, the piece column is laid along the drawer at the left edge, not cut off by it.
            UnityEngine.Screen.SetResolution(1920, 1080, false);
            play.Do("wait 2");
            Press(play, Slot(play, "Level 0") + "/EditButton");
            play.WaitFor(() => play.Screen().Contains("state: Editor"));
            UIEditor editor = GameState.Instance.gameUI.UIEditor.GetComponent<UIEditor>();
            // In landscape the first tab's column sits at half the drawer's width, so it lies
            // beside the drawer and not under it.
            Assert.Equal(editor.buttonDrawer.sizeDelta.x / 2, editor.tabHolders[0].GetComponent<UnityEngine.RectTransform>().anchoredPosition.x);
        }
    }

    // The pieces in the saved level file.
    static int ReadPieces(int _fileId)
    {
        // The success flag from LoadTrack is not checked here; only the piece count of the out
        // data is returned.
        TrackManager.Instance.LoadTrack(_fileId, false, false, levelType.WIP, out TrackManager.TrackData data);
        return data.trackPieces.Count;
    }

    [Fact]
    public void EditorPauseNamesThemesChecksBeforeSharingAndTestPlays()
    {
        using (Play play = new Play())
        {
            NewLevel(play, 1);
            // Mode 1 is listed as "Pick Them All", and sharing is refused first for the missing
            // name.
            play.Do("press " + Pause + " Show", "press " + Pause + " Share");
            string shown = play.Screen();
            Assert.Contains("modeInfoText: Course Type: Pick Them All", shown);
            Assert.Contains("editInfoText: edit time: 0 mins ", shown);
            Assert.Contains("title: Course Name missing!", shown);
            // The name is typed and then passed to LevelNameInputOnEndEdit, and only then is the
            // theme picked before sharing again.
            play.Do("press Canvas/UIDialogue okClick", "type " + Pause + "/levelNameField Carrot Run", "press " + Pause + " LevelNameInputOnEndEdit Carrot Run", "press " + Pause + " ThemeButton 2", "press " + Pause + " Share");
            // With a name, sharing is refused next because the level has no golden carrots.
            Assert.Contains("title: Golden Carrots missing!", play.Screen());
            play.Do("press Canvas/UIDialogue okClick", "press " + Pause + "/ResumeButton onClick");
            Assert.DoesNotContain("[UIEditorPause]", play.Screen());
            for (int i = 0; i < 3; i++)
            {
                // Three coins are dropped on the hole's position; afterwards the Coin entry shows
                // x0, so this level allows three of them.
                Place(play, "Coin", At(play, "piece 1 Hole"));
            }
            Assert.NotNull(Line(play, "sidebar Coin x0 "));

            play.Do("press " + Pause + " Show", "press " + Pause + " Share");
            // Once nothing is missing, Share shows the test screen for the named level instead of
            // a refusal.
            Assert.Contains("levelNameText: Testing \"Carrot Run\"", play.Screen());
            play.Do("press " + Pause + " Test");
            play.WaitFor(() => play.Screen().Contains("state: Game"));
            // The carrot counter's total is the three coins placed.
            Assert.Contains("carrotText: 0/3", play.Screen());
            Assert.True(play.host.Find("Canvas/UIGame/buttonEdit").activeSelf);
            play.Do("press Canvas/UIGame EditButton");
            Assert.Contains("state: Editor", play.Screen());
            // Coming back from the test play keeps the coins; the last one is piece 5.
            Assert.NotNull(Line(play, "piece 5 Coin"));
            Leave(play);
            Assert.Contains("nameText: Carrot Run", play.Screen());
            TrackManager.Instance.LoadTrack(0, false, false, levelType.WIP, out TrackManager.TrackData data);
            // The save holds the name, theme 2, mode 1 and six pieces: tile, hole, start and three
            // coins.
            Assert.Equal(("Carrot Run", 2, 1, 6), (data.levelName, data.theme, data.levelMode, data.trackPieces.Count));
        }
    }

    [Fact]
    public void EditingABuiltInCourseMakesANewLevelOfIt()
    {
        string gameData;
        using (Play first = new Play())
        {
            first.TapOn("cube Map");
            // The first visit to the map asks for a player name; renaming here lets the second
            // Play on the same gameData go straight to the map.
            first.WaitFor(() => first.Screen().Contains("[UIChangeName]"));
            first.Rename("Eve");
            gameData = first.gameData;
        }
        using (Play play = new Play(_gameData: gameData))
        {
            play.TapOn("cube Map");
            play.WaitFor(() => play.Screen().Contains("map course 1 at"));
            play.TapOn("map course 1");
            // The first tap downloads the course into downloaded/101.bytes.
            play.WaitFor(() => File.Exists(gameData + "/downloaded/101.bytes"));
            // If that first tap only downloaded the course without starting it, a second tap
            // starts it.
            if (!play.Screen().Contains("state: Game"))
            {
                play.TapOn("map course 1");
            }
            play.WaitFor(() => play.Screen().Contains("state: Game"));
            // The course bytes are kept so the test can show that editing and saving never write
            // to the downloaded file.
            byte[] course = File.ReadAllBytes(gameData + "/downloaded/101.bytes");
            play.Do("press Canvas/UIGame EditButton");
            Assert.Contains("state: Editor", play.Screen());
            // Edit opens the course's own pieces in the editor, its hole being piece 3.
            Assert.NotNull(Line(play, "piece 3 Hole (0 0 3)"));
            play.Do("press Canvas/UIEditor TabButtonPressed 2");
            Place(play, "Spring", At(play, "piece 2 Tile01"));
            // Its test play is the new level's, no longer the career course's (timer counting up).
            play.Do("press " + Pause + " Show", "type " + Pause + "/levelNameField Remix", "press " + Pause + " LevelNameInputOnEndEdit Remix", "press " + Pause + " Share", "press " + Pause + " Test");
            Assert.Contains("timerText: 0.0s", play.Screen());
            play.Do("press Canvas/UIGame EditButton");
            Leave(play);
            Assert.Contains("nameText: Remix", play.Screen());
            // The new level is file 0 and has the course's five pieces plus the spring.
            Assert.Equal(6, ReadPieces(0));
            Assert.Equal(course, File.ReadAllBytes(gameData + "/downloaded/101.bytes"));
        }
        // A course whose two linked teleports both hide their lines in play: one of them is moved in the editor.
        using (Play play = PlayTests.OnMap(p => PlayTests.Course(p, 101, 0, ("Tile03", 0, 0), ("Tile01", 0, 1), ("Teleport", 0, 1), ("Tile01", 0, 2), ("Teleport", 0, 2), ("Hole", 0, 3))))
        {
            PlayTests.PlayCourse(play, 1);
            play.Do("press Canvas/UIGame EditButton");
            play.Do("tap " + At(play, "piece 2 Teleport"), "drag 540 960 680 960 20");
            Assert.DoesNotContain("piece 2 Teleport (0 0 1)", play.Screen());
        }
    }

    // The placed pieces as the screen lists them, without where they are on screen.
    static string[] Pieces(Play _play)
    {
        // Cutting at the last " at " drops the screen coordinates, which change with the view, and
        // keeps id, name, position, turn and mirror.
        return _play.Screen().Split('\n').Where(l => l.StartsWith("piece ")).Select(l => l.Substring(0, l.LastIndexOf(" at "))).ToArray();
    }

    [Fact]
    public void PieceLimitsCountRefuseComeBackAndDecorationLimitsOutliveARestart()
    {
        string gameData;
        using (Play play = new Play(false))
        {
            NewLevel(play, 0);
            // A new mode-0 level offers no Coin entry at all.
            Assert.Null(Line(play, "sidebar Coin"));
            play.Do("press Canvas/UIEditor TabButtonPressed 3");
            for (int i = 0; i < 4; i++)
            {
                // Four trees are dragged 150 px apart, but the limit lets only three be placed.
                Place(play, "Tree", (300 + 150 * i) + " 1400");
            }
            Assert.Equal(3, Pieces(play).Count(l => l.Contains(" Tree ")));
            Assert.NotNull(Line(play, "sidebar Tree x0 "));
            // At the limit the clone button is hidden, since a clone would exceed it.
            Assert.False(play.host.Find("Canvas/UIEditor/editUICloneButton").activeSelf);
            // Deleting the selected tree frees one; the tap then selects another tree, and the
            // clone button comes back.
            play.Do("press Canvas/UIEditor DeleteSelectedPiece", "tap " + At(play, "piece 3 Tree"));
            Assert.NotNull(Line(play, "sidebar Tree x1 "));
            Assert.True(play.host.Find("Canvas/UIEditor/editUICloneButton").activeSelf);
            Leave(play);
            Press(play, Slot(play, "Level 0") + "/EditButton");
            play.WaitFor(() => play.Screen().Contains("state: Editor"));
            // After reopening, the counts are worked out again from the saved pieces: the hole
            // still shows x0 and the tree x1.
            Assert.NotNull(Line(play, "sidebar Hole x0 "));
            play.Do("press Canvas/UIEditor TabButtonPressed 3");
            Assert.NotNull(Line(play, "sidebar Tree x1 "));
            Leave(play);
            // A chest's decoration reward, as UIOpenChest gives it.
            GameState.buildingPieces.GetBuildingPiece("Tree", pieceType.Decoration).maxCount += 2;
            GameState.buildingPieces.SaveBuildingPieces();
            gameData = play.gameData;
        }
        using (Play again = new Play(false, gameData))
        {
            again.TapOn("cube EditorMenu");
            Press(again, Slot(again, "Level 0") + "/EditButton");
            again.WaitFor(() => again.Screen().Contains("state: Editor"));
            again.Do("press Canvas/UIEditor TabButtonPressed 3");
            Assert.NotNull(Line(again, "sidebar Tree x3 "));
        }
    }

    [Fact]
    public void ASavedLevelComesBackAfterARestartAsItWasLeft()
    {
        string gameData;
        string[] left;
        using (Play play = new Play(false))
        {
            NewLevel(play, 0);
            // The hole is selected, then turned, mirrored and raised one step, so its saved state
            // differs from the default in three ways.
            play.Do("tap " + At(play, "piece 1 Hole"), "press Canvas/UIEditor RotateSelectedPiece", "press Canvas/UIEditor MirrorSelectedPiece", "press Canvas/UIEditor ChangeHeightForSelectedPiece 1");
            // The name goes through LevelNameInputOnEndEdit and theme 1 is picked before resuming,
            // so both are in the level when it is left.
            play.Do("press " + Pause + " Show", "type " + Pause + "/levelNameField Loop", "press " + Pause + " LevelNameInputOnEndEdit Loop", "press " + Pause + " ThemeButton 1", "press " + Pause + "/ResumeButton onClick");
            left = Pieces(play);
            Assert.Contains("piece 1 Hole (0 0.5 1) turned 270 mirrored", left);
            Leave(play);
            gameData = play.gameData;
        }
        using (Play again = new Play(false, gameData))
        {
            again.TapOn("cube EditorMenu");
            Press(again, Slot(again, "Loop") + "/EditButton");
            again.WaitFor(() => again.Screen().Contains("state: Editor"));
            // After the restart every listed piece, minus its screen position, matches what was
            // left.
            Assert.Equal(left, Pieces(again));
            Assert.Equal(1, TrackManager.Instance.currentTrackData.theme);
            again.Do("press " + Pause + " Show");
            Assert.Contains("levelNameField (input): Loop", again.Screen());
        }
    }
}
