/*
 * Runs the editor's level browser. It lays out one slot prefab for each stored level that matches
 * the chosen filter, lets the user drag the slot column up and down with inertia and soft bounds,
 * and sends slot taps to play, edit, delete or create a level. OnEnable works out the column count
 * from the screen width and rebuilds the grid through SelectFilter, which sets the header and icon
 * colours and then calls FillTrackSlots. Creating and deleting a level end by calling OnEnable
 * again, so the grid always matches GameState.Instance.editorLevels. A download dialogue takes a
 * five-character code, rejects codes already among downloaded levels and hands the rest to
 * TrackManager.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using TMPro;
using DG.Tweening;

public class UIEditorMenu : MonoBehaviour {

    public GameObject UILevelInfo;
    /// <summary>
    /// Number of grid rows filled by the last FillTrackSlots, counting the extra new-level slot;
    /// Update uses it for the lower scroll bound.
    /// </summary>
    private int activeRowCount = 0;
    public Sprite[] slotSprites;

    public Button[] tabButtons;

    public Button FilterAll;
    public Image IconAll;

    public Button FilterLocal;
    public Image IconLocal;

    public Button FilterShared;
    public Image IconShared;

    public Button FilterDownloaded;
    public Image IconDownloaded;
    public Color filterSelectedColor;
    public Color filterNotSelectedColor;

    private Color filterIconColor;


    /// <summary>
    /// Divided by GameState.screenScale whenever a bound is computed, unlike bottomPadding and
    /// paddingTop, which are used unscaled.
    /// </summary>
    private float topPadding = 80;
    private float offsetLeft = 40;

    public Transform trackSlotsHolder;
    public RectTransform buttonDrawer;
    private RectTransform slotsHolderRect;
    /// <summary>
    /// Reset to the current pointer position every dragged frame, so each frame's movement is
    /// measured from the previous frame rather than from the press.
    /// </summary>
    private Vector2 dragStart;
    /// <summary>
    /// Movement of the last dragged frame, kept after release to carry the scroll on as inertia.
    /// </summary>
    private float lastDiff = 0;
    private bool dragging = false;

    /// <summary>
    /// Starts at WIP, so the first OnEnable opens on the user's own levels; later OnEnable calls
    /// reopen whichever filter was last chosen.
    /// </summary>
    private levelType currentFilter = levelType.WIP;

    /// <summary>
    /// X positions for a tab at rest and a raised tab, used by DeselectTabs and
    /// HighlightSelectFilter.
    /// </summary>
    private float buttonTabStartingPos = 40;
    private float buttonTabSelectedPos = 80;

    /// <summary>
    /// Only a default; OnEnable replaces it from the screen width before any grid is built.
    /// </summary>
    private int slotsPerRow = 2;
    private float slotWidth = 275;
    private float rowHeight = 250;
    private float bottomPadding = 140;
    private float paddingTop = 80;
    private List<GameObject> trackSlots = new List<GameObject>();
    private float refreshTimer = 0;

    public GameObject downloadDialoguePanel;
    public GameObject downloadDialogue;
    /// <summary>
    /// Captured in Awake so DownloadDialogue can put the panel colour and dialogue scale back each
    /// time it opens.
    /// </summary>
    private Color downloadDialogueBgColor;
    private Vector3 downloadDialogueScale;
    public TextMeshProUGUI downloadInfoText;
    public TMP_InputField levelCodeField;
    public TextMeshProUGUI headerText;

    /// <summary>
    /// Caches the holder rect and the dialogue's starting look before anything changes them, then
    /// closes the dialogue and clears its fields.
    /// </summary>
    private void Awake () {
        slotsHolderRect = trackSlotsHolder.GetComponent<RectTransform>();
        downloadDialogueBgColor = downloadDialoguePanel.GetComponent<Image>().color;
        downloadDialogueScale = downloadDialogue.transform.localScale;
        DownloadDialogue(false);
    } 

    void OnEnable () {
        GameState.Instance.mainMenuScene.SetActive(true);
        GameState.Instance.ball.SetActive(false);
        // Columns that fit in the scaled width minus offsetLeft, rounded down. Example: width 1080
        // at scale 1.5 gives (720 - 40) / 275 = 2.47, so 2 columns.
        slotsPerRow = Mathf.FloorToInt(((float)Screen.width/GameState.screenScale-offsetLeft)/slotWidth);
        SelectFilter(currentFilter);
    }

    void OnDisable () {
        if(GameState.Instance != null) {
            GameState.Instance.mainMenuScene.SetActive(false);
        }
    }

    private void Start () {
        

    }

    /// <summary>
    /// Reruns OnEnable so the column count is recomputed for the new width and the grid is laid out
    /// again.
    /// </summary>
    public void OrientationChanged () {
        OnEnable();
    }

    void Update () {
        refreshTimer += Time.deltaTime;
        if (Input.GetMouseButtonDown(0)) {
			dragStart = Input.mousePosition;
            // A press that starts over buttonDrawer does not start a drag, so the buttons there
            // don't scroll the list.
            if(!RectTransformUtility.RectangleContainsScreenPoint (buttonDrawer, dragStart, GameState.Instance.gameUI.UICamera)) {
                dragging = true;
            }
        }
        if (Input.GetMouseButton(0) && dragging) {
			Vector2 dragPos = Input.mousePosition;
			// Vertical pointer movement in canvas units, positive when the finger moves up.
			// Example: 30 px up at scale 1.5 moves the holder up by 20.
			float diff = -(dragStart-dragPos).y/GameState.screenScale;
			slotsHolderRect.localPosition += new Vector3(0, diff, 0);
			lastDiff = diff;
			dragStart = dragPos;
		} else {
			// Inertia after release: the step shrinks by 10% each frame and stops once it is under
			// 2 units, e.g. 20, 18, 16.2 and so on.
			if (lastDiff != 0) {
				lastDiff *= 0.9f;
                slotsHolderRect.localPosition += new Vector3(0, lastDiff, 0);
                if (Mathf.Abs(lastDiff)<2) {
                    lastDiff = 0;
                }
			}
            // Top bound: the holder may not sit lower than half the scaled screen minus half a row
            // minus the scaled topPadding. It is eased 20% of the way back each frame instead of
            // snapped. Example: height 1920 at scale 1.5 gives 640 - 125 - 53.3 = 461.7.
            if (slotsHolderRect.localPosition.y < Screen.height/GameState.screenScale/2-rowHeight/2 - topPadding/GameState.screenScale) {
                slotsHolderRect.localPosition = Vector3.Lerp(slotsHolderRect.localPosition, new Vector3(slotsHolderRect.localPosition.x, Screen.height/GameState.screenScale/2-rowHeight/2 - topPadding/GameState.screenScale
                    , slotsHolderRect.localPosition.z), 0.2f);
            }
            // Bottom bound grows with the number of filled rows, and never sits below the top
            // bound. It adds paddingTop, which the hard clamp in FillTrackSlots does not, so the
            // spring limit sits one paddingTop further down.
            float activeHeight = Mathf.Max(Screen.height/GameState.screenScale/2-rowHeight/2 - topPadding/GameState.screenScale, -Screen.height/GameState.screenScale/2-rowHeight/2 + bottomPadding + rowHeight*activeRowCount + paddingTop);
            if (slotsHolderRect.localPosition.y > activeHeight) {
                slotsHolderRect.localPosition = Vector3.Lerp(slotsHolderRect.localPosition, new Vector3(slotsHolderRect.localPosition.x, activeHeight, slotsHolderRect.localPosition.z), 0.2f);
            }
		}
        // Cleared only on release, so a drag that leaves the drawer area carries on until the
        // pointer is lifted.
        if (Input.GetMouseButtonUp(0)) {
            dragging = false;
        }

        // Every half second each slot is asked to refresh its screenshot, instead of doing it
        // every frame.
        if (refreshTimer > 0.5f) {
            RefreshScreenshots();
            refreshTimer = 0;
        }
    }

    /// <summary>
    /// _trackId is the level's fileId, and is negative only for the new-level slot built by
    /// FillTrackSlots. _action 0 plays and 1 edits. For Shared and Downloaded levels, action 1 does
    /// nothing here.
    /// </summary>
    public void TrackSlotSelected(int _trackId, levelType _levelType, int _action, int _levelMode) {
        if (_levelType == levelType.WIP) {     //are we testing an local Edited from the main menu? System somehow expects a return to UIEditor
            if (_trackId < 0) { //negative id for test track slots, that means we are making a new WIP level
                GameState.LevelInfo newLevelInfo = new GameState.LevelInfo();
                //hack to get the nextEmptyFile Id
                newLevelInfo.type = levelType.WIP;
                newLevelInfo.levelCode = string.Empty;
                newLevelInfo.fileId = GameState.Instance.GetEmptyFileId();
                // The new level's default name uses its file id, e.g. "Level 4".
                newLevelInfo.levelName = ( "Level " + newLevelInfo.fileId );
                newLevelInfo.levelMode = _levelMode;
                GameState.Instance.editorLevels.Add(newLevelInfo);
                // The new entry is saved before the editor opens, so the level list already holds
                // it.
                GameState.Instance.SaveBase();

                TrackManager.currentTrackId = newLevelInfo.fileId;
                TrackManager.currentTrackType = newLevelInfo.type;
                GameState.Instance.gameUI.UIEditor.GetComponent<UIEditor>().levelType = _levelType;
                GameState.Instance.gameUI.UIEditor.GetComponent<UIEditor>().fileId = newLevelInfo.fileId;
                GameState.Instance.gameUI.UIEditor.GetComponent<UIEditor>().levelMode = _levelMode;
                StartCoroutine(FadeInEditor());

                // Rebuilds the grid behind the fade so the new level has its own slot when the
                // user comes back.
                OnEnable();
            }
            else {

                if (_action == 0) {                 //play
                    TrackManager.currentTrackId = _trackId;
                    TrackManager.currentTrackType = _levelType;
                    GameState.Instance.gameUI.UIEditor.GetComponent<UIEditor>().levelType = _levelType;
                    GameState.Instance.gameUI.UIEditor.GetComponent<UIEditor>().fileId = _trackId; 
                    // Play goes straight to TrackManager without a fade, unlike edit, which goes
                    // through FadeInEditor.
                    TrackManager.Instance.TrackSelected(_trackId, true, false, _levelType, false, false);

                } else if (_action == 1) {          //edit 
                    TrackManager.currentTrackId = _trackId;
                    TrackManager.currentTrackType = _levelType;
                    GameState.Instance.gameUI.UIEditor.GetComponent<UIEditor>().levelType = _levelType;
                    GameState.Instance.gameUI.UIEditor.GetComponent<UIEditor>().fileId = _trackId; 
                    StartCoroutine(FadeInEditor());
                }
            }

        } else if (_levelType == levelType.Shared || _levelType == levelType.Downloaded) {
            // Shared and downloaded levels can only be played from here, through the same call
            // used for local levels.
            if (_action == 0) {                 //play
                TrackManager.currentTrackId = _trackId;
                TrackManager.currentTrackType = _levelType;
                GameState.Instance.gameUI.UIEditor.GetComponent<UIEditor>().levelType = _levelType;
                GameState.Instance.gameUI.UIEditor.GetComponent<UIEditor>().fileId = _trackId; 
                TrackManager.Instance.TrackSelected(_trackId, true, false, _levelType, false, false);
            } else if (_action == 1) {          //Level Info
                
            }
        }
    }

    /// <summary>
    /// Waits for the fade-in coroutine to finish before switching to the editor state, so the
    /// switch happens behind the fade.
    /// </summary>
    public IEnumerator FadeInEditor() {
        yield return StartCoroutine(GameState.Instance.gameUI.FadeIn());
        GameState.Instance.gameUI.ChangeState(gameState.Editor);
    }

    /// <summary>
    /// _slotId is the index into the full editorLevels list, not the slot's place in the grid. An
    /// out-of-range id removes nothing and leaves levelId at -1.
    /// </summary>
    public void DeleteTrackSlot(int _slotId, levelType _levelType) {
        int levelId = -1;
        if (_slotId >=0 && _slotId < GameState.Instance.editorLevels.Count) {
            levelId = GameState.Instance.editorLevels[_slotId].fileId;
            GameState.Instance.editorLevels.RemoveAt(_slotId);
        }
        // Only WIP levels also have their track removed through TrackManager; other types only
        // lose their list entry.
        if (_levelType == levelType.WIP) {
            TrackManager.Instance.DeleteEditorTrack(levelId, _levelType);
        }
        // Saves, then rebuilds the grid so the removed slot disappears and the later slots close
        // the gap.
        GameState.Instance.SaveBase();
        OnEnable();
    }
    /// <summary>
    /// Moves every tab back to the resting x and keeps its y.
    /// </summary>
    private void DeselectTabs () {
        for (int i=0;i<tabButtons.Length;i++) {
            tabButtons[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(buttonTabStartingPos, tabButtons[i].GetComponent<RectTransform>().anchoredPosition.y);
        }
    }

    public void SelectFilterAll () {
        // WipAndDownloaded has no case in SelectFilter, so the three icons stay dimmed and the
        // header keeps its previous text.
        SelectFilter (levelType.WipAndDownloaded);
    }
	
	public void SelectFilterWip () {
		SelectFilter(levelType.WIP);
	}

	public  void SelectFilterShared () {
		SelectFilter(levelType.Shared);
	}

	public void SelectFilterDownloaded () {
		SelectFilter(levelType.Downloaded);
	}

	public void SelectFilter (levelType _filter) {
		
        // All three icons are dimmed first, so at most one ends up highlighted.
        IconLocal.color = filterNotSelectedColor;
        IconShared.color = filterNotSelectedColor;
        IconDownloaded.color = filterNotSelectedColor;

        switch (_filter) {
            case levelType.WIP:
                IconLocal.color = filterSelectedColor;
                headerText.text = "My levels";
                break;
            case levelType.Shared:
                IconShared.color = filterSelectedColor;
                headerText.text = "My Live levels";
                break;
            case levelType.Downloaded:
                IconDownloaded.color = filterSelectedColor;
                headerText.text = "Downloaded levels";
                break;
        }

		// Stored so OnEnable, orientation changes, deletes and new levels rebuild the same view.
		currentFilter = _filter;

        FillTrackSlots(_filter);
    }

    /// <summary>
    /// Rebuilds the grid from scratch and then clamps the holder position at once, so a change of
    /// filter or column count can't leave the list scrolled out of range.
    /// </summary>
    private void FillTrackSlots (levelType _filter) {
        List<GameState.LevelInfo> levels;
        for (int i = 0; i < trackSlots.Count; i++) {
            // DestroyImmediate removes the old slots at once, before the new ones are added under
            // the same holder in the same frame.
            DestroyImmediate(trackSlots[i]);
        }
        trackSlots.Clear();

        levels = GameState.Instance.editorLevels;

        // Half the grid width minus half a slot, which centres the columns on the holder. Example:
        // 2 columns of 275 give 137.5, so the columns sit at -137.5 and +137.5.
        float moveHorizontal = slotsPerRow*slotWidth/2-slotWidth/2;
        int slotIndex = 0;
        for (int i = 0; i < levels.Count; i++) {

            // A level is shown when every bit of its type is also in the filter, so a combined
            // filter such as WipAndDownloaded shows each type it contains.
            if ((levels[i].type & _filter) == levels[i].type) {
                GameObject go = Instantiate(Resources.Load(GameState.prefabsPath + "TrackSlot")) as GameObject;
                go.SetActive(true);
                // slotIndex counts only shown levels. Example: slotIndex 3 with 2 columns gives column
                // 1, row 1, y = -250-80.
                go.GetComponent<RectTransform>().anchoredPosition = new Vector2 ((slotIndex%slotsPerRow)*slotWidth-moveHorizontal,
                    -Mathf.FloorToInt((float)slotIndex/(float)slotsPerRow)*rowHeight - paddingTop); 
                go.GetComponent<TrackSlotScript>().levelType = levels[i].type;

                go.GetComponent<TrackSlotScript>().levelMode = levels[i].levelMode;

                // The full-list index, not slotIndex; DeleteTrackSlot removes by this index.
                go.GetComponent<TrackSlotScript>().slotId = i;
                go.GetComponent<TrackSlotScript>().code = levels[i].levelCode;

                go.GetComponent<TrackSlotScript>().trackId = levels[i].fileId;
                go.GetComponent<TrackSlotScript>().levelName = levels[i].levelName;
                // Ratings are shown only on the Shared tab.
                go.GetComponent<TrackSlotScript>().courseRating.SetActive(_filter == levelType.Shared);
                // Passing false keeps the anchoredPosition set above as a position relative to the
                // holder.
                go.transform.SetParent(trackSlotsHolder, false);

                go.GetComponent<TrackSlotScript>().Init();

                trackSlots.Add(go);
                slotIndex++;
            }
        }

        // On the WIP tab an extra slot goes after the last shown level. Its ids of -1 make
        // TrackSlotSelected create a new level.
        if (_filter == levelType.WIP) {
            GameObject go = Instantiate(Resources.Load(GameState.prefabsPath + "TrackSlot")) as GameObject;
            go.SetActive(true);
            go.GetComponent<RectTransform>().anchoredPosition = new Vector2 ((slotIndex%slotsPerRow)*slotWidth-moveHorizontal,
                -Mathf.FloorToInt((float)slotIndex/(float)slotsPerRow)*rowHeight - paddingTop); 
            go.GetComponent<TrackSlotScript>().levelType = levelType.WIP;
            go.GetComponent<TrackSlotScript>().levelMode = -1;
            go.GetComponent<TrackSlotScript>().slotId = -1;
            go.GetComponent<TrackSlotScript>().code = string.Empty;
            go.GetComponent<TrackSlotScript>().trackId = -1;
            go.GetComponent<TrackSlotScript>().levelName = string.Empty;
            go.GetComponent<TrackSlotScript>().courseRating.SetActive(false);
            go.transform.SetParent(trackSlotsHolder, false);

            go.GetComponent<TrackSlotScript>().Init();

            trackSlots.Add(go);
        }
        // Rows are rounded up and include the extra slot. Example: 3 slots in 2 columns give 2
        // rows.
        activeRowCount = Mathf.CeilToInt((float)trackSlots.Count/(float)slotsPerRow);

        // Same bounds as Update, but applied at once instead of eased.
        if (slotsHolderRect.localPosition.y < Screen.height/GameState.screenScale/2-rowHeight/2 - topPadding/GameState.screenScale) {
            slotsHolderRect.localPosition = new Vector3(slotsHolderRect.localPosition.x, Screen.height/GameState.screenScale/2-rowHeight/2 - topPadding/GameState.screenScale
                , slotsHolderRect.localPosition.z);
        }
        float activeHeight = Mathf.Max(Screen.height/GameState.screenScale/2-rowHeight/2 - topPadding/GameState.screenScale, -Screen.height/GameState.screenScale/2-rowHeight/2 + bottomPadding + rowHeight*activeRowCount);
        if (slotsHolderRect.localPosition.y > activeHeight) {
            slotsHolderRect.localPosition = new Vector3(slotsHolderRect.localPosition.x, activeHeight, slotsHolderRect.localPosition.z);
        }
    }

    /// <summary>
    /// Each slot refreshes its own screenshot; the list is only the slots built by the last
    /// FillTrackSlots.
    /// </summary>
    public void RefreshScreenshots () {
        for (int i = 0; i < trackSlots.Count; i++) {
            trackSlots[i].GetComponent<TrackSlotScript>().RefreshScreenshot();
        }
    }

    /// <summary>
    /// Slides the tab at _id out to the raised x and keeps its y.
    /// </summary>
    private void HighlightSelectFilter (int _id) {
        tabButtons[_id].GetComponent<RectTransform>().anchoredPosition = new Vector2(buttonTabSelectedPos, tabButtons[_id].GetComponent<RectTransform>().anchoredPosition.y);
    }

    public void DownloadLevel () {
        string levelcodeText = levelCodeField.text;
        Debug.Log( "DownloadLevel: " + levelcodeText + " length: " + levelcodeText.Length);
        // The code must be exactly five characters and not "*****".
        if (levelcodeText.Length == 5
            && !levelcodeText.Equals("*****")
            && !levelcodeText.Equals(string.Empty)
            ) {

            // The field is kept upper case by LevelInputValueChanged, so the code is lowercased
            // before it is turned into a level id.
            int levelId = TrackManager.LevelCodeToLevelId(levelcodeText.ToLower());

            //check if level is already downloaded
            for (int i = 0; i < GameState.Instance.editorLevels.Count; i++) {
                // A duplicate is matched only against entries of type Downloaded with the same
                // fileId. On a match the tab switches to downloaded levels and no request is sent.
                if (GameState.Instance.editorLevels[i].type == levelType.Downloaded
                    && GameState.Instance.editorLevels[i].fileId == levelId) {

                    downloadInfoText.text = "Level is already downloaded.\n Check your downloaded levels tab.";
                    SelectFilter(levelType.Downloaded);
                    return;
                }
            }

            downloadInfoText.text = "Downloading..";
            // The info text is handed to TrackManager along with the id.
            TrackManager.Instance.DownloadLevel(levelId, downloadInfoText);

        }
        else {
            downloadInfoText.text = "Wrong level code!\nMake sure it's five characters long.";
        }

    }
    public void LevelInputValueChanged (string _text) {
        // Rewrites every edit in upper case; DownloadLevel lowercases the code again before
        // decoding it.
        levelCodeField.text = levelCodeField.text.ToUpperInvariant();
    }

    /// <summary>
    /// Selecting the field clears both the code and the last message, so each entry starts empty.
    /// </summary>
    public void LevelInputOnSelected (string _text) {
        downloadInfoText.text = string.Empty;
        levelCodeField.text = string.Empty;
    }


    /// <summary>
    /// Always clears the code and the message. When opening, it puts back the colour and scale
    /// captured in Awake, so each opening eases in over 0.3 s from the same starting look.
    /// </summary>
    public void DownloadDialogue (bool _enabled) {
        levelCodeField.text = string.Empty;
        downloadInfoText.text = string.Empty;
        downloadDialoguePanel.SetActive(_enabled);
        downloadDialogue.SetActive(_enabled);
        if (_enabled) {
            downloadDialoguePanel.GetComponent<Image>().color = downloadDialogueBgColor;
            downloadDialogue.transform.localScale = downloadDialogueScale;

            StartCoroutine(GameState.Instance.EaseIn(downloadDialogue, 0.3f));
            GameState.Instance.gameUI.PlayDialogueSfx(true);
        }
    }
}
