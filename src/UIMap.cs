/*
 * Builds and runs the scrollable level map: BuildPath turns TrackManager's in-game tracks into a
 * row of world-space buttons with a chest after every five tracks, placed on a sine curve and
 * joined by dots, and stores them in path so that a path index equals GameState.currentPathButton.
 * Update drives the per-frame work: dragging and tapping, chest countdowns, alert icons and the
 * looping floor tiles. Init refreshes the map each time it is shown and, when GameState flags a
 * new unlock, starts the UnlockTrack coroutine, which advances currentPathButton and animates the
 * dots. The star and free chests are timed by GameState timestamps and opened through OpenChest.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using System;

public class UIMap : MonoBehaviour 
{
	/// <summary>
	/// Layers hit by the tap raycast in Update; only colliders on these layers can select a level
	/// or chest.
	/// </summary>
	public LayerMask levelsLayerMask;
	public GameObject map;
	public GameObject UILevelInfo;
	public TextMeshProUGUI playerNameText;

	/// <summary>
	/// Per-frame ground-plane drag delta while the pointer is held; after release it decays toward
	/// zero in Update.
	/// </summary>
	public Vector3 cursorPos = Vector3.zero;
	/// <summary>
	/// Screen-space pointer position from the previous frame, projected again each frame to measure
	/// the drag.
	/// </summary>
	private Vector3 prevMousePos;
	private bool draggingCamera;
	/// <summary>
	/// World distance dragged since the pointer went down; a release at or below 0.03 counts as a
	/// tap.
	/// </summary>
	private float dragAmount;

	public TextMeshProUGUI starsText;

	private Coroutine unlockTrackCoroutine;
	/// <summary>
	/// Buttons in map order, tracks and chests mixed; the index of each entry matches the value
	/// GameState.currentPathButton uses.
	/// </summary>
	public List<GameObject> path = new List<GameObject>();
	/// <summary>
	/// Sideways amplitude of the sine curve that buttons and dots follow.
	/// </summary>
	public float pathWidth = 0.3f;
	/// <summary>
	/// True while UnlockTrack animates; chest taps are ignored during that time.
	/// </summary>
	private bool unlockTrackCoroutineRunning;

	public GameObject chestInfoUI;
	public TextMeshProUGUI chestGemsText;
	public TextMeshProUGUI chestTimerText;

	/// <summary>
	/// X position the camera is moved to in InitPlayerOnMap.
	/// </summary>
	public float camXoffset;

	public GameObject bunnyHolder;
	public GameObject GoodOrBad;
	/// <summary>
	/// Time of the last scale bump of GoodOrBad; Update bumps it again once three seconds have
	/// passed.
	/// </summary>
	private float lastGoodOrBaBumpTime;

	/// <summary>
	/// Request flag that Update consumes once per set, calling ChestOpened.
	/// </summary>
	public bool chestOpened;

	public GameObject gemHolder;
	public GameObject gemImage;
	public TextMeshProUGUI gemCountText;
	/// <summary>
	/// Gems waiting to be added and animated on the next Init; Init resets it to zero.
	/// </summary>
	public int showGemAnim;

	public GameObject starHolder;
	public GameObject starImage;
	public TextMeshProUGUI starCountText;
	public int showStarAnim;

	public GameObject chestStarsProgressHolder;
	public TextMeshProUGUI chestStarsStarsCount;
	public Image chestStarsStarImage;
	public Image chestStarsProgressFill;
	public GameObject chestStarsTimerHolder;
	public TextMeshProUGUI chestStarsTimerText;
	public TextMeshProUGUI chestStarsGemCountText;
	public GameObject chestStarsReadyHolder;
	public GameObject chestStarChestHolder;
	public GameObject chestStarModel;

	/// <summary>
	/// Set while StarCoroutine runs so that Update leaves the star chest holders alone.
	/// </summary>
	public bool starCoroutineRunning;

	public GameObject chestFreeTimerHolder;
	public TextMeshProUGUI chestFreeTimerText;
	public GameObject chestFreeReadyHolder;
	public GameObject chestFreeChestHolder;
	public GameObject chestFreeModel;

	public GameObject outfitsAlertImage;
	public GameObject tournamentAlertImage;

	/// <summary>
	/// Ambient sound components found under map in Init, kept so OnDisable can switch them off.
	/// </summary>
	private List<AmbientSfx> ambientObjects = new List<AmbientSfx>();
	/// <summary>
	/// Star total at the last Init, or at Awake; Init animates only the stars gained since then.
	/// </summary>
	private int lastStarsCount;
	public GameObject[] debugButtons;
	/// <summary>
	/// Two floor tiles that Update moves along z to follow the camera.
	/// </summary>
	public GameObject[] mapFloor;

	public GameObject UIWhatsNew;
	public GameObject UIWhatsNewDialogue;

	void Awake()
	{
		// Snapshot of the star count taken before the first Init, so stars already owned at
		// startup are not animated.
		UILevelInfo.SetActive(false);
		outfitsAlertImage.SetActive (false);
		tournamentAlertImage.SetActive (false);
		BuildPath ();
		lastStarsCount = GameState.starsCount;
		InitPlayerOnMap ();
	}

	/// <summary>
	/// Lays out the path from inGameTracks in order. Tracks take indices 0 to 4, then a chest at 5;
	/// tracks 6 to 10, then a chest at 11, and so on, since a chest is added whenever the next
	/// index modulo 6 is 5. Level labels count tracks only, so the track after the first chest is
	/// labelled 6. Chest types alternate 1, 2, 1, 2 through chestNum % 2 + 1.
	/// </summary>
	public void BuildPath()
	{
		int trackNum = 0;
		int chestNum = 0;
		int levelCounter = 1;
		chestInfoUI.SetActive (false);
		foreach (TrackManager.Track track in TrackManager.Instance.inGameTracks)
		{			
			// The first track is always unlocked, whatever state was saved.
			if (trackNum == 0)
			{
				track.unlocked = true;
			}
			AddButtonToPath (track, trackNum, levelCounter, GameState.currentPathButton == trackNum);
			levelCounter++;
			trackNum++;

			if (trackNum % 6 == 5)
			{
				AddChestToPath (trackNum, levelCounter, GameState.currentPathButton >= trackNum, GameState.currentPathButton == trackNum, chestNum % 2 + 1); // type 1 or 2
				// When the current position is this chest, it gets the chest timer texts, and the
				// info bubble is shown only while the main chest countdown is still running.
				if (GameState.currentPathButton == trackNum)
				{
					path [trackNum].GetComponent<MapLevel> ().ActivateChest (chestTimerText, chestGemsText);
					if ((GameState.Instance.timeOfMainChest - DateTime.UtcNow).TotalSeconds > 0)
					{
						chestInfoUI.SetActive (true);
					}
				}
				trackNum++;
				chestNum++;
			}
		}
	}

	/// <summary>
	/// Removes every button along with the dots that lead to it. DestroyImmediate removes them at
	/// once, so a BuildPath and an InitPath scan of map children in the same frame see only the new
	/// objects.
	/// </summary>
	public void ClearPath()
	{
		for (int i = 0; i < path.Count; i++)
		{			
			int dotsCount = path[i].GetComponent<MapLevel>().dots.Length;
			for (int j = 0; j < dotsCount; j++)
			{
				GameObject.DestroyImmediate (path[i].GetComponent<MapLevel>().dots[j]);
			}
			GameObject.DestroyImmediate (path[i]);
		}
		path.Clear ();

	}

	/// <summary>
	/// ClearPath must run before BuildPath, because BuildPath appends to path and expects it to
	/// start empty.
	/// </summary>
	public void RebuildPath()
	{
		ClearPath ();
		BuildPath ();
	}

	/// <summary>
	/// Creates one track button at path index counter. It sits at z = counter × mapTrackPadding and
	/// x = sin(z) × pathWidth, so each button's z matches the camera target InitPlayerOnMap
	/// computes for the same index. levelNum is only the displayed label.
	/// </summary>
	public void AddButtonToPath(TrackManager.Track track, int counter, int levelNum, bool _active)
	{
		GameObject currentButton = Instantiate (Resources.Load (GameState.prefabsPath + "MapHole"), new Vector3(Mathf.Sin(counter * GameState.Instance.mapTrackPadding) * pathWidth, 0, counter * GameState.Instance.mapTrackPadding), Quaternion.identity) as GameObject;
		// Index 0 has no previous button, so it gets no dots.
		if (counter > 0)
		{
			AddPathDots (currentButton, 5, counter);
		}
		currentButton.SetActive (true);
		// Passing false keeps the spawn position as a position local to map.
		currentButton.transform.SetParent (map.transform, false);
		currentButton.GetComponent<MapLevel> ().SetUnlockedAndActive (track.unlocked, _active);
		currentButton.GetComponent<MapLevel> ().SetNumber (levelNum.ToString());
		currentButton.GetComponent<MapLevel> ().levelId = track.trackId;
		// goalUnlocked must hold at least three entries, one per star.
		currentButton.GetComponent<MapLevel> ().SetStars (track.goalUnlocked [0], track.goalUnlocked [1], track.goalUnlocked [2]);
		currentButton.GetComponent<MapLevel> ().isChest = false;
		path.Add(currentButton);
	}

	/// <summary>
	/// Creates a chest at path index counter using the same curve as AddButtonToPath. Its levelId
	/// is -1, so track id lookups never match it.
	/// </summary>
	public void AddChestToPath(int counter, int levelNum, bool unlocked, bool _active, int _chestType)
	{
		GameObject currentButton = Instantiate (Resources.Load (GameState.prefabsPath + "MapChest"), new Vector3(Mathf.Sin(counter * GameState.Instance.mapTrackPadding) * pathWidth, 0, counter * GameState.Instance.mapTrackPadding), Quaternion.identity) as GameObject;
		if (counter > 0)
		{
			AddPathDots (currentButton, 5, counter);
		}
		currentButton.SetActive (true);
		currentButton.transform.SetParent (map.transform, false);
		currentButton.GetComponent<MapLevel> ().SetUnlockedAndActive (unlocked, _active);
		currentButton.GetComponent<MapLevel> ().levelId = -1;
		currentButton.GetComponent<MapLevel> ().isChest = true;
		currentButton.GetComponent<MapLevel> ().SetChestType (_chestType);
		// The chest shows as opened when it has already been passed (unlocked but not current), or
		// when it is the current chest and GameState.pathChestOpened is set.
		currentButton.GetComponent<MapLevel> ().SetChestOpened (unlocked && !_active || _active && GameState.pathChestOpened);

		path.Add(currentButton); 
	}

	/// <summary>
	/// Places dotsCount - 1 dots on the curve between index counter - 1 and counter, and stores
	/// them on the button's MapLevel so that ClearPath and UnlockTrack can reach them. With 5, the
	/// fractions 0.2, 0.4, 0.6 and 0.8 are remapped from the 0–1 span into 0.15–0.85, so no dot
	/// sits at 0 or 1, where the two buttons are.
	/// </summary>
	public void AddPathDots(GameObject _object, int dotsCount, int counter)
	{
		_object.GetComponent<MapLevel> ().dots = new GameObject[dotsCount - 1];
		for (int i = 1; i < dotsCount; i++)
		{
			float remap = ExtensionMethods.Remap (i / (float)(dotsCount), 0, 1, 0.15f, 0.85f);
			GameObject dot = Instantiate (Resources.Load (GameState.prefabsPath + "MapDot"), new Vector3(Mathf.Sin((counter - 1 + remap) * GameState.Instance.mapTrackPadding) * pathWidth, 0, (counter - 1 + remap) * GameState.Instance.mapTrackPadding), Quaternion.identity) as GameObject;
			dot.SetActive (true);
			dot.transform.SetParent (map.transform, false);
			_object.GetComponent<MapLevel> ().dots [i - 1] = dot;
		}
	}

	/// <summary>
	/// Re-applies the unlocked and active state from currentPathButton: every index up to it is
	/// unlocked, and only that index is active. It also refreshes stars. Track buttons whose id is
	/// no longer in inGameTracks keep their old state.
	/// </summary>
	public void InitPath()
	{
		for (int i = 0; i < path.Count; i++)
		{
			if (path [i].GetComponent<MapLevel>().isChest)
			{
				path [i].GetComponent<MapLevel> ().SetUnlockedAndActive ((GameState.currentPathButton >= i), GameState.currentPathButton == i);
			}
			else
			{
				TrackManager.Track track = TrackManager.Instance.GetInGameTrackWithId (path [i].GetComponent<MapLevel> ().levelId);
				if (track != null)
				{
					path [i].GetComponent<MapLevel> ().SetUnlockedAndActive ((GameState.currentPathButton >= i), GameState.currentPathButton == i);
					path [i].GetComponent<MapLevel> ().SetStars (track.goalUnlocked [0], track.goalUnlocked [1], track.goalUnlocked [2]);
				}
			}
		}
		// A second pass matches tracks to every MapLevel under map by levelId, including inactive
		// ones, and sets their stars.
		foreach (TrackManager.Track track in TrackManager.Instance.inGameTracks)
		{
			MapLevel[] comps = map.GetComponentsInChildren<MapLevel> (true);
			foreach (MapLevel comp in comps)
			{
				if (comp.GetComponent<MapLevel> ().levelId == track.trackId)
				{
					comp.GetComponent<MapLevel> ().SetStars (track.goalUnlocked [0], track.goalUnlocked [1], track.goalUnlocked [2]);
				}
			}
		}
	}

	/// <summary>
	/// The per-frame work runs in a fixed order: alerts, floor tiles, the pending ChestOpened
	/// request, the chest bubble, the chest timers, and then pointer input.
	/// </summary>
	void Update () 
	{
		DateTime _now = DateTime.UtcNow;
		TimeSpan dif = GameState.currentTournamentEnd - _now;
		if (GameState.currentPathButton > 3)
		{
			// Shown past path index 3 in two cases: the tournament has ended, a time was recorded
			// (below float.MaxValue) and the prize is unclaimed; or the tournament is still
			// running and no time was recorded yet (float.MaxValue).
			tournamentAlertImage.SetActive ((!GameState.tournamentPrizeClaimed && GameState.currentTournamentTime < float.MaxValue &&  dif.TotalSeconds < 0) || (dif.TotalSeconds > 0 && GameState.currentTournamentTime == float.MaxValue));
		}
		else
		{
			tournamentAlertImage.SetActive (false);
		}
		if (GoodOrBad.activeSelf && Time.time - lastGoodOrBaBumpTime > 3)
		{
			lastGoodOrBaBumpTime = Time.time;
			Sequence mySequence = DOTween.Sequence();
			mySequence.Append (GoodOrBad.transform.DOScale (0.8f, 0.1f));
			mySequence.Append (GoodOrBad.transform.DOScale (1f, 0.5f).SetEase (Ease.OutElastic, 1f, 0f));
		}
		{
			// Projects the bottom-left screen corner onto the y = 0 plane to find how far the view
			// reaches in z.
			Vector3 pos = Vector3.zero;
			Ray ray = GameState.Instance.mainCamera.ScreenPointToRay(Vector3.zero);
			Plane plane = new Plane(Vector3.up, Vector3.zero);
			float distance; 
			if (plane.Raycast(ray, out distance))
			{
				pos = ray.GetPoint(distance);
				// The two tiles snap to a 20-unit grid, half a tile apart. For example, with pos.z
				// = 35, tile 0 goes to (1 + 0.75) × 20 = 35 and tile 1 goes to (2 + 0.25) × 20 =
				// 45.
				mapFloor [0].transform.position = new Vector3 (0, 0, (Mathf.FloorToInt (pos.z / 20)+ 0.75f) * 20);
				mapFloor [1].transform.position = new Vector3 (0, 0, (Mathf.FloorToInt ((pos.z + 10) / 20) + 0.75f - 0.5f) * 20);
			}
		}

		if (chestOpened)
		{
			chestOpened = false;
			ChestOpened ();
		}

		if (chestInfoUI.activeSelf)
		{
			if ((GameState.Instance.timeOfMainChest - DateTime.UtcNow).TotalSeconds > 0)
			{
				// Converts the current button's viewport position into canvas coordinates measured
				// from the centre and raises it by 120. On a 1080×1920 canvas, viewport (0.25,
				// 0.5) gives (-270, 120). The local z is then forced to 200.
				RectTransform canvasRectTransform = GameState.Instance.gameUI.GetComponent<Canvas> ().GetComponent<RectTransform> ();
				Vector2 viewportPosition = GameState.Instance.mainCamera.GetComponent<Camera> ().WorldToViewportPoint (path[GameState.currentPathButton].transform.position);
				Vector2 bubblePos = new Vector2(viewportPosition.x * canvasRectTransform.sizeDelta.x - canvasRectTransform.sizeDelta.x * 0.5f, viewportPosition.y * canvasRectTransform.sizeDelta.y - canvasRectTransform.sizeDelta.y * 0.5f + 120);
				chestInfoUI.GetComponent<RectTransform>().anchoredPosition = bubblePos;
				chestInfoUI.GetComponent<RectTransform> ().localPosition = new Vector3(chestInfoUI.GetComponent<RectTransform> ().localPosition.x,chestInfoUI.GetComponent<RectTransform> ().localPosition.y, 200);
			}
			else
			{
				chestInfoUI.SetActive (false);
			}
		}

		// The star chest UI is updated here only at the full 12 stars and while no star animation
		// is running, so the animation's own holder switching is not overwritten.
		if (GameState.starsCount == 12 && !starCoroutineRunning)
		{
			TimeSpan starChestDif = GameState.Instance.timeOfStarsChest - DateTime.UtcNow;
			if (starChestDif.TotalSeconds > 0)
			{
				string starTimerText = string.Empty;
				// TimeSpan.Hours is the hours component. Under one hour the text is minutes and
				// padded seconds, for example "7m 05s"; otherwise it is hours and padded minutes,
				// for example "2h 03m".
				if (starChestDif.Hours < 1)
				{
					starTimerText = string.Format ("{0}m {1:D2}s", starChestDif.Minutes, starChestDif.Seconds);
				}
				else
				{
					starTimerText = string.Format ("{0}h {1:D2}m", starChestDif.Hours, starChestDif.Minutes);
				}
				chestStarsTimerText.text = starTimerText;
				// The price is one gem per started ten minutes: 25 minutes left gives ceil(2.5) =
				// 3.
				chestStarsGemCountText.text = "Open " + Mathf.CeilToInt ((float)starChestDif.TotalMinutes/10);
				chestStarsProgressHolder.SetActive (false);
				chestStarsTimerHolder.SetActive (true);
				chestStarsReadyHolder.SetActive (false);
			}
			else
			{
				// The chest model is created only once while the chest is ready, using the prefab
				// "Chest0" followed by starChestType + 1. All its children go to the UI layer so
				// the UI camera renders them.
				if (chestStarModel == null)
				{
					chestStarModel = Instantiate (Resources.Load (GameState.prefabsPath + "Chest0" + (GameState.starChestType + 1)), Vector3.zero, Quaternion.identity) as GameObject;
					chestStarModel.transform.SetParent (chestStarChestHolder.transform, false);

					foreach(Transform trans in chestStarModel.GetComponentsInChildren<Transform>(true))
					{
						trans.gameObject.layer = LayerMask.NameToLayer("UI");
					}
				}
				chestStarsProgressHolder.SetActive (false);
				chestStarsTimerHolder.SetActive (false);
				chestStarsReadyHolder.SetActive (true);
			}
		}

		// The free chest timer uses the same formatting as the star chest timer, but it has no gem
		// price and no model handling here.
		TimeSpan freeChestDif = GameState.Instance.timeOfAdsChest - DateTime.UtcNow;
		if (freeChestDif.TotalSeconds > 0)
		{
			string freeTimerText = string.Empty;
			if (freeChestDif.Hours < 1)
			{
				freeTimerText = string.Format ("{0}m {1:D2}s", freeChestDif.Minutes, freeChestDif.Seconds);
			}
			else
			{
				freeTimerText = string.Format ("{0}h {1:D2}m", freeChestDif.Hours, freeChestDif.Minutes);
			}
			chestFreeTimerText.text = freeTimerText;
			chestFreeTimerHolder.SetActive (true);
			chestFreeReadyHolder.SetActive (false);
		} else
		{
			chestFreeTimerHolder.SetActive (false);
			chestFreeReadyHolder.SetActive (true);
		}

		// A press starts a drag only when it does not begin over a UI element.
		if (Input.GetMouseButtonDown (0) && !GameState.Instance.IsPointerOverUIObject ())
		{
			draggingCamera = true;
			GameState.Instance.mainCamera.GetComponent<MainCamera> ().Drag (true);
			prevMousePos = Input.mousePosition;
			cursorPos = Vector3.zero;
			dragAmount = 0;
		}

		// On release the camera stops dragging and starts drifting. If the pointer moved 0.03
		// world units or less, the release is treated as a tap on the map.
		if (Input.GetMouseButtonUp (0) && draggingCamera)
		{
			draggingCamera = false;
			GameState.Instance.mainCamera.GetComponent<MainCamera> ().Drag (false);
			GameState.Instance.mainCamera.GetComponent<MainCamera> ().Drift ();

			if (dragAmount <= 0.03f && !GameState.Instance.IsPointerOverUIObject ())
			{
				Ray ray = GameState.Instance.mainCamera.GetComponent<Camera>().ScreenPointToRay (Input.mousePosition);
				RaycastHit hit;
				// The ray reaches 100 units and only considers colliders on levelsLayerMask.
				if (Physics.Raycast (ray, out hit, 100, (int) levelsLayerMask))
				{
					if (hit.transform.gameObject.GetComponent<MapLevel> () != null)
					{
						MapLevel mapLevel = hit.transform.gameObject.GetComponent<MapLevel> ();
						if (mapLevel.isChest)
						{
							// A chest responds only when it is the current position, no unlock
							// animation is running and it has not been opened yet. If its timer
							// has expired it opens at once in chest mode 0; otherwise the info
							// panel shows the remaining time.
							if (mapLevel.active && !unlockTrackCoroutineRunning && !GameState.pathChestOpened)
							{
								if ((GameState.Instance.timeOfMainChest - DateTime.UtcNow).TotalSeconds <= 0)
								{
									// Inside this branch pathChestOpened is false, so the second
									// argument evaluates to false.
									TrackManager.Instance.DownloadNewPack (GameState.Instance.gameUI.UIEditorMenu.GetComponent<UIEditorMenu>().downloadInfoText,  GameState.currentPathButton % 6 == 5 && TrackManager.Instance.GetLockedInGameTrackCount () == 0 && GameState.pathChestOpened);
									OpenChest (mapLevel.chestType, 0);
								}
								else
								{
									GameState.Instance.gameUI.UIChestInfo.GetComponent<UIChestInfo> ().Show (mapLevel.chestType, 0, GameState.Instance.timeOfMainChest);
								}
							}
							else if (!mapLevel.unlocked)
							{
								GameState.Instance.gameUI.ShowDialogue ("Chest Locked!", "Finish previous courses to unlock this chest!");
							}
						}
						else
						{
							int trackId = mapLevel.levelId;
							if (TrackManager.Instance.GetInGameTrackWithId (trackId) != null)
							{
								TrackManager.Track track = TrackManager.Instance.GetInGameTrackWithId (trackId);
								if (track.unlocked)
								{
									TrackManager.Instance.TrackSelected (trackId);
								}
								else
								{
									GameState.Instance.gameUI.ShowDialogue ("Course Locked!", "Finish previous course first to unlock this course!");
								}
							}
						}
					}
				}
			}
		}

		// Both pointer positions are projected onto the ground plane, and the camera moves by prev
		// − cur. The content therefore follows the finger, and only the z part of that move is
		// applied.
		if (Input.GetMouseButton (0))
		{
			if (draggingCamera)
			{
				Vector3 cur = Vector3.zero;
				Vector3 prev = Vector3.zero;
				Ray ray = GameState.Instance.mainCamera.ScreenPointToRay(Input.mousePosition);
				Plane plane = new Plane(Vector3.up, Vector3.zero);
				float distance; 
				if (plane.Raycast(ray, out distance))
				{
					cur = ray.GetPoint(distance);
				}
				ray = GameState.Instance.mainCamera.GetComponent<Camera>().ScreenPointToRay(prevMousePos);
				if (plane.Raycast(ray, out distance))
				{
					prev = ray.GetPoint(distance);
				}
				cursorPos = -(cur - prev);
				dragAmount += Mathf.Abs (cursorPos.magnitude);
				GameState.Instance.mainCamera.GetComponent<MainCamera> ().Move (new Vector3 (0, 0,cursorPos.z));
				prevMousePos = Input.mousePosition;
			}
		}
		else if (cursorPos.magnitude != 0)
		{
			// After release the delta shrinks by 10% each frame and is cut to zero below 0.01; a
			// delta of 1 reaches zero after 44 frames.
			cursorPos *= 0.9f;
			if (Mathf.Abs (cursorPos.magnitude) < 0.01f)
			{
				cursorPos = Vector3.zero;
			}
		}
	}

	/// <summary>
	/// Hands the chest to the UIOpenChest screen and switches to that state. Types 0, 1 and 2 give
	/// 3, 5 and 7 items, and any other type gives 0. The callers use chest mode 0 for the path
	/// chest and 1 for the star chest.
	/// </summary>
	public void OpenChest(int _type, int _chestMode)
	{
		GameState.Instance.gameUI.UIOpenChest.GetComponent<UIOpenChest> ().chestType = _type;
		int itemsCount = 0;
		if (_type == 0)
		{
			itemsCount = 3;
		}
		if (_type == 1)
		{
			itemsCount = 5;
		}
		if (_type == 2)
		{
			itemsCount = 7;
		}
		GameState.Instance.gameUI.UIOpenChest.GetComponent<UIOpenChest> ().itemsCount = itemsCount;
		GameState.Instance.gameUI.UIOpenChest.GetComponent<UIOpenChest> ().chestMode = _chestMode;
		GameState.Instance.gameUI.ChangeState (gameState.OpenChest);	
	}

	/// <summary>
	/// Marks the current path button as passed and sets newTrackUnlocked, so that the Init run
	/// after the rebuild takes the unlock branch and advances to the next button. Nothing happens
	/// if currentPathButton is past the end of path.
	/// </summary>
	public void ChestOpened()
	{
		if (GameState.currentPathButton < path.Count)
		{
			MapLevel mapLevel = path [GameState.currentPathButton].GetComponent<MapLevel> ();
			mapLevel.unlocked = true;
			mapLevel.active = false;
			GameState.Instance.newTrackUnlocked = true;
			RebuildPath ();
			Init ();
		}
	}

	/// <summary>
	/// Opens the tournament only when GetTournamentInfo returns a positive value; otherwise it
	/// shows a no-connection dialogue.
	/// </summary>
	public void ButtonTournament()
	{
		if (TrackManager.Instance.GetTournamentInfo () > 0)
		{
			GameState.Instance.gameUI.ChangeState (gameState.Tournament);
		}
		else
		{
			GameState.Instance.gameUI.ShowDialogue ("No connection!", "Connect to the internet and try again!");
		}
	}

	void OnEnable()
	{
		UIWhatsNew.SetActive (false);
		// A player still named "None" is sent to name entry first, and What's New is not shown in
		// that case.
		if (GameState.Instance.playerName.Equals ("None"))
		{
			GameState.Instance.gameUI.ChangeState (gameState.ChangePlayerName);	
		}
		else
		{
			if (GameState.Instance.showWhatsNew)
			{
				UIWhatsNew.SetActive (true);
				// The flag is cleared as soon as the dialogue is shown, so it appears once.
				GameState.Instance.showWhatsNew = false;
				UIWhatsNewDialogue.transform.localScale = Vector3.one;
				StartCoroutine (GameState.Instance.EaseIn (UIWhatsNewDialogue, 0.3f));
				GameState.Instance.gameUI.PlayDialogueSfx (true);
			}
		}
		CheckGoodOrBadLevel ();
		TrackManager.Instance.GetNewTournament ();
	}

	/// <summary>
	/// Debug action: adds 2 gems right away and plays the gem reward animation.
	/// </summary>
	public void GemDebugButton()
	{
		GameState.gemsCount += 2;
		StartCoroutine (GemCoroutine (2));
	}

	/// <summary>
	/// Plays the gem reward animation on this timeline: a 0.1 s delay, then a 0.5 s pop from scale
	/// 0 to 1 ending at 0.6 s, then a hold until 1.1 s. The X move, Y move and shrink to 0.3 are
	/// all placed at 1.1 s, so they run together until 1.4 s. The UIInfo counter is refreshed only
	/// after that, when the gem reaches its icon.
	/// </summary>
	IEnumerator GemCoroutine(int _count)
	{
		gemCountText.text = "+" + _count;
		gemHolder.SetActive (true);
		SoundManager.Instance.PlayClipAtPoint (SoundManager.Instance.uiRewardGem, Vector3.zero, sfxCategory.UI, sfxPriority.High);
		Sequence mySequence = DOTween.Sequence();
		gemHolder.transform.localPosition = Vector3.zero;
		gemHolder.transform.localScale = Vector3.zero;
		float gemScale = 1f;
		mySequence.PrependInterval (0.1f);
		mySequence.Append (gemHolder.transform.DOScale (gemScale, 0.5f).SetEase (Ease.OutElastic, 1f, 0f));
		mySequence.AppendInterval (0.5f);
		float moveDuration = 0.3f;
		mySequence.Append (gemHolder.transform.DOMoveX (GameState.Instance.gameUI.UIInfo.GetComponent<UIInfo>().gemImage.transform.position.x, moveDuration).SetEase (Ease.InCubic));
		mySequence.Insert (1.1f, gemHolder.transform.DOMoveY (GameState.Instance.gameUI.UIInfo.GetComponent<UIInfo>().gemImage.transform.position.y, moveDuration));
		mySequence.Insert (1.1f, gemHolder.transform.DOScale (gemScale * 0.3f, moveDuration).SetEase (Ease.OutCubic));
		yield return mySequence.WaitForCompletion ();
		gemHolder.SetActive (false);
		GameState.Instance.gameUI.UIInfo.GetComponent<UIInfo>().Refresh ();
		yield return null;
	}

	/// <summary>
	/// Debug action: adds 3 stars capped at 12. Reaching 12 from below starts the star chest
	/// countdown: 60, 120 or 240 minutes for types 0, 1 and 2, and 180 for any other type. The end
	/// time is saved under "unbiasedstar".
	/// </summary>
	public void StarDebugButton()
	{
		int prevStarCount = GameState.starsCount;
		GameState.starsCount += 3;
		GameState.starsCount = Mathf.Min(12, GameState.starsCount);
		if (prevStarCount < 12 && GameState.starsCount == 12)
		{
			int duration = 180;
			int chestType = GameState.starChestType;
			if (chestType == 0)
			{
				duration = 60;
			}
			if (chestType == 1)
			{
				duration = 120;
			}
			if (chestType == 2)
			{
				duration = 240;
			}
			GameState.Instance.timeOfStarsChest = DateTime.UtcNow.AddMinutes (duration);
			GameState.Instance.WriteTimestamp ("unbiasedstar", GameState.Instance.timeOfStarsChest);
		}
		StartCoroutine (StarCoroutine (3));
	}

	/// <summary>
	/// Debug action: sets the free chest end time to now, so the chest becomes ready on the next
	/// Update.
	/// </summary>
	public void FreeChestDebugButton()
	{
		GameState.Instance.timeOfAdsChest = DateTime.UtcNow;
		GameState.Instance.WriteTimestamp ("unbiasedads", GameState.Instance.timeOfAdsChest);
	}

	/// <summary>
	/// Same animation shape as GemCoroutine but with a 0.3 s hold, so the moves begin at 0.9 s, and
	/// the star flies to the star chest icon. Afterwards it shows either the countdown (at 12) or
	/// the progress fill; for example, 9 stars gives "9/12" and 0.75.
	/// </summary>
	IEnumerator StarCoroutine(int _count)
	{
		starCoroutineRunning = true;
		starCountText.text = "+" + _count;
		starHolder.SetActive (true);
		SoundManager.Instance.PlayClipAtPoint (SoundManager.Instance.uiRewardStar, Vector3.zero, sfxCategory.UI, sfxPriority.High);
		Sequence mySequence = DOTween.Sequence();
		starHolder.transform.localPosition = Vector3.zero;
		starHolder.transform.localScale = Vector3.zero;
		float starScale = 1f;
		mySequence.PrependInterval (0.1f);
		mySequence.Append (starHolder.transform.DOScale (starScale, 0.5f).SetEase (Ease.OutElastic, 1f, 0f));
		mySequence.AppendInterval (0.3f);
		float moveDuration = 0.3f;
		mySequence.Append (starHolder.transform.DOMoveX (chestStarsStarImage.transform.position.x, moveDuration).SetEase (Ease.InSine));
		mySequence.Insert (0.9f, starHolder.transform.DOMoveY (chestStarsStarImage.transform.position.y, moveDuration));
		mySequence.Insert (0.9f, starHolder.transform.DOScale (starScale * 0.3f, moveDuration).SetEase (Ease.OutCubic));
		yield return mySequence.WaitForCompletion ();
		starHolder.SetActive (false);
		if (GameState.starsCount == 12)
		{
			chestStarsProgressHolder.SetActive (false);
			chestStarsTimerHolder.SetActive (true);
			chestStarsReadyHolder.SetActive (false);
			// The flag is cleared before the one-second wait so that Update can resume the
			// countdown text during that wait. After the wait, a notification is scheduled for the
			// minutes remaining.
			starCoroutineRunning = false;
			yield return new WaitForSeconds (1);
			GameState.Instance.SetChestNotification ((float)(GameState.Instance.timeOfStarsChest - DateTime.UtcNow).TotalMinutes);
		}
		else
		{
			chestStarsProgressHolder.SetActive (true);
			chestStarsTimerHolder.SetActive (false);
			chestStarsReadyHolder.SetActive (false);
			chestStarsStarsCount.text = GameState.starsCount + "/12";
			chestStarsProgressFill.fillAmount = GameState.starsCount / 12f;
		}
		yield return null;
		starCoroutineRunning = false;
	}

	/// <summary>
	/// The star chest opens in chest mode 1 once 12 stars are collected and the timer has run out.
	/// With 12 stars and time left it shows the info panel; with fewer stars it explains the goal.
	/// </summary>
	public void StarChestButton()
	{
		TimeSpan dif = GameState.Instance.timeOfStarsChest - DateTime.UtcNow;
		if (GameState.starsCount == 12)
		{
			if (dif.TotalSeconds <= 0)
			{
				OpenChest (GameState.starChestType, 1);
			}
			else
			{
				GameState.Instance.gameUI.UIChestInfo.GetComponent<UIChestInfo> ().Show (GameState.starChestType, 1, GameState.Instance.timeOfStarsChest);
			}
		}
		else
		{
			GameState.Instance.gameUI.ShowDialogue ("Star Chest", "Collect twelve stars to unlock this chest! Get stars by completing course goals.");
		}
	}

	/// <summary>
	/// A ready free chest opens the info panel in chest mode 2 rather than opening directly. While
	/// the timer runs, only a dialogue is shown.
	/// </summary>
	public void FreeChestButton()
	{
		TimeSpan dif = GameState.Instance.timeOfAdsChest - DateTime.UtcNow;
		if (dif.TotalSeconds <= 0)
		{
			GameState.Instance.gameUI.UIChestInfo.GetComponent<UIChestInfo> ().Show (GameState.adsChestType, 2, GameState.Instance.timeOfAdsChest);
		}
		else
		{
			GameState.Instance.gameUI.ShowDialogue ("Free Chest", "Collect your Free Chest every 4 hours!");
		}
	}

	/// <summary>
	/// Refreshes the whole map each time it is shown. The order of steps matters:
	/// RecheckUnlockedButtons may move currentPathButton, InitPath then redraws from that value,
	/// and the unlock branch afterwards advances from it again through UnlockTrack.
	/// </summary>
	public void Init()
	{
		starCoroutineRunning = false;
		playerNameText.text = GameState.Instance.playerName.ToString();
		int newTrackCount = TrackManager.Instance.GetLockedInGameTrackCount ();
		// A new pack is requested when the current position is an opened chest at a chest index
		// (index % 6 == 5) and no locked tracks remain, or when there are no tracks at all. Only
		// the first case passes true.
		if (GameState.currentPathButton % 6 == 5 && newTrackCount == 0 && GameState.pathChestOpened || TrackManager.Instance.inGameTracks.Count == 0)
		{
			TrackManager.Instance.DownloadNewPack (GameState.Instance.gameUI.UIEditorMenu.GetComponent<UIEditorMenu>().downloadInfoText, GameState.currentPathButton % 6 == 5 && newTrackCount == 0 && GameState.pathChestOpened);
		}

		foreach (GameObject item in debugButtons)
		{
			item.SetActive (GameState.debugOn);
		}
		// The outfits alert shows when any one token count has reached 10.
		outfitsAlertImage.SetActive (GameState.commonTokenCount >= 10 || GameState.rareTokenCount >= 10 || GameState.epicTokenCount >= 10);
		if (showGemAnim > 0)
		{
			// Pending reward gems are added to the balance here, just before their animation
			// plays.
			GameState.gemsCount += showGemAnim;
			StartCoroutine (GemCoroutine (showGemAnim)); 
			showGemAnim = 0;
		}
		else
		{
			gemHolder.SetActive (false);
		}
		starHolder.SetActive (false);
		map.SetActive (true);
		// The ambient sounds are collected again, including inactive ones, so that OnDisable
		// switches off exactly the set switched on here.
		ambientObjects.Clear ();
		AmbientSfx[] ambientObjectsInTrack = map.GetComponentsInChildren<AmbientSfx> (true);
		foreach (AmbientSfx item in ambientObjectsInTrack)
		{
			ambientObjects.Add (item);
			item.SendMessage ("EnableSfx", true, SendMessageOptions.DontRequireReceiver);
		}
		// Only a gain of 1 to 3 stars is animated. A larger gain skips both the animation and the
		// holder refresh in the else branch, and lastStarsCount still moves up to the new total.
		if (lastStarsCount < GameState.starsCount)
		{
			int newStarCount = GameState.starsCount - lastStarsCount;
			if (newStarCount > 0 && newStarCount <= 3)
			{
				StartCoroutine (StarCoroutine (newStarCount));
			}
		}
		else
		{
			if (GameState.starsCount == 12)
			{
				chestStarsProgressHolder.SetActive (false);
				chestStarsTimerHolder.SetActive (true);
				chestStarsReadyHolder.SetActive (false);
			}
			else
			{
				chestStarsProgressHolder.SetActive (true);
				chestStarsTimerHolder.SetActive (false);
				chestStarsReadyHolder.SetActive (false);
				chestStarsStarsCount.text = GameState.starsCount + "/12";
				chestStarsProgressFill.fillAmount = GameState.starsCount / 12f;
			}
			if (chestStarModel != null)
			{
				GameObject.DestroyImmediate (chestStarModel);
			}
			// The star chest model is replaced on every refresh so that it matches the current
			// starChestType.
			chestStarModel = Instantiate (Resources.Load (GameState.prefabsPath + "Chest0" + (GameState.starChestType + 1)), Vector3.zero, Quaternion.identity) as GameObject;
			chestStarModel.transform.SetParent (chestStarChestHolder.transform, false);

			foreach(Transform trans in chestStarModel.GetComponentsInChildren<Transform>(true))
			{
				trans.gameObject.layer = LayerMask.NameToLayer("UI");
			}
		}

		lastStarsCount = GameState.starsCount;
		if (chestFreeModel != null)
		{
			GameObject.DestroyImmediate (chestFreeModel);
		}
		chestFreeModel = Instantiate (Resources.Load (GameState.prefabsPath + "Chest0" + (GameState.adsChestType + 1)), Vector3.zero, Quaternion.identity) as GameObject;
		chestFreeModel.transform.SetParent (chestFreeChestHolder.transform, false);

		foreach(Transform trans in chestFreeModel.GetComponentsInChildren<Transform>(true))
		{
			trans.gameObject.layer = LayerMask.NameToLayer("UI");
		}

		// Moves the shared ball into the map's holder as a frozen, UI-layer figure at 400 times
		// scale, so the UI camera can show it.
		GameState.Instance.ball.SetActive (true);
		GameState.Instance.ResetCharacter (true);
		GameState.Instance.ball.transform.SetParent (bunnyHolder.transform, false);
		GameState.Instance.ball.GetComponent<Ball> ().EquipCurrentCostume ();
		GameState.Instance.ball.GetComponent<Rigidbody> ().constraints = RigidbodyConstraints.FreezeAll;
		foreach(Transform trans in GameState.Instance.ball.GetComponentsInChildren<Transform>(true))
		{
			trans.gameObject.layer = LayerMask.NameToLayer("UI");
		}
		GameState.Instance.ball.transform.localScale = Vector3.one * 400;
		GameState.Instance.ball.transform.localPosition = Vector3.zero;
		// The recheck is skipped while a new unlock is pending, so that it does not move
		// currentPathButton before the unlock branch below runs.
		if (!GameState.Instance.newTrackUnlocked)
		{
			RecheckUnlockedButtons ();
		}
		InitPath ();
		// Any unlock animation still running from an earlier Init is stopped and its flag reset,
		// so that only one can advance currentPathButton.
		if (unlockTrackCoroutine != null)
		{
			StopCoroutine (unlockTrackCoroutine);
			unlockTrackCoroutine = null;
			unlockTrackCoroutineRunning = false;
		}
		if (GameState.Instance.newTrackUnlocked || GameState.Instance.newChestUnlocked)
		{		
			GameState.Instance.newTrackUnlocked = false;
			GameState.Instance.newChestUnlocked = false;
			if (GameState.currentPathButton >= 0 && GameState.currentPathButton < path.Count)
			{
				// Leaving the current chest marks it opened before moving on.
				if (path [GameState.currentPathButton].GetComponent<MapLevel> ().isChest)
				{
					path [GameState.currentPathButton].GetComponent<MapLevel> ().SetChestOpened (true);
				}
			}
			MapLevel nextTrackButton = GetNextPathButton(GameState.currentPathButton);
			if (nextTrackButton != null)
			{				
				// The next button is a chest: it is unlocked and activated, and its countdown is
				// set to 60, 120 or 240 minutes for types 0, 1 and 2, or 120 for any other type.
				// The time is saved under "unbiasedmain", pathChestOpened is reset, and the state
				// is saved.
				if (nextTrackButton.isChest)
				{
					nextTrackButton.unlocked = true;
					nextTrackButton.active = true;
					nextTrackButton.ActivateChest (chestTimerText, chestGemsText);
					unlockTrackCoroutine = StartCoroutine (UnlockTrack ());
					int duration = 120;
					int chestType = nextTrackButton.chestType;
					if (chestType == 0)
					{
						duration = 60;
					}
					if (chestType == 1)
					{
						duration = 120;
					}
					if (chestType == 2)
					{
						duration = 240;
					}
					GameState.Instance.timeOfMainChest = DateTime.UtcNow.AddMinutes (duration);
					GameState.Instance.WriteTimestamp ("unbiasedmain", GameState.Instance.timeOfMainChest);
					GameState.pathChestOpened = false;
					GameState.Instance.SaveBase ();
				}
				else
				{
					// The next button is a track: it is unlocked on both the button and the track
					// data before the save. Buttons whose id is not found are left locked.
					TrackManager.Track trackUnlocked = TrackManager.Instance.GetInGameTrackWithId(nextTrackButton.levelId);
					if (trackUnlocked != null)
					{
						nextTrackButton.unlocked = true;
						nextTrackButton.active = true;
						trackUnlocked.unlocked = true;
						GameState.Instance.SaveBase ();
						unlockTrackCoroutine = StartCoroutine (UnlockTrack ());
					}
				}
			}
		}
		// The total shows completed goals out of three per track; for example, 10 tracks gives
		// "/30".
		starsText.text = TrackManager.Instance.CompletedGoalsCount ().ToString() + "/" + (TrackManager.Instance.inGameTracks.Count * 3).ToString();
	}

	/// <summary>
	/// Hides the test level prompt and then decides again, in a coroutine, whether to show it.
	/// </summary>
	public void CheckGoodOrBadLevel()
	{
		GoodOrBad.SetActive (false);
		StartCoroutine (GetNewTestLevelCoroutine ());
	}

	IEnumerator GetNewTestLevelCoroutine()
	{
		// The prompt appears only past path index 3 and when a test level exists. A new test id is
		// shown after one real-time second with sound and an ease-in; an id already seen is shown
		// at once at full scale.
		int testId = TrackManager.Instance.GetTestLevelId ();
		if (testId > -1 && GameState.currentPathButton > 3)
		{	
			if (TrackManager.Instance.currentTestId != testId)
			{
				TrackManager.Instance.currentTestId = testId;
				yield return new WaitForSecondsRealtime (1);
				GoodOrBad.SetActive (true);
				GameState.Instance.gameUI.PlayDialogueSfx (true);
				yield return StartCoroutine (GameState.Instance.EaseIn (GoodOrBad, 0.3f));
				GoodOrBad.transform.localScale = Vector3.one;
			}
			else
			{
				GoodOrBad.transform.localScale = Vector3.one;
				GoodOrBad.SetActive (true);
			}
		}
		else
		{
			GoodOrBad.SetActive (false);
		}
	}

	/// <summary>
	/// Rebuilds unlock flags from currentPathButton. Chests only get their flags here, and InitPath
	/// draws them later. When the current chest has already been opened, the first locked track
	/// after it is unlocked and becomes the new currentPathButton. The flag survives
	/// already-unlocked tracks until that first locked one.
	/// </summary>
	private void RecheckUnlockedButtons()
	{
		bool chestPrevious = false;
		for (int i = 0; i < path.Count; i++)
		{
			MapLevel mapLevel = path [i].GetComponent<MapLevel> ();
			if (mapLevel.isChest)
			{
				mapLevel.unlocked = i <= GameState.currentPathButton;
				mapLevel.active = i == GameState.currentPathButton;
				if (mapLevel.active && mapLevel.unlocked && GameState.pathChestOpened)
				{
					chestPrevious = true;
				}
			}
			else if (chestPrevious && !mapLevel.unlocked)
			{
				TrackManager.Track trackUnlocked = TrackManager.Instance.GetInGameTrackWithId(mapLevel.levelId);
				if (trackUnlocked != null)
				{
					trackUnlocked.unlocked = true;
					mapLevel.unlocked = true;
					mapLevel.active = true;
					GameState.currentPathButton = i;
					mapLevel.SetUnlockedAndActive (true, true);
				}	
				else
				{
					mapLevel.SetUnlockedAndActive ((i <= GameState.currentPathButton), i == GameState.currentPathButton);
				}
				chestPrevious = false;
			}
			else
			{
				mapLevel.SetUnlockedAndActive ((i <= GameState.currentPathButton), i == GameState.currentPathButton);
			}
		}
	}

	/// <summary>
	/// Jumps the camera to the current button's z, matching the z that AddButtonToPath gives that
	/// index.
	/// </summary>
	public void InitPlayerOnMap()
	{
		GameState.Instance.mainCamera.GetComponent<MainCamera> ().MoveTo (new Vector3(camXoffset, 0, GameState.currentPathButton * GameState.Instance.mapTrackPadding), true);
	}
		
	/// <summary>
	/// Advances currentPathButton by one, then lights the dots leading to the new button over
	/// dotsCount / 5 seconds of unscaled time, so the animation still runs when timeScale is 0.
	/// Init stops it if Init runs again before it finishes.
	/// </summary>
	public IEnumerator UnlockTrack()
	{
		unlockTrackCoroutineRunning = true;
		float startTime = Time.unscaledTime;
		MapLevel nextTrackButton = GetNextPathButton(GameState.currentPathButton);
		if (!nextTrackButton.isChest)
		{
			chestInfoUI.SetActive (false);
		}
		if (nextTrackButton == null)
		{
			yield break;
		}
		GameState.currentPathButton++;	
		int dotsCount = nextTrackButton.dots.Length;
		float _duration = 1f * (dotsCount / 5f);
		if (!nextTrackButton.isChest)
		{
			SoundManager.Instance.PlayClipAtPoint (SoundManager.Instance.uiLevelUnlockBasic, Vector3.zero, sfxCategory.UI, sfxPriority.High);
		}
		else
		{
			SoundManager.Instance.PlayClipAtPoint (SoundManager.Instance.uiLevelUnlockChest, Vector3.zero, sfxCategory.UI, sfxPriority.High);
		}
		while(Time.unscaledTime - startTime < _duration)
		{
			float t = Mathf.Clamp01((Time.unscaledTime - startTime) / _duration);
			// The count of lit dots is ceil(t × dotsCount); with 4 dots at t = 0.3, this gives
			// ceil(1.2) = 2.
			int dotsUnlocked = Mathf.CeilToInt(t / (1f / dotsCount));
			for (int i = 0; i < dotsCount; i++)
			{
				nextTrackButton.SetDotUnlocked (i, i < dotsUnlocked);
			}
			yield return null;
		}
		// A newly reached chest gets the countdown bubble, placed with the same canvas mapping
		// Update uses.
		if (nextTrackButton.isChest)
		{
			RectTransform canvasRectTransform = GameState.Instance.gameUI.GetComponent<Canvas> ().GetComponent<RectTransform> ();
			Vector2 viewportPosition = GameState.Instance.mainCamera.GetComponent<Camera> ().WorldToViewportPoint (path[GameState.currentPathButton].transform.position);
			Vector2 bubblePos = new Vector2(viewportPosition.x * canvasRectTransform.sizeDelta.x - canvasRectTransform.sizeDelta.x * 0.5f, viewportPosition.y * canvasRectTransform.sizeDelta.y - canvasRectTransform.sizeDelta.y * 0.5f + 120);
			chestInfoUI.GetComponent<RectTransform>().anchoredPosition = bubblePos;
			chestInfoUI.GetComponent<RectTransform> ().localPosition = new Vector3(chestInfoUI.GetComponent<RectTransform> ().localPosition.x, chestInfoUI.GetComponent<RectTransform> ().localPosition.y, 200);

			chestInfoUI.SetActive (true);
		}
		InitPath ();
		unlockTrackCoroutineRunning = false;
		// Reaching a chest schedules its notification after one second. Reaching a track past
		// index 14 whose index modulo 6 is 3 (15, 21, 27 and so on) requests a store review, but
		// not in debug builds.
		if (nextTrackButton.isChest)
		{
			yield return new WaitForSeconds (1);
			GameState.Instance.SetChestNotification ((float)(GameState.Instance.timeOfMainChest - DateTime.UtcNow).TotalMinutes);
		}
		else if (GameState.currentPathButton > 14 && GameState.currentPathButton % 6 == 3 && !Debug.isDebugBuild)
		{
			NativeReviewRequest.RequestReview ();
		}
		yield return null;
	}

	/// <summary>
	/// Returns the button after the given index, or null at the end of path.
	/// </summary>
	public MapLevel GetNextPathButton(int _pathButtonIndex)
	{
		if (_pathButtonIndex + 1 < path.Count)
		{
			return path[_pathButtonIndex + 1].GetComponent<MapLevel>();
		}
		return null;
	}

	/// <summary>
	/// Returns the button after the first entry with this levelId. Chests carry -1, so -1 matches
	/// the first chest.
	/// </summary>
	public MapLevel GetNextPathButtonForTrack(int _trackId)
	{
		for (int i = 0; i < path.Count; i++)
		{
			if (path [i].GetComponent<MapLevel> ().levelId == _trackId)
			{
				if (i + 1 < path.Count)
				{
					return path[i + 1].GetComponent<MapLevel>();
				}
				else
				{
					return null;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the path index of the first entry with this levelId, or -1 when none matches; a -1
	/// argument finds the first chest.
	/// </summary>
	public int GetPathIndexForTrack(int _trackId)
	{
		for (int i = 0; i < path.Count; i++)
		{
			if (path [i].GetComponent<MapLevel> ().levelId == _trackId)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Destroyed sound components and a destroyed map are skipped.
	/// </summary>
	void OnDisable()
	{
		foreach (AmbientSfx item in ambientObjects)
		{
			if (item != null)
			{
				item.SendMessage ("EnableSfx", false, SendMessageOptions.DontRequireReceiver);
			}
		}
		if (map != null)
		{
			map.SetActive (false);
		}
	}

	/// <summary>
	/// Expects the current path button to be a chest and opens its info panel in chest mode 0.
	/// </summary>
	public void UnlockChestNowButton()
	{
		GameState.Instance.gameUI.UIChestInfo.GetComponent<UIChestInfo> ().Show (path [GameState.currentPathButton].GetComponent<MapLevel> ().chestType, 0, GameState.Instance.timeOfMainChest);
	}

	/// <summary>
	/// Starts the current test level, storing its id as currentTestId so the prompt will not
	/// animate again for the same id.
	/// </summary>
	public void GoodOrBadButton()
	{
		int testId = TrackManager.Instance.GetTestLevelId ();
		if (testId > -1)
		{
			TrackManager.Instance.currentTestId = testId;
			TrackManager.Instance.TrackSelected (testId, true, false, levelType.Downloaded, true, false);
		}
	}
		
	/// <summary>
	/// With no tournament id yet (0 or less), it only starts downloading the tournament info;
	/// otherwise it opens the tournament screen.
	/// </summary>
	public void TournamentButton()
	{
		if (GameState.currentTournamentId <= 0)
		{
			TrackManager.Instance.DownloadTournamentInfo (null);
		}
		else
		{
			GameState.Instance.gameUI.ChangeState (gameState.Tournament);
		}
	}

	public void NameChanged()
	{
		playerNameText.text = GameState.Instance.playerName.ToString();
	}
}
