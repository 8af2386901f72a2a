using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene singleton holding the player's progress and the round in play: saving and loading,
/// round resets, finishing a course, chest loot, purchases and the player name.
/// </summary>
public class GameState : MonoBehaviour
{
	public static GameState Instance { get; private set; }

	public static string persistentDataPath;
	public static float screenScale = 1f;
	public static bool landscape;
	public static float minScreenLength = 1080f;
	public static gameState currentGameState;

	public static int currentPathButton;
	public static bool pathChestOpened;
	public static int starsCount;
	public static int gemsCount;
	public static int commonTokenCount, rareTokenCount, epicTokenCount;
	public static int starChestType, adsChestType;
	public static int expCount;
	public static int coinsBuffer;

	public static int currentTournamentId;
	public static string tournamentSecret = string.Empty;
	public static bool tournamentPrizeClaimed;
	public static int currentTournamentPosition;
	public static float currentTournamentTime = float.MaxValue;
	public static DateTime currentTournamentEnd = DateTime.MinValue;

	public const int editorVersion = 8;
	public static bool debugOn;
	public static bool postProcessOn = true;

	public static string prefabsPath = "Prefabs/";
	// Indexed by pieceTab and by pieceType; both track tabs share one folder.
	public static string[] prefabsPiecesPath = { "Prefabs/Pieces/Track/", "Prefabs/Pieces/Track/", "Prefabs/Pieces/Obstacles/", "Prefabs/Pieces/Decorations/" };
	public static string charactersPath = "Characters/";
	public static string texturesPath = "Textures/";
	public static string UITexturesPath = "UITextures/";
	public static BuildingPieces buildingPieces;

	/// <summary>
	/// One editor-menu entry. A class, so edits through GetEditorTrackInfo reach the list.
	/// </summary>
	[Serializable]
	public class LevelInfo
	{
		public levelType type;
		public string levelCode;
		public int fileId;
		public string levelName;
		public int levelMode;
	}

	[Serializable]
	class LevelList
	{
		public List<LevelInfo> levels = new List<LevelInfo>();
	}

	public GameUI gameUI;
	public Camera mainCamera;
	public GameObject ball;
	// Ghosts are made at run time (UITournament), so the scene holds none.
	[NonSerialized] public GameObject[] replayBall = new GameObject[3];
	public FloorAO floor;
	public GameObject mainMenuScene;
	public DustCloud dustCloud;
	public float mapTrackPadding = 2f;
	public float ballPowerScale = 1f;

	public Costumes costumes;
	public List<LevelInfo> editorLevels = new List<LevelInfo>();

	public string playerName = "None";
	public int playerId;
	public string playerSecret = string.Empty;

	public float sfxVolume = 1f, voxVolume = 1f, bgmVolume = 1f;
	public FMOD.Studio.EventInstance mixController;

	public DateTime timeOfMainChest, timeOfStarsChest, timeOfAdsChest;

	public int shotsCount;
	public float firstShotTime = float.MaxValue;
	public float replayStartTime = float.MaxValue;
	public float trackStartTime;
	public int deathsCount;
	public int wallImpactsCount;
	public float activeTime;
	public bool screenshotReady;
	[NonSerialized] public RenderTexture screenshotTexture;
	public bool triedPlaying;
	public bool editorTesting;
	public bool newTrackUnlocked, newChestUnlocked;
	public bool showWhatsNew;

	public int[] replayIndex = new int[3];
	public TrackManager.PlaythroughEvent[] currentReplayEvent = new TrackManager.PlaythroughEvent[3];
	public TrackManager.PlaythroughEvent[] nextReplayEvent = new TrackManager.PlaythroughEvent[3];

	public Vector3 lastDustCloudPos = Vector3.positiveInfinity;
	List<DustCloud> dustClouds = new List<DustCloud>();

	Vector3 ballScale;
	Dictionary<Transform, int> ballLayers = new Dictionary<Transform, int>();
	int lastScreenWidth, lastScreenHeight;

	void Awake()
	{
		Instance = this;
		persistentDataPath = Application.persistentDataPath;
		currentGameState = gameState.MainMenu;
		debugOn = false;
		coinsBuffer = 0;
		UpdateScreen();

		LoadBase();
		costumes = new Costumes();
		costumes.LoadCostumes();
		buildingPieces = new BuildingPieces();
		buildingPieces.LoadBuildingPieces();

		// The ball's play scale and layers, so ResetCharacter can undo the map and menu ornaments.
		ballScale = ball.transform.localScale;
		foreach (Transform t in ball.GetComponentsInChildren<Transform>(true))
			ballLayers[t] = t.gameObject.layer;
	}

