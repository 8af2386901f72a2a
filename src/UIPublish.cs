/*
 * Runs the publish dialog for an editor course. Show fills in the name and the saved thumbnail,
 * then eases the dialog in. GoLiveButton checks the name and the carrot rules before switching to
 * the uploading view and calling ShareLevel. UploadFinished then switches to the success view or
 * shows the error OK button. Name edits are written back to the current track data and the editor
 * track info.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class UIPublish : MonoBehaviour
{
	public GameObject background;
	public GameObject dialogue;
	public GameObject defaultUI;
	public GameObject uploadingUI;
	public GameObject successUI;
    public RawImage levelImage;
    public RawImage levelUploadImage;
	public TMP_InputField levelNameField;
    public TextMeshProUGUI shareInfoText;
    public TextMeshProUGUI levelNameText;
	public GameObject errorOkButton;
	public GameObject successOkButton;
    private Color bgcolor;
    private Vector3 scale;
    /// <summary>
    /// One texture is reused across Shows. Its 2x2 starting size is replaced when LoadImage reads
    /// the JPEG.
    /// </summary>
    private Texture2D tex;

    /// <summary>
    /// Stores the backdrop's original color and the dialog's original scale so each Show can
    /// restore them before easing in.
    /// </summary>
    private void Awake ()
	{
		tex = new Texture2D(2,2);
		bgcolor = background.GetComponent<Image>().color;
		scale = dialogue.transform.localScale;
		defaultUI.SetActive(true);
		uploadingUI.SetActive(false);
		successUI.SetActive(false);
    }
	
	void Start ()
	{
    }
	
	void Update ()
	{
	}
	
	public void Show ()
	{
		if(tex == null)
		{
			tex = new Texture2D(2,2);
		}
		defaultUI.SetActive(true);
		uploadingUI.SetActive(false);
		successUI.SetActive(false);

        levelNameField.text = TrackManager.Instance.currentTrackData.levelName;
		if(levelNameField.text.Equals(string.Empty))
		{
			levelNameField.placeholder.GetComponent<TextMeshProUGUI>().text = "*type your course name*";
		}

        // The id is padded to six digits, so track 42 reads editor_track_000042.jpg.
        string path = GameState.persistentDataPath + "/editor_track_" + TrackManager.currentTrackId.ToString("D6") + ".jpg";
        if (File.Exists(path))
        {
            byte[] bytes = File.ReadAllBytes(path);
            tex.LoadImage(bytes);

            levelImage.texture = tex;
            levelUploadImage.texture = tex;
            bytes = null;
        }
        else
        {
            // Without a saved image, only the main preview gets the empty thumbnail. The upload
            // preview keeps whatever texture it had before.
            levelImage.texture = Resources.Load<Texture>(GameState.UITexturesPath + "level-thumb-empty");
        }

        gameObject.SetActive (true);
		background.GetComponent<Image>().color = bgcolor;
		dialogue.transform.localScale = scale;
		StartCoroutine(GameState.Instance.EaseIn(dialogue, 0.3f));
        GameState.Instance.gameUI.PlayDialogueSfx(true);
    }
	
	public void GoLiveButton ()
	{
		// Only the first failing check shows a dialog: an empty name, then fewer than 3 Coin
		// obstacles in mode 1, then coins not all picked up in a playtest.
		if(levelNameField.text.Equals(string.Empty))
		{
			GameState.Instance.gameUI.ShowDialogue ("Course Name missing!", "Course Name can't be empty!");
		}else if (TrackManager.Instance.currentTrackData.levelMode == 1 && GameState.buildingPieces.GetBuildingPiece ("Coin", pieceType.Obstacle).currentCount < 3) {
			GameState.Instance.gameUI.ShowDialogue ("Golden Carrots missing!", "Place all three golden carrots on the course!");
			GameState.Instance.gameUI.UIEditor.GetComponent<UIEditor>().ChangeTab(pieceTab.Obstacle);
		}else if(TrackManager.Instance.currentTrackData.levelMode == 1 && !TrackManager.Instance.AllCoinsPickedUp()){
			GameState.Instance.gameUI.ShowDialogue ("Get all Golden Carrots!", "Pick up all Golden Carrots when playing the course before going live!");
		}else
		{
			defaultUI.SetActive(false);
			uploadingUI.SetActive(true);
			levelNameText.text = levelNameField.text;
			errorOkButton.SetActive(false);

            TrackManager.Instance.ShareLevel(shareInfoText, base.gameObject);
		}
	}
	
	/// <summary>
	/// 1 means success. -1 replaces the status text, and any other value keeps the text already
	/// there. Both error cases reveal the OK button.
	/// </summary>
	public void UploadFinished (int _error)
	{
		if(_error == 1)
		{
			uploadingUI.SetActive(false);
			successUI.SetActive(true);
        }else
		{
            if (_error == -1)
            {
                shareInfoText.text = "Error: Can't get track infromation.";
            }
            errorOkButton.SetActive(true);
		}
	}
	
	public void UploadErrorOKButton ()
	{
		GameState.Instance.gameUI.ChangeState(gameState.GameOver);
	}
	
	public void DoneButton ()
	{
		GameState.Instance.gameUI.ChangeState(gameState.EditorMenu);
	}
	
	public void ShareLinkButton ()
	{
		GameState.Instance.gameUI.ChangeState(gameState.EditorMenu);
	}

    public void LevelNameInputOnSelected (string _text)
    {
        levelNameField.placeholder.GetComponent<TextMeshProUGUI>().text = string.Empty;
    }

	/// <summary>
	/// The name is saved on every end of edit, even when it is empty, to the current track data,
	/// through UpdateTrackName, and to the editor track info when it exists.
	/// </summary>
	public void LevelNameInputOnEndEdit (string _text)
	{
		if(levelNameField.text.Equals(string.Empty))
		{
			levelNameField.placeholder.GetComponent<TextMeshProUGUI> ().text = "*type your course name*";
        }

        TrackManager.Instance.currentTrackData.levelName = levelNameField.text;
        TrackManager.Instance.UpdateTrackName(TrackManager.currentTrackId, TrackManager.currentTrackType, levelNameField.text);
        GameState.LevelInfo tinfo = TrackManager.Instance.GetEditorTrackInfo(TrackManager.currentTrackId);
        if(tinfo != null)
        {
            tinfo.levelName = levelNameField.text;
        }
    }
}
