/*
 * Drives one card of the editor menu. Init fills the labels and shows or hides the buttons based
 * on whether the card is blank (negative trackId), its levelType and whether it has a code. It
 * then loads the thumbnail and, for a shared level with its rating panel showing, asks
 * TrackManager for the votes. Play, Edit and the confirmed Delete pass the card's ids and
 * levelType on to UIEditorMenu, and Delete first asks through the shared yes/no dialogue.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

// One card of the editor menu: a stored level (play, edit, delete, share its code) or, with ids of -1,
// the blank card that starts a new level in the mode picked on it.
public class TrackSlotScript : MonoBehaviour
{
	public levelType levelType;
	public int levelMode;
	public int slotId;
	public string code;
	public int trackId;
	public string levelName;
	public int newLevelMode;

	public TextMeshProUGUI nameText;
	public TextMeshProUGUI codeText;
	public TextMeshProUGUI modeText;
	public RawImage screenshot;
	public GameObject playButton;
	public GameObject editButton;
	public GameObject deleteButton;
	public GameObject shareButton;
	public GameObject newLevelUI;
	public GameObject courseRating;
	public TextMeshProUGUI upvotesText;
	public TextMeshProUGUI downvotesText;
	public Image upvotesImage;

	private Texture2D tex;
	private DateTime screenshotTime;

	public void Init()
	{
		bool newSlot = trackId < 0;
		if (code == null)
		{
			// A null code becomes empty so the ToUpperInvariant and Length calls below don't
			// throw.
			code = string.Empty;
		}
		nameText.text = newSlot ? "New Level" : levelName;
		codeText.text = code.ToUpperInvariant();
		modeText.text = ModeName(newSlot ? newLevelMode : levelMode);
		playButton.SetActive(!newSlot);
		editButton.SetActive(levelType == levelType.WIP);
		deleteButton.SetActive(!newSlot);
		shareButton.SetActive(!newSlot && code.Length > 0);
		newLevelUI.SetActive(newSlot);
		RefreshScreenshot();
		if (levelType == levelType.Shared && courseRating.activeSelf)
		{
			// The rating is asked by level id, with the local file (editor_track_<trackId>) for the hash.
			TrackManager.Instance.GetLevelRating(TrackManager.LevelCodeToLevelId(code), trackId, levelType, upvotesText, downvotesText, upvotesImage, courseRating, true);
		}
	}

	// Polled by the menu: the thumbnail is written on a worker thread, so it is reloaded when its file changes.
	public void RefreshScreenshot()
	{
		// Downloaded thumbnails use the bare id and editor ones a six-digit padded id: trackId 42
		// gives editor_track_000042.jpg.
		string path = levelType == levelType.Downloaded ? GameState.persistentDataPath + "/downloaded/" + trackId + ".jpg" : GameState.persistentDataPath + "/editor_track_" + trackId.ToString("D6") + ".jpg";
		if (trackId < 0 || !File.Exists(path))
		{
			// Resetting the time makes a thumbnail written later load on the next call.
			screenshotTime = DateTime.MinValue;
			screenshot.texture = Resources.Load<Texture>(GameState.UITexturesPath + "level-thumb-empty");
			return;
		}
		DateTime time = File.GetLastWriteTimeUtc(path);
		if (time == screenshotTime)
		{
			return;
		}
		if (tex == null)
		{
			// The 2x2 size is only a placeholder: LoadImage resizes the texture, and this one
			// texture is reused on every reload.
			tex = new Texture2D(2, 2);
		}
		if (tex.LoadImage(File.ReadAllBytes(path)))
		{
			screenshot.texture = tex;
			screenshotTime = time;
		}
	}

	public void SetNewLevelMode(int _levelMode)
	{
		newLevelMode = _levelMode;
		modeText.text = ModeName(_levelMode);
	}

	public void Play()
	{
		GameState.Instance.gameUI.UIEditorMenu.GetComponent<UIEditorMenu>().TrackSlotSelected(trackId, levelType, 0, levelMode);
	}

	public void Edit()
	{
		// Play passes 0 and Edit passes 1 to the same call; a blank card edits in the mode picked
		// on it.
		GameState.Instance.gameUI.UIEditorMenu.GetComponent<UIEditorMenu>().TrackSlotSelected(trackId, levelType, 1, trackId < 0 ? newLevelMode : levelMode);
	}

	public void Delete()
	{
		UIDialogue dialogue = GameState.Instance.gameUI.UIDialogue.GetComponent<UIDialogue>();
		dialogue.title.text = "Delete Level?";
		dialogue.message.text = "\"" + levelName + "\" will be deleted for good.";
		dialogue.buttonsSingle.SetActive(false);
		dialogue.buttonsYesNo.SetActive(true);
		dialogue.Show(DeleteConfirmed);
	}

	void DeleteConfirmed()
	{
		GameState.Instance.gameUI.UIEditorMenu.GetComponent<UIEditorMenu>().DeleteTrackSlot(slotId, levelType);
	}

	public void ShareCode()
	{
		GameState.Instance.gameUI.ShowDialogue("Level Code", "Share this code with your friends:\n" + code.ToUpperInvariant());
	}

	static string ModeName(int _levelMode)
	{
		// Any mode but 1 reads as Time Attack, 0 included.
		return _levelMode == 1 ? "Pick Them All" : "Time Attack";
	}
}