	void Start()
	{
		// SoundManager creates its events in its own Awake, so the mixer starts here.
		mixController = FMODUnity.RuntimeManager.CreateInstance(SoundManager.Instance.mixController);
		mixController.start();
		mixController.setParameterValue("sfxVolume", sfxVolume);
		mixController.setParameterValue("voxVolume", voxVolume);
		mixController.setParameterValue("bgmVolume", bgmVolume);
		mainCamera.GetComponent<OnPrePostRender>().enabled = postProcessOn;
		StartCoroutine(FirstScreen());
	}

	// The screens switch themselves off in their Start (DisableOnStart), so the first screen waits a frame.
	IEnumerator FirstScreen()
	{
		yield return null;
		gameUI.ChangeState(gameState.MainMenu);
	}

	void Update()
	{
		if (Screen.width != lastScreenWidth || Screen.height != lastScreenHeight)
		{
			UpdateScreen();
			gameUI.UIEditor.GetComponent<UIEditor>().ArrangeTabs();
			// The editor menu's rebuild is its own OnEnable (it hides the ball), so it runs only while that menu is open.
			if (gameUI.UIEditorMenu.activeSelf)
				gameUI.UIEditorMenu.GetComponent<UIEditorMenu>().OrientationChanged();
			mainCamera.GetComponent<OnPrePostRender>().OrientationChanged();
		}
		UpdateGhosts();
	}

	void OnApplicationPause(bool _paused)
	{
		if (_paused)
			SaveBase();
	}

	void OnApplicationQuit()
	{
		SaveBase();
	}

	void UpdateScreen()
	{
		lastScreenWidth = Screen.width;
		lastScreenHeight = Screen.height;
		landscape = Screen.width > Screen.height;
		minScreenLength = Mathf.Max(1, Mathf.Min(Screen.width, Screen.height));
		// Pixels per canvas unit: the root canvas is sized in canvas units.
		RectTransform canvasRect = gameUI != null ? gameUI.GetComponent<RectTransform>() : null;
		screenScale = canvasRect != null && canvasRect.sizeDelta.y > 0 ? Screen.height / canvasRect.sizeDelta.y : 1f;
	}

	/// <summary>
	/// The tournament ghost follows its recorded events from the player's first shot. Change 1
	/// is a jump, so the ghost snaps to it instead of sliding.
	/// </summary>
	void UpdateGhosts()
	{
		TrackManager tm = TrackManager.Instance;
		for (int i = 0; i < replayBall.Length; i++)
		{
			if (replayBall[i] == null)
				continue;
			TrackManager.Playthrough ghost = tm.tournamentPlaythrough[i];
			bool racing = ghost != null && tm.tournamentTrack && tm.trackReady && shotsCount > 0;
			if (replayBall[i].activeSelf != racing)
				replayBall[i].SetActive(racing);
			if (!racing)
				continue;
			float t = Time.time - replayStartTime;
			List<TrackManager.PlaythroughEvent> events = ghost.events;
			while (replayIndex[i] + 2 < events.Count && events[replayIndex[i] + 1].time <= t)
				replayIndex[i]++;
			currentReplayEvent[i] = events[replayIndex[i]];
			nextReplayEvent[i] = events[replayIndex[i] + 1];
			TrackManager.PlaythroughEvent a = currentReplayEvent[i], b = nextReplayEvent[i];
			float f = b.change != 1 && b.time > a.time ? Mathf.Clamp01((t - a.time) / (b.time - a.time)) : (t >= b.time ? 1f : 0f);
			replayBall[i].transform.position = Vector3.Lerp(a.playerPos, b.playerPos, f);
			replayBall[i].transform.rotation = Quaternion.Slerp(a.playerRot, b.playerRot, f);
		}
	}

