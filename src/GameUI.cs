using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// The first value is the menu the game starts in. Paused and ChangePlayerName are overlays on Game and Map.
public enum gameState { MainMenu, Map, Game, Paused, GameOver, Editor, EditorMenu, Tournament, OpenChest, ChangePlayerName, Costumes }

/// <summary>
/// Sits on the root Canvas and owns the screens: every change of screen goes through ChangeState.
/// </summary>
public class GameUI : MonoBehaviour
{
	public GameObject UIMainMenu;
	public GameObject UIMap;
	public GameObject UIGame;
	public GameObject UIPause;
	public GameObject UIGameOver;
	public GameObject UIEditorMenu;
	public GameObject UIEditor;
	public GameObject UIEditorPause;
	public GameObject UIPublish;
	public GameObject UIOpenChest;
	public GameObject UIChestInfo;
	public GameObject UIInfo;
	public GameObject UICostumes;
	public GameObject UIShop;
	public GameObject UISettings;
	public GameObject UITournament;
	public GameObject UIChangeName;
	public GameObject UIDialogue;
	public GameObject UIDebugAd;

	public Camera UICamera;
	public GameObject dottedCircle;
	public Image fader;
	public float fadeDuration = 0.3f;

	// The screen under any overlay; -1 until the first ChangeState so the first one always enters.
	private gameState baseState = (gameState)(-1);
	private bool editorSession;
	private int fadeId;

	public void ChangeState(gameState _state)
	{
		// Callers fade in before a change and leave the fade out to the change.
		if (fader != null && fader.gameObject.activeSelf)
		{
			StartCoroutine(Fade(fader.color.a, 0f));
		}

		if (_state == gameState.Paused || _state == gameState.ChangePlayerName)
		{
			// Screens wake at load before the first screen is chosen; an overlay asked for then waits for the map.
			if (baseState < 0)
			{
				return;
			}
			GameState.currentGameState = _state;
			GameState.Instance.mixController.setParameterValue("paused", 1f);
			if (_state == gameState.Paused)
			{
				Time.timeScale = 0f;
				UIPause.SetActive(true);
			}
			else
			{
				UIChangeName.GetComponent<UIChangeName>().Show();
			}
			return;
		}

		gameState prev = baseState;
		bool fromPlay = prev == gameState.Game || prev == gameState.GameOver;
		bool toPlay = _state == gameState.Game || _state == gameState.GameOver;
		Time.timeScale = 1f;
		GameState.Instance.mixController.setParameterValue("paused", 0f);

		// The editor's sidebar and track live on through test plays; they are dropped once the
		// editor and its tests are left. Done before the state changes, so the saved screenshot
		// uses the editor camera.
		if (editorSession && _state != gameState.Editor && !toPlay)
		{
			editorSession = false;
			UIEditor.GetComponent<UIEditor>().Quit(prev == gameState.Editor);
		}
		if (fromPlay && !toPlay)
		{
			foreach (GameObject ghost in GameState.Instance.replayBall)
			{
				if (ghost != null)
				{
					ghost.SetActive(false);
				}
			}
			// InitEditorTrack rebuilds the track and still needs editorTesting.
			if (_state != gameState.Editor)
			{
				TrackManager.Instance.ClearTrack();
				GameState.Instance.floor.gameObject.SetActive(false);
				GameState.Instance.editorTesting = false;
			}
			// The map, the menu and the outfits screen place the ball themselves.
			if (_state != gameState.Map && _state != gameState.MainMenu && _state != gameState.Costumes)
			{
				GameState.Instance.ball.SetActive(false);
			}
			GameState.Instance.SaveBase();
		}

		baseState = _state;

		// Hiding first, so a screen's OnDisable can't undo what the next screen's OnEnable set up
		// (several share the menu stage). Dialogues and the ad stay up over a change.
		GameObject main = ScreenOf(_state);
		bool showInfo = _state == gameState.MainMenu || _state == gameState.Map || _state == gameState.OpenChest || _state == gameState.Tournament || _state == gameState.Costumes;
		GameObject[] screens = { UIMainMenu, UIMap, UIGame, UIPause, UIGameOver, UIEditorMenu, UIEditor, UIEditorPause, UIPublish, UIOpenChest, UIChestInfo, UIInfo, UICostumes, UIShop, UISettings, UITournament, UIChangeName };
		foreach (GameObject screen in screens)
		{
			if (screen != null && screen != main && !(showInfo && screen == UIInfo))
			{
				screen.SetActive(false);
			}
		}
		if (showInfo)
		{
			UIInfo.SetActive(true);
			UIInfo.GetComponent<UIInfo>().Refresh();
		}
		// UIMap.OnEnable may open the name overlay from inside this call; the state set after it
		// stays the map's, under the overlay.
		main.SetActive(true);
		GameState.currentGameState = _state;

		if (prev == _state)
		{
			return;
		}
		MainCamera cam = GameState.Instance.mainCamera.GetComponent<MainCamera>();
		if (_state == gameState.Map)
		{
			UIMap map = UIMap.GetComponent<UIMap>();
			map.InitPlayerOnMap();
			map.Init();
		}
		else if (_state == gameState.Game)
		{
			// A new round; resuming from pause came back through prev == Game.
			GameState.Instance.Reset(true);
			GameState.Instance.ResetCharacter(true);
			cam.InitRotation();
			// The tutorial comes with the first course until the player shoots there; Ball hides it at the first touch.
			UIGame.GetComponent<UIGame>().UITutorial.SetActive(TrackManager.currentTrackType == levelType.InGame && GameState.currentPathButton == 0 && !GameState.Instance.triedPlaying);
		}
		else if (_state == gameState.Editor)
		{
			UIEditor.GetComponent<UIEditor>().InitEditorTrack();
			GameState.Instance.editorTesting = false;
			editorSession = true;
			GameState.Instance.ball.SetActive(false);
			cam.InitRotation();
			cam.MoveTo(TrackManager.Instance.CalculateCurrentTrackBounds(true).center, true);
			cam.InitZoom(true);
		}
	}

