/*
 * Runs the editor's pause dialogue for the track held in TrackManager.Instance.currentTrackData.
 * Show fills in the theme highlight, course name, edit time and course type, then eases the
 * dialogue in. Share checks that there is a name and, for mode 1, that three Coin pieces are
 * placed, before swapping the default panel for the share panel. Name edits are written back to
 * the track data, to TrackManager and to the editor's level list entry. Theme buttons change the
 * theme and recolour themselves from the stored result.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class UIEditorPause : MonoBehaviour {

    public GameObject background;
    public GameObject dialogue;
    public TextMeshProUGUI shareInfoText;
    public TextMeshProUGUI editInfoText;
    public TextMeshProUGUI modeInfoText;

    public TextMeshProUGUI levelNameText;
    /// <summary>
    /// Captured in Awake and put back in Show, so each opening starts from the same look.
    /// </summary>
    private Color bgcolor;
    private Vector3 scale;

    public GameObject defaultUI;
    public GameObject shareUI;
    public GameObject testButton;


    public TMP_InputField levelNameField;

    public Color selectedThemeColor;

    public Button[] themeButtons;

    void Awake () {
        bgcolor = background.GetComponent<Image>().color;

        scale = dialogue.transform.localScale;

        defaultUI.SetActive(true);
        shareUI.SetActive(false);
    }

    public void Show () {

        defaultUI.SetActive(true);
        shareUI.SetActive(false);
        for (int i = 0; i < themeButtons.Length; i++) {
            // The button whose index equals the stored theme number is highlighted; the others go
            // white.
            themeButtons[i].image.color = (i == TrackManager.Instance.currentTrackData.theme) ? selectedThemeColor : Color.white;
        }


        levelNameField.text = TrackManager.Instance.currentTrackData.levelName;
        if (levelNameField.text.Equals(string.Empty)) {
            ((TextMeshProUGUI) levelNameField.placeholder).text = "*type your course name*";
        }

        // editTime is in seconds; whole minutes plus the leftover whole seconds. Example: 135.7
        // gives "2 mins 15 sec".
        editInfoText.text = "edit time: " + Mathf.FloorToInt(TrackManager.Instance.currentTrackData.editTime / 60) + " mins "
            + (Mathf.FloorToInt(TrackManager.Instance.currentTrackData.editTime) - Mathf.FloorToInt(TrackManager.Instance.currentTrackData.editTime / 60) * 60) + " sec";

        // Mode 1 is shown as "Pick Them All"; any other value as "Time Attack".
        modeInfoText.text = "Course Type: " + ( TrackManager.Instance.currentTrackData.levelMode == 1 ? "Pick Them All" : "Time Attack" );

        gameObject.SetActive(true);
        background.GetComponent<Image>().color = bgcolor;
        dialogue.transform.localScale = scale;

        StartCoroutine(GameState.Instance.EaseIn(dialogue, 0.3f));
        GameState.Instance.gameUI.PlayDialogueSfx(true);
    }


    public void Share () {
        if (levelNameField.text.Equals(string.Empty)) {
            GameState.Instance.gameUI.ShowDialogue("Course Name missing!", "Course Name can't be empty!");
            return;
        }

        if (TrackManager.Instance.currentTrackData.levelMode == 1) {
            // Mode 1 courses need three Coin pieces placed. If fewer are placed, the editor
            // switches to the Obstacle tab where they are found.
            if ( GameState.buildingPieces.GetBuildingPiece("Coin", pieceType.Obstacle).currentCount < 3) {
                GameState.Instance.gameUI.ShowDialogue("Golden Carrots missing!", "Place all three Golden Carrots on the course!");
                GameState.Instance.gameUI.UIEditor.GetComponent<UIEditor>().ChangeTab(pieceTab.Obstacle);
                return;
            }
        }

        defaultUI.SetActive(false);
        shareUI.SetActive(true);
        // The name is checked above, so this header is never built with an empty name.
        levelNameText.text = "Testing \"" + levelNameField.text + "\"";
        testButton.SetActive(true);
    }

    public void Test () {
        // The state change comes first, then the editor is told to start testing the track.
        GameState.Instance.gameUI.ChangeState(gameState.Editor);
        GameState.Instance.gameUI.UIEditor.GetComponent<UIEditor>().TestTrack();
    }

    public void LevelNameInputOnSelected (string _text) {
        ((TextMeshProUGUI)levelNameField.placeholder).text = string.Empty;
    }

    /// <summary>
    /// Puts the placeholder back if the name was cleared, then writes the name to the current data,
    /// to TrackManager and to the matching level entry, if one exists.
    /// </summary>
    public void LevelNameInputOnEndEdit (string _text) {
        if (levelNameField.text.Equals(string.Empty)) {
            ((TextMeshProUGUI) levelNameField.placeholder).text = "*type your course name*";
        }
        TrackManager.Instance.currentTrackData.levelName = levelNameField.text;
        TrackManager.Instance.UpdateTrackName(TrackManager.currentTrackId, TrackManager.currentTrackType, levelNameField.text);

        GameState.LevelInfo info = TrackManager.Instance.GetEditorTrackInfo(TrackManager.currentTrackId);
        if (info != null) {
            info.levelName = levelNameField.text;
        }
    }

    public void ShareClose () {
        defaultUI.SetActive(true);
        shareUI.SetActive(false);
    }

    /// <summary>
    /// Highlights are read back from currentTrackData after ChangeTheme rather than taken from
    /// _theme.
    /// </summary>
    public void ThemeButton (int _theme) {
        TrackManager.Instance.ChangeTheme(_theme);
        for (int i = 0; i < themeButtons.Length; i++) {
            themeButtons[i].image.color = (i == TrackManager.Instance.currentTrackData.theme) ? selectedThemeColor : Color.white;
        }
    }
}