	public void SaveBase()
	{
		PlayerPrefs.SetInt("gems", gemsCount);
		PlayerPrefs.SetInt("stars", starsCount);
		PlayerPrefs.SetInt("tokens_common", commonTokenCount);
		PlayerPrefs.SetInt("tokens_rare", rareTokenCount);
		PlayerPrefs.SetInt("tokens_epic", epicTokenCount);
		PlayerPrefs.SetInt("exp", expCount);
		PlayerPrefs.SetInt("path_button", currentPathButton);
		PlayerPrefs.SetInt("path_chest_opened", pathChestOpened ? 1 : 0);
		PlayerPrefs.SetInt("star_chest_type", starChestType);
		PlayerPrefs.SetInt("ads_chest_type", adsChestType);

		PlayerPrefs.SetInt("tournament_id", currentTournamentId);
		PlayerPrefs.SetString("tournament_secret", tournamentSecret);
		PlayerPrefs.SetInt("tournament_claimed", tournamentPrizeClaimed ? 1 : 0);
		PlayerPrefs.SetInt("tournament_position", currentTournamentPosition);
		PlayerPrefs.SetFloat("tournament_time", currentTournamentTime);
		PlayerPrefs.SetString("tournament_end", currentTournamentEnd.ToBinary().ToString());

		PlayerPrefs.SetString("player_name", playerName);
		PlayerPrefs.SetInt("player_id", playerId);
		PlayerPrefs.SetString("player_secret", playerSecret);

		PlayerPrefs.SetFloat("sfx_volume", sfxVolume);
		PlayerPrefs.SetFloat("vox_volume", voxVolume);
		PlayerPrefs.SetFloat("bgm_volume", bgmVolume);
		PlayerPrefs.SetInt("post_process", postProcessOn ? 1 : 0);

		PlayerPrefs.SetString("editor_levels", JsonUtility.ToJson(new LevelList { levels = editorLevels }));
		PlayerPrefs.SetString("version", Application.version);

		// Track unlocks, new packs and tested levels live in TrackManager's goals.
		TrackManager.Instance.SaveGoals();
		PlayerPrefs.Save();
	}

	void LoadBase()
	{
		gemsCount = PlayerPrefs.GetInt("gems", 0);
		starsCount = PlayerPrefs.GetInt("stars", 0);
		commonTokenCount = PlayerPrefs.GetInt("tokens_common", 0);
		rareTokenCount = PlayerPrefs.GetInt("tokens_rare", 0);
		epicTokenCount = PlayerPrefs.GetInt("tokens_epic", 0);
		expCount = PlayerPrefs.GetInt("exp", 0);
		currentPathButton = PlayerPrefs.GetInt("path_button", 0);
		pathChestOpened = PlayerPrefs.GetInt("path_chest_opened", 0) == 1;
		starChestType = PlayerPrefs.GetInt("star_chest_type", 0);
		adsChestType = PlayerPrefs.GetInt("ads_chest_type", 0);

		currentTournamentId = PlayerPrefs.GetInt("tournament_id", 0);
		tournamentSecret = PlayerPrefs.GetString("tournament_secret", string.Empty);
		tournamentPrizeClaimed = PlayerPrefs.GetInt("tournament_claimed", 0) == 1;
		currentTournamentPosition = PlayerPrefs.GetInt("tournament_position", 0);
		currentTournamentTime = PlayerPrefs.GetFloat("tournament_time", float.MaxValue);
		currentTournamentEnd = ReadTimestamp("tournament_end");

		playerName = PlayerPrefs.GetString("player_name", "None");
		playerId = PlayerPrefs.GetInt("player_id", 0);
		playerSecret = PlayerPrefs.GetString("player_secret", string.Empty);

		sfxVolume = PlayerPrefs.GetFloat("sfx_volume", 1f);
		voxVolume = PlayerPrefs.GetFloat("vox_volume", 1f);
		bgmVolume = PlayerPrefs.GetFloat("bgm_volume", 1f);
		postProcessOn = PlayerPrefs.GetInt("post_process", 1) == 1;

		LevelList list = JsonUtility.FromJson<LevelList>(PlayerPrefs.GetString("editor_levels", "{}"));
		editorLevels = list != null && list.levels != null ? list.levels : new List<LevelInfo>();

		// What's New is shown once after an update, never on a first install.
		string version = PlayerPrefs.GetString("version", string.Empty);
		showWhatsNew = version.Length > 0 && version != Application.version;

		timeOfMainChest = ReadTimestamp("unbiasedmain");
		timeOfStarsChest = ReadTimestamp("unbiasedstar");
		timeOfAdsChest = ReadTimestamp("unbiasedads");
	}