	private GameObject ScreenOf(gameState _state)
	{
		switch (_state)
		{
			case gameState.Map: return UIMap;
			case gameState.Game: return UIGame;
			case gameState.GameOver: return UIGameOver;
			case gameState.Editor: return UIEditor;
			case gameState.EditorMenu: return UIEditorMenu;
			case gameState.Tournament: return UITournament;
			case gameState.OpenChest: return UIOpenChest;
			case gameState.Costumes: return UICostumes;
			default: return UIMainMenu;
		}
	}

	public void ShowDialogue(string _title, string _message)
	{
		UIDialogue dialogue = UIDialogue.GetComponent<UIDialogue>();
		dialogue.title.text = _title;
		dialogue.message.text = _message;
		dialogue.buttonsSingle.SetActive(true);
		dialogue.buttonsYesNo.SetActive(false);
		dialogue.Show(null);
	}

	public IEnumerator FadeIn()
	{
		return Fade(0f, 1f);
	}

	public IEnumerator FadeOut()
	{
		return Fade(fader.color.a, 0f);
	}

	// Unscaled time, so a fade also runs from the pause screen. A newer fade stops an older one.
	private IEnumerator Fade(float _from, float _to)
	{
		int id = ++fadeId;
		fader.gameObject.SetActive(true);
		for (float t = 0f; t < fadeDuration; t += Time.unscaledDeltaTime)
		{
			SetFade(Mathf.Lerp(_from, _to, t / fadeDuration));
			yield return null;
			if (id != fadeId)
			{
				yield break;
			}
		}
		SetFade(_to);
		fader.gameObject.SetActive(_to > 0f);
	}

	private void SetFade(float _alpha)
	{
		Color color = fader.color;
		color.a = _alpha;
		fader.color = color;
	}

	public void PlayDialogueSfx(bool _in)
	{
		SoundManager.Instance.PlayClipAtPoint(_in ? SoundManager.Instance.uiWhooshIn : SoundManager.Instance.uiWhooshOut, Vector3.zero, sfxCategory.UI, sfxPriority.High);
	}

	public void PlayButtonSfx(bool _up)
	{
		SoundManager.Instance.PlayClipAtPoint(_up ? SoundManager.Instance.uiButtonUp : SoundManager.Instance.uiButtonDown, Vector3.zero, sfxCategory.UI, sfxPriority.High);
	}

	public void DottedCircleActive(bool _active)
	{
		dottedCircle.SetActive(_active);
	}
}
