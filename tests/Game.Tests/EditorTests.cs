using System.IO;
using System.Linq;
using Xunit;

public class EditorTests
{
    const string Menu = "Canvas/UIEditorMenu/trackSlotsHolder/";
    const string Pause = "Canvas/UIEditorPause";

    // The screen line's last two words: where "sidebar Hole x1" or "piece 0 Tile01" is on screen.
    static string At(Play _play, string _label)
    {
        string[] words = _play.Screen().Split('\n').First(l => l.StartsWith(_label)).Trim().Split(' ');
        return words[words.Length - 2] + " " + words[words.Length - 1];
    }

    // The card showing this name ("New Level" is the blank one) or "codeText: CODE", as a path.
    static string Slot(Play _play, string _text)
    {
        _text = _text.Contains(':') ? _text : "nameText: " + _text;
        string line = _play.Screen().Split('\n').First(l => l.Contains("/" + _text)).Trim();
        return line.Substring(0, line.IndexOf("/" + _text));
    }

    // A slot button is an EventTrigger: finger down, then the click.
    static void Press(Play _play, string _button)
    {
        _play.Do("press " + _button + " PointerDown", "press " + _button + " PointerClick");
    }

    static void Place(Play _play, string _piece, string _where)
    {
        _play.Do("drag " + At(_play, "sidebar " + _piece + " ") + " " + _where + " 20");
    }

    // From the main menu: a new level in the editor with a tile, the hole beyond it and the start on the tile.
    static void NewLevel(Play _play, int _mode)
    {
        _play.TapOn("cube EditorMenu");
        _play.Do("press " + Slot(_play, "New Level") + " SetNewLevelMode " + _mode);
        Press(_play, Slot(_play, "New Level") + "/EditButton");
        _play.WaitFor(() => _play.Screen().Contains("state: Editor"));
        Place(_play, "Tile01", "540 960");
        Place(_play, "Hole", "540 1024");
        _play.Do("press Canvas/UIEditor TabButtonPressed 2");
        Place(_play, "Start", At(_play, "piece 0 Tile01"));
    }

    static void Leave(Play _play)
    {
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
            Assert.True(File.Exists(play.gameData + "/editor_track_000000.jpg"));

            Press(play, Slot(play, "Level 0") + "/PlayButton");
            play.WaitFor(() => play.Screen().Contains("state: Game"));
            play.Do("press Canvas/UIGame PauseButton", "press Canvas/UIPause MenuButton");
            Assert.Contains("state: EditorMenu", play.Screen());

            Press(play, Slot(play, "Level 0") + "/EditButton");
            play.WaitFor(() => play.Screen().Contains("piece 2 Start"));
            Leave(play);

            play.Do("press Canvas/UIEditorMenu DownloadDialogue True", "type Canvas/UIEditorMenu/levelCodeField AAADC", "press Canvas/UIEditorMenu DownloadLevel");
            play.WaitFor(() => play.Screen().Contains("downloadInfoText: Downloaded"));
            string shown = play.Screen();
            Assert.Contains("headerText: Downloaded levels", shown);
            Assert.Contains("codeText: AAADC", shown);
            Assert.DoesNotContain("Level 0", shown);
            Press(play, Slot(play, "codeText: AAADC") + "/ShareButton");
            Assert.Contains("Share this code with your friends:\nAAADC", play.Screen());
            play.Do("press Canvas/UIDialogue okClick", "press Canvas/UIEditorMenu SelectFilterShared");
            Assert.Contains("headerText: My Live levels", play.Screen());
            Assert.DoesNotContain("nameText", play.Screen());

            play.Do("press Canvas/UIEditorMenu SelectFilterWip");
            Press(play, Slot(play, "Level 0") + "/DeleteButton");
            Assert.Contains("\"Level 0\" will be deleted for good.", play.Screen());
            play.Do("press Canvas/UIDialogue yesClick");
            Assert.DoesNotContain("Level 0", play.Screen());
            Assert.False(File.Exists(play.gameData + "/editor_track_000000.bytes"));
            Assert.True(File.Exists(play.gameData + "/downloaded/101.bytes"));
        }
    }
}