	/// <summary>
	/// Stored as DateTime.ToBinary text, PlayerPrefs having no long type.
	/// </summary>
	public void WriteTimestamp(string _key, DateTime _time)
	{
		PlayerPrefs.SetString(_key, _time.ToBinary().ToString());
		PlayerPrefs.Save();
	}

	// A missing key reads as long past, so the chest is ready.
	DateTime ReadTimestamp(string _key)
	{
		long binary;
		return long.TryParse(PlayerPrefs.GetString(_key, string.Empty), out binary) ? DateTime.FromBinary(binary) : DateTime.MinValue;
	}

	/// <summary>
	/// Starts a new round on the built track. Call after the track is loaded: the replay
	/// recording hashes the track file.
	/// </summary>
	public void Reset(bool _newRound)
	{
		UpdateShotsCount(0);
		// Until the first shot, event times are negative and dropped from the replay.
		firstShotTime = float.MaxValue;
		replayStartTime = float.MaxValue;
		deathsCount = 0;
		wallImpactsCount = 0;
		activeTime = 0f;
		coinsBuffer = 0;
		trackStartTime = Time.time;
		screenshotReady = false;

		TrackManager.Instance.ResetTrack();
		TrackManager.Instance.InitTrack();
		TrackManager.Instance.currentPlaythrough.Init();
		DisableAllDustClouds();
		for (int i = 0; i < replayBall.Length; i++)
		{
			replayIndex[i] = 0;
			if (replayBall[i] != null)
				replayBall[i].SetActive(false);
		}
	}

	/// <summary>
	/// Puts the ball on the track start. _instant is passed to the camera, which is moved only
	/// in play.
	/// </summary>
	public void ResetCharacter(bool _instant)
	{
		PlaceBall(TrackManager.Instance.GetStartPos() + Vector3.up * 0.5f, Quaternion.identity, _instant);
	}

	/// <summary>
	/// Puts the ball back where it was at the last shot, camera angle included.
	/// </summary>
	public void ResetCharacter(Vector3 _pos, Quaternion _rot, float _camAngle, bool _instant)
	{
		PlaceBall(_pos, _rot, _instant);
		MainCamera cam = mainCamera.GetComponent<MainCamera>();
		cam.SetCameraAngle(0, Mathf.DeltaAngle(cam.GetCameraYAngle(), _camAngle));
	}

	void PlaceBall(Vector3 _pos, Quaternion _rot, bool _instant)
	{
		ball.SetActive(true);
		ball.transform.SetParent(null);
		ball.transform.localScale = ballScale;
		foreach (Transform t in ball.GetComponentsInChildren<Transform>(true))
		{
			int layer;
			t.gameObject.layer = ballLayers.TryGetValue(t, out layer) ? layer : ballLayers[ball.transform];
		}
		Rigidbody rb = ball.GetComponent<Rigidbody>();
		rb.velocity = Vector3.zero;
		rb.angularVelocity = Vector3.zero;
		rb.useGravity = true;
		rb.constraints = RigidbodyConstraints.FreezeRotation;
		ball.transform.position = _pos;
		ball.transform.rotation = _rot;
		rb.position = _pos;
		rb.rotation = _rot;
		ball.GetComponent<Ball>().Init();
		if (currentGameState == gameState.Game)
			mainCamera.GetComponent<MainCamera>().MoveTo(_pos, _instant);
	}

	public void UpdateShotsCount(int _count)
	{
		shotsCount = _count;
		if (_count > 0)
			triedPlaying = true;
		UIGame uiGame = gameUI.UIGame.GetComponent<UIGame>();
		uiGame.shotsCountText.text = _count.ToString();
		TrackManager.Track track = CurrentTrack();
		uiGame.parText.text = track != null ? "Par " + track.par : string.Empty;
	}

	// The course's goals: the in-game track, or the test level being rated.
	TrackManager.Track CurrentTrack()
	{
		TrackManager tm = TrackManager.Instance;
		if (tm.goodBadTrack)
			return tm.currentGoodBadTrack;
		return TrackManager.currentTrackType == levelType.InGame ? tm.GetInGameTrackWithId(TrackManager.currentTrackId) : null;
	}

	/// <summary>
	/// The ball is in the hole. Everything the results screen and the map read is settled
	/// before the state changes to GameOver.
	/// </summary>
	public void Finished()
	{
		if (currentGameState != gameState.Game)
			return;
		TrackManager tm = TrackManager.Instance;
		ball.GetComponent<Ball>().Finished();
		float totalTime = Time.time - firstShotTime;

		TrackManager.Playthrough playthrough = tm.currentPlaythrough;
		playthrough.AddEvent(ball, totalTime, 0);
		playthrough.Finished(shotsCount, totalTime, activeTime, deathsCount, wallImpactsCount);
		playthrough.Recording(false);
		playthrough.SaveToFile();

		TrackManager.Track track = TrackManager.currentTrackType == levelType.InGame && !tm.goodBadTrack ? tm.GetInGameTrackWithId(TrackManager.currentTrackId) : null;
		if (track != null)
		{
			// Goals: finish, finish within par, then beat the time (Time Attack) or pick up every carrot.
			bool[] goals = { true, shotsCount <= track.par, tm.currentTrackData.levelMode == 0 ? totalTime <= track.time : tm.AllCoinsPickedUp() };
			int newGoals = 0;
			track.goalsUnlocked = 0;
			for (int i = 0; i < 3; i++)
			{
				if (goals[i] && !track.goalUnlocked[i])
				{
					track.goalUnlocked[i] = true;
					newGoals++;
				}
				if (track.goalUnlocked[i])
					track.goalsUnlocked++;
			}
			track.myShots = track.myShots < 0 ? shotsCount : Mathf.Min(track.myShots, shotsCount);
			track.myTime = track.myTime < 0 ? totalTime : Mathf.Min(track.myTime, totalTime);
			track.myDeaths = track.myDeaths < 0 ? deathsCount : Mathf.Min(track.myDeaths, deathsCount);
			track.myWallImpacts = track.myWallImpacts < 0 ? wallImpactsCount : Mathf.Min(track.myWallImpacts, wallImpactsCount);

			AddStars(newGoals);
			// One gem per new goal; the map credits them with its fly-in.
			UIMap map = gameUI.UIMap.GetComponent<UIMap>();
			map.showGemAnim += newGoals;

			// The same rule as the pause screen's skip: only from the player's current slot.
			if (currentPathButton == map.GetPathIndexForTrack(track.trackId))
			{
				MapLevel next = map.GetNextPathButtonForTrack(track.trackId);
				if (next != null && next.isChest && !next.active)
					newChestUnlocked = true;
				else if (next != null && !next.isChest && !next.unlocked)
					newTrackUnlocked = true;
			}
		}

		if (tm.tournamentTrack)
		{
			currentTournamentTime = Mathf.Min(currentTournamentTime, totalTime);
			StartCoroutine(tm.UploadTournamentReplay(TrackManager.currentTrackId, TrackManager.currentTrackType));
		}
		else if (!editorTesting && TrackManager.currentTrackType != levelType.WIP && !string.IsNullOrEmpty(playthrough.levelHash))
		{
			// The replay file is named after the playthrough's level code, which for a shared level is its server id.
			StartCoroutine(tm.UploadReplay(playthrough.levelCode, TrackManager.currentTrackType));
		}

		SaveBase();
		gameUI.ChangeState(gameState.GameOver);
	}

	// Stars stop at the chest's 12; reaching 12 starts the star chest's timer, as the map's debug button does.
	void AddStars(int _count)
	{
		int prevStarCount = starsCount;
		starsCount = Mathf.Min(12, starsCount + _count);
		if (prevStarCount < 12 && starsCount == 12)
		{
			int duration = starChestType == 0 ? 60 : starChestType == 1 ? 120 : starChestType == 2 ? 240 : 180;
			timeOfStarsChest = DateTime.UtcNow.AddMinutes(duration);
			WriteTimestamp("unbiasedstar", timeOfStarsChest);
		}
	}

	/// <summary>
	/// Chooses one chest item without giving it; the chest screen adds it. Item 0 is gems,
	/// item 1 a decoration stock, the rest tokens, rarer in bigger chests. itemType 0 tokens
	/// (itemId 0/1/2 common/rare/epic), 1 gems, 2 decoration (itemId indexes the tab).
	/// </summary>
	public void GetItemFromChest(int _chestType, int _itemIndex, int _tokensCount, out int _itemType, out int _count, out int _itemId)
	{
		int decorations = buildingPieces.GetEnabledBuildingPiecesCount(pieceTab.Decoration);
		if (_itemIndex == 0)
		{
			_itemType = 1;
			_count = 2 * (_chestType + 1);
			_itemId = 0;
		}
		else if (_itemIndex == 1 && decorations > 0)
		{
			_itemType = 2;
			_count = 10;
			_itemId = UnityEngine.Random.Range(0, decorations);
		}
		else
		{
			_itemType = 0;
			float roll = UnityEngine.Random.value;
			_itemId = roll < 0.1f * (_chestType + 1) ? 2 : roll < 0.35f + 0.1f * _chestType ? 1 : 0;
			_count = _itemId == 0 ? 2 + _chestType : 1;
		}
	}

	/// <summary>
	/// Buys a gem pack or a costume through the store. Credited only when the store reports the
	/// product as bought.
	/// </summary>
	public void PurchaseItem(string _sku)
	{
		AndroidInAppPurchaseManager client = AndroidInAppPurchaseManager.Client;
		if (!client.IsInventoryLoaded || !client.Inventory.IsProductPurchased(_sku))
		{
			gameUI.ShowDialogue("Store unavailable", "The purchase could not be made. Try again later.");
			return;
		}
		UIShop shop = gameUI.UIShop.GetComponent<UIShop>();
		int index = Array.IndexOf(shop.gemIapIds, _sku);
		if (index >= 0)
		{
			gemsCount += shop.gemValues[index];
			shop.GemsPurchased(index);
		}
		else
		{
			Costumes.Costume costume = costumes.GetCostumeByIap(_sku);
			if (costume != null)
			{
				costume.unlocked = true;
				costumes.SaveCostumes();
			}
		}
		SaveBase();
		gameUI.UIInfo.GetComponent<UIInfo>().Refresh();
	}

	/// <summary>
	/// The free chest's ad has ended: the chest opens.
	/// </summary>
	public void AdFinished()
	{
		SoundManager.Instance.MuteAll(false);
		gameUI.UIMap.GetComponent<UIMap>().OpenChest(adsChestType, 2);
	}

	// No notification plug-in here: the reminder is only logged.
	public void SetChestNotification(float _minutes)
	{
		if (_minutes > 0)
			Debug.Log("Chest notification in " + Mathf.CeilToInt(_minutes) + " min");
	}

	/// <summary>
	/// Tells the server a valid new name, then keeps it whatever the reply and tells the rename
	/// dialog and the map. The first name also gives the player the id and secret the server
	/// calls send.
	/// </summary>
	public IEnumerator ChangePlayerNameCoroutine(string _newName, bool _notify)
	{
		string newName = _newName == null ? string.Empty : _newName.Trim();
		if (newName.Length == 0 || newName.Equals("None"))
		{
			gameUI.ShowDialogue("Invalid name", "Type a name to continue.");
			yield break;
		}
		if (playerId == 0)
		{
			playerId = new System.Random().Next(1, int.MaxValue);
			playerSecret = Guid.NewGuid().ToString("N");
		}
		WWWForm form = new WWWForm();
		form.AddField("player", playerId);
		form.AddField("players", playerSecret);
		form.AddField("name", newName);
		WWW www = new WWW("https://api.example/pname", form);
		yield return www;
		if (www.error != null)
			Debug.Log("ChangePlayerName error: " + www.error);
		else if (www.text.StartsWith("fail"))
			Debug.Log("ChangePlayerName errorMessage: " + www.text.Substring(5));
		playerName = newName;
		SaveBase();
		gameUI.UIMap.GetComponent<UIMap>().NameChanged();
		// NameChanged hides the dialog that runs this coroutine, so it comes last.
		if (_notify)
			gameUI.UIChangeName.GetComponent<UIChangeName>().NameChanged();
	}

	/// <summary>
	/// Renders the course shortly after the first shot into screenshotTexture for the results
	/// screen, without the post-process pass.
	/// </summary>
	public IEnumerator CaptureScreenshotToRenderTexture(float _delay, Camera _cam)
	{
		screenshotReady = true;
		yield return new WaitForSeconds(_delay);
		if (screenshotTexture == null)
			screenshotTexture = new RenderTexture(Screen.width / 4, Screen.height / 4, 24);
		OnPrePostRender postProcess = _cam.GetComponent<OnPrePostRender>();
		postProcess.enabled = false;
		_cam.targetTexture = screenshotTexture;
		_cam.Render();
		_cam.targetTexture = null;
		postProcess.enabled = postProcessOn;
	}

	/// <summary>
	/// The lowest id no listed level and no editor file uses: GetEditorTrackInfo finds an entry by fileId alone.
	/// </summary>
	public int GetEmptyFileId()
	{
		for (int id = 0; ; id++)
		{
			if (!editorLevels.Exists(l => l.fileId == id)
				&& !File.Exists(persistentDataPath + "/editor_track_" + id.ToString("D6") + ".bytes"))
				return id;
		}
	}

	/// <summary>
	/// Strips a preview copy down to its meshes. Scripts go first, before their Start runs
	/// and before the components they require.
	/// </summary>
	public void CleanTrackPiece(GameObject _go)
	{
		foreach (MonoBehaviour script in _go.GetComponentsInChildren<MonoBehaviour>(true))
			DestroyImmediate(script);
		foreach (Component component in _go.GetComponentsInChildren<Component>(true))
		{
			if (!(component is Transform || component is MeshRenderer || component is MeshFilter))
				DestroyImmediate(component);
		}
	}

	public void DustCloudAtPoint(Vector3 _pos, float _speed)
	{
		lastDustCloudPos = _pos;
		DustCloud cloud = dustClouds.Find(c => c != null && !c.gameObject.activeSelf);
		if (cloud == null)
		{
			if (dustClouds.Count >= 10)
				return;
			cloud = Instantiate(dustCloud);
			dustClouds.Add(cloud);
		}
		cloud.transform.position = _pos;
		cloud.gameObject.SetActive(true);
	}

	public void DisableAllDustClouds()
	{
		foreach (DustCloud cloud in dustClouds)
		{
			if (cloud != null)
				cloud.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// True when the pointer is over an active UI control. Plain images (the aim circle, the
	/// arrow) do not count.
	/// </summary>
	public bool IsPointerOverUIObject()
	{
		foreach (Selectable control in gameUI.GetComponentsInChildren<Selectable>())
		{
			if (control.isActiveAndEnabled && control.interactable && RectTransformUtility.RectangleContainsScreenPoint(control.GetComponent<RectTransform>(), Input.mousePosition, gameUI.UICamera))
				return true;
		}
		return false;
	}

	/// <summary>
	/// Pops the object in to its current scale with an overshoot, on unscaled time so it also
	/// plays while the game is paused.
	/// </summary>
	public IEnumerator EaseIn(GameObject _go, float _duration)
	{
		Vector3 scale = _go.transform.localScale;
		float startTime = Time.unscaledTime;
		while (Time.unscaledTime - startTime < _duration)
		{
			_go.transform.localScale = scale * BackEaseOut(Time.unscaledTime - startTime, 0f, 1f, _duration);
			yield return null;
		}
		_go.transform.localScale = scale;
	}

	// Degrees 0..360 of the line from _a to _b.
	public static float Angle(Vector2 _a, Vector2 _b)
	{
		float angle = Mathf.Atan2(_b.y - _a.y, _b.x - _a.x) * Mathf.Rad2Deg;
		return angle < 0 ? angle + 360f : angle;
	}

	public static float SignedAngleBetween(Vector3 _a, Vector3 _b, Vector3 _n)
	{
		float angle = Vector3.Angle(_a, _b);
		return Vector3.Dot(_n, Vector3.Cross(_a, _b)) < 0 ? -angle : angle;
	}

	/// <summary>
	/// Sets an absolute rotation about _axis, turning the object's position about _point.
	/// </summary>
	public static void rotateGameObjectAroundPointTo(GameObject _go, Vector3 _point, Vector3 _axis, float _angle)
	{
		Quaternion rotation = Quaternion.AngleAxis(_angle, _axis);
		_go.transform.position = _point + rotation * Quaternion.Inverse(_go.transform.localRotation) * (_go.transform.position - _point);
		_go.transform.localRotation = rotation;
	}

	// Penner's elastic ease-out: t time, b start, c change, d duration; overshoots past b+c.
	public static float ElasticEaseOut(float t, float b, float c, float d)
	{
		if ((t /= d) >= 1f)
			return b + c;
		float p = d * 0.3f;
		float s = p / 4f;
		return c * Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * d - s) * (2f * Mathf.PI) / p) + c + b;
	}

	// Penner's back ease-out: overshoots by about 10% before settling.
	public static float BackEaseOut(float t, float b, float c, float d)
	{
		float s = 1.70158f;
		t = t / d - 1f;
		return c * (t * t * ((s + 1f) * t + s) + 1f) + b;
	}
}
