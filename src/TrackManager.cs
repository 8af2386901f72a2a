/*
 * Keeps the current course: reads a versioned binary level file into a TrackData dictionary of
 * pieces keyed by id, instantiates each piece's prefab under the shared trackHolder object, and
 * writes the same layout back when the editor saves. The single component is reached through
 * Instance, and the static fields currentTrackId and currentTrackType record which level is
 * loaded; Playthrough, BuildTrack, the replay paths and the upload coroutines all read them, so
 * TrackSelectedCoroutine sets them before anything is built or recorded. Progress through
 * downloaded packs lives in inGameTracks and is stored in PlayerPrefs by SaveGoals and LoadGoals.
 * Coroutines fetch level, pack, test and tournament files into the downloaded folder and post
 * replays, ratings and shared levels as forms, reporting back through callbacks or SendMessage.
 * During play, Update decides each frame which nearby fans, magnets and ambient objects may play
 * sound.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using TMPro;

public class TrackManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake and never cleared here, so anything that reads Instance before this
    /// component has woken gets null.
    /// </summary>
    private static TrackManager instance;
    public static TrackManager Instance
    {
        get
        {
            // Both branches of the conditional yield the field's current value, so this only
            // returns what Awake stored; nothing here finds or creates a component.
            return instance == null ? instance = null : instance;
        }
    }

    /// <summary>
    /// Serializable so that JsonUtility can turn each track's public fields into one PlayerPrefs
    /// string in SaveGoals and rebuild it in LoadGoals.
    /// </summary>
    [Serializable]
    public class Track
    {
        public int trackId;
        public string name;

        public bool unlocked;
        public int rating;

        /// <summary>
        /// par, time, deaths and wallImpacts come from a pack or test line; the my* field next to
        /// each is set to -1 by the full constructor, a value no real count of zero or more can
        /// take.
        /// </summary>
        public int par;
        public int myShots;

        public float time;
        public float myTime;
        
        public int deaths;
        public int myDeaths;

        public int wallImpacts;
        public int myWallImpacts;

        public string levelCode;

        /// <summary>
        /// Three goal flags; CompletedGoalsCount and ResetGoals index 0 to 2 directly, so the array
        /// must hold at least three entries.
        /// </summary>
        public bool[] goalUnlocked;
        public int goalsUnlocked;

        /// <summary>
        /// Stored as the sixth space-separated field of a pack or test line, without any parsing.
        /// </summary>
        public string secret;

        /// <summary>
        /// Sets only the id; every other field keeps its default, so name is null and goalUnlocked
        /// is a null array here.
        /// </summary>
        public Track(int _trackId)
        {
            trackId = _trackId;
        }

        /// <summary>
        /// Built from one parsed pack or test line. The player's own results start at -1, no goals
        /// are marked, and the level code is left empty.
        /// </summary>
        public Track(int _trackId, string _name, bool _unlocked, int _par, float _time, int _deaths, int _wallImpacts, string _secret)
        {
            trackId = _trackId;
            name = _name;
            unlocked = _unlocked;
            par = _par;
            myShots = -1;
            time = _time;
            myTime = -1;
            deaths = _deaths;
            myDeaths = -1;
            wallImpacts = _wallImpacts;
            myWallImpacts = -1;
            levelCode = string.Empty;
            goalsUnlocked = 0;
            secret = _secret;
            goalUnlocked = new bool[3];
            goalUnlocked[0] = false;
            goalUnlocked[1] = false;
            goalUnlocked[2] = false;
        }
    }

    /// <summary>
    /// Snapshot of one dynamic obstacle taken by SaveTrackState; enabled is false when the object
    /// was already used up (exploded, picked up or broken), and RestoreTrackState then leaves it as
    /// it is instead of resetting it.
    /// </summary>
    public class TrackPieceState
    {
        public int id;
        public Vector3 pos;
        public Quaternion rot;
        public bool enabled;
    }

    /// <summary>
    /// Record of one placed piece, both at run time and in the level file. pos, rot and scale are
    /// cached copies of the instance transform and go stale until UpdatePosRotScale runs; SaveTrack
    /// writes these cached values, not the live transform.
    /// </summary>
    public class TrackPiece
    {
        public GameObject instance;
        public int id;
        public pieceType type;
        public string name;
        public bool mirrored;

        public Vector3 pos;
        public Quaternion rot;
        public Vector3 scale;
        public bool snapOnlyToFloor;
        /// <summary>
        /// Copied from the building piece catalogue by AddTrackPiece and UpdateTrackPiece; nothing
        /// in this class enforces either snapOnlyToFloor or the maximum.
        /// </summary>
        public int maxCount;

        /// <summary>
        /// World-space union of the piece's collider bounds, refreshed by CalcBounds and merged by
        /// CalculateCurrentTrackBounds.
        /// </summary>
        public Bounds bounds;
        /// <summary>
        /// Ids of pieces listed under this one; DeleteTrackPiece removes their dictionary entries
        /// together with a Track piece, and FindParentPieceId searches these lists to find an
        /// owner.
        /// </summary>
        public List<int> childrenIds = new List<int>();
        /// <summary>
        /// -1 means no partner. Only pieces named Teleport carry a stored value, and SaveTrack and
        /// LoadTrack write and read it only for them.
        /// </summary>
        public int linkedId = -1;

        /// <summary>
        /// Pulls the live transform into the cached fields, lets any script on the root object
        /// react through an UpdatePosRot message (no receiver is required), then recomputes bounds
        /// so they match the new placement.
        /// </summary>
        public void UpdatePosRotScale()
        {
            pos = instance.transform.position;
            rot = instance.transform.rotation;
            scale = instance.transform.localScale;
            instance.SendMessage("UpdatePosRot", null, SendMessageOptions.DontRequireReceiver);

            CalcBounds();
        }

        public void CalcBounds()
        {
            // Starts as an empty box at the origin; the first collider replaces it rather than
            // being encapsulated, so the origin is not dragged into the result. With no colliders
            // the bounds stay zero-sized at the origin, and the true argument includes colliders
            // on inactive children.
            bounds = new Bounds();
            int i = 0;
            foreach (Collider col in instance.GetComponentsInChildren<Collider>(true))
            {
                if (i == 0)
                    bounds = col.bounds;
                else
                    bounds.Encapsulate(col.bounds);
                i++;
            }
        }

        /// <summary>
        /// Writes the angle into the shared material of every renderer on the floor layer, so every
        /// renderer using that material turns together. The value is negated and converted to
        /// radians: SetTrackAngle(-30) stores 30 × 0.01745 ≈ 0.5236.
        /// </summary>
        public void UpdateTextureAngle(float _yAngle)
        {
            foreach (MeshRenderer col in instance.GetComponentsInChildren<MeshRenderer>(true))
            {
                // Bit test: the renderer's layer number picks one bit of the floor LayerMask, and
                // a non-zero AND means that layer belongs to the mask.
                if ((TrackManager.Instance.floorLayer.value & 1 << col.gameObject.layer) != 0)
                {
                    col.sharedMaterial.SetFloat("_Angle", -_yAngle * Mathf.Deg2Rad);
                }
            }
        }
    }

    /// <summary>
    /// One run of a level: header totals plus a list of timed events with the ball's pose. Init
    /// decides whether recording is on and which numeric level id and file hash tag the replay,
    /// Finished fills in the totals, and SaveToFile and LoadFromFile share one fixed binary field
    /// order.
    /// </summary>
    public class Playthrough
    {
        public int playerId;
        public int levelCode;
        public string levelHash;
        public int strokes;
        public int deaths;
        public int wallImpacts;
        public float totalTime;
        public float activeTime;

        public int playerLevel;
        public int[] costume = new int[5];
        public int playerCharacter;

        public List<PlaythroughEvent> events = new List<PlaythroughEvent>();

        /// <summary>
        /// Starts false, so AddEvent stores nothing until Init succeeds or Recording(true) is
        /// called.
        /// </summary>
        bool recording = false;

        /// <summary>
        /// Drops samples with a negative time before handing on; the four-argument overload has no
        /// such check when called directly.
        /// </summary>
        public void AddEvent(GameObject _object, float _time, int _change)
        {
            if (_time < 0f)
                return;

            AddEvent(_object, _time, _change, false);
        }

        /// <summary>
        /// Ignores the call while recording is off. Position and rotation are read from the
        /// object's world transform at the moment of the call, not later.
        /// </summary>
        public void AddEvent(GameObject _object, float _time, int _change, bool _inAir)
        {
            if (!recording)
                return;

            PlaythroughEvent newEvent = new PlaythroughEvent();
            newEvent.time = _time;
            newEvent.change = _change;
            newEvent.playerPos = _object.transform.position;
            newEvent.playerRot = _object.transform.rotation;
            newEvent.inAir = _inAir;
            events.Add(newEvent);
        }

        /// <summary>
        /// Empties the event list only; header fields keep their last values until Init, Finished
        /// or LoadFromFile overwrite them.
        /// </summary>
        public void Clear()
        {
            events.Clear();
        }

        /// <summary>
        /// Chooses the replay's level tag from the static track state. In-game tracks, and
        /// downloaded tracks flagged for good/bad testing or tournament play, use currentTrackId
        /// directly. Editor tracks need a LevelInfo entry: WIP ones use the file id, others convert
        /// their level code string. Without that entry recording is switched off, levelCode is 0
        /// and the hash is empty.
        /// </summary>
        public void Init()
        {
            Clear();

            playerId = GameState.Instance.playerId;

            if (currentTrackType == levelType.InGame || (currentTrackType == levelType.Downloaded && Instance.goodBadTrack))
            {
                levelCode = currentTrackId;
                // Hashes the file the current track was read from; CalculateMD5 returns an empty
                // string when that path no longer exists.
                levelHash = CalculateMD5(Instance.currentTrackData.path);
                playerLevel = GameState.expCount;
                // Fills the five-entry costume array through the out parameter, replacing the
                // array created with the instance.
                GameState.Instance.costumes.GetCurrentCostume(out costume);
                playerCharacter = 0;
                recording = true;
            }
            else if (currentTrackType == levelType.Downloaded && Instance.tournamentTrack)
            {
                levelCode = currentTrackId;
                levelHash = CalculateMD5(Instance.currentTrackData.path);
                playerLevel = GameState.expCount;
                GameState.Instance.costumes.GetCurrentCostume(out costume);
                playerCharacter = 0;
                recording = true;
            }
            else
            {
                GameState.LevelInfo info = Instance.GetEditorTrackInfo(currentTrackId);
                if (info != null)
                {
                    if (currentTrackType == levelType.WIP)
                        levelCode = currentTrackId;
                    else
                        levelCode = LevelCodeToLevelId(info.levelCode);

                    levelHash = CalculateMD5(Instance.currentTrackData.path);
                    Debug.Log("hash:" + levelHash + " for:" + Instance.currentTrackData.path);
                    playerLevel = GameState.expCount;
                    GameState.Instance.costumes.GetCurrentCostume(out costume);
                    playerCharacter = 0;
                    recording = true;
                }
                else
                {
                    recording = false;
                    Debug.Log("NOT RECORDING! currentTrackId:" + currentTrackId);
                    levelCode = 0;
                    levelHash = string.Empty;
                }
            }
        }

        /// <summary>
        /// Stores the run totals in the header; call it before SaveToFile, which writes whatever
        /// these fields hold.
        /// </summary>
        public void Finished(int _strokes, float _totalTime, float _activeTime, int _deaths, int _wallImpacts)
        {
            strokes = _strokes;
            totalTime = _totalTime;
            activeTime = _activeTime;
            deaths = _deaths;
            wallImpacts = _wallImpacts;
        }

        /// <summary>
        /// Lets the caller pause or resume sampling without touching the level tag chosen by Init.
        /// </summary>
        public void Recording(bool _record)
        {
            recording = _record;
        }

        /// <summary>
        /// Picks the path by track type; Downloaded is tested last, so it wins over the default.
        /// levelCode 42 is padded to six digits and gives replay_000042.bytes. An existing file is
        /// deleted and recreated, so each level keeps one replay at a time.
        /// </summary>
        public void SaveToFile()
        {
            string path = GameState.persistentDataPath + "/replay/replay_" + levelCode.ToString("D6") + ".bytes";
            if (currentTrackType == levelType.WIP)
                path = GameState.persistentDataPath + "/replay/editor_replay_" + levelCode.ToString("D6") + ".bytes";
            if (currentTrackType == levelType.Downloaded)
                path = GameState.persistentDataPath + "/downloaded/downloaded_replay_" + levelCode.ToString("D6") + ".bytes";
            Debug.Log("Saving replay for track " + levelCode + " to " + path + " with " + events.Count + " events");

            if (File.Exists(path))
                File.Delete(path);
            // Creates the replay or downloaded folder on first use, since File.Create fails when
            // the directory is missing.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            BinaryWriter writer = new BinaryWriter(File.Create(path));
            // The order of these writes is the file format; LoadFromFile reads the same sequence,
            // so any change must be made in both.
            writer.Write(GameState.editorVersion);
            writer.Write(playerId);
            writer.Write(playerLevel);
            writer.Write(levelCode);
            writer.Write(levelHash);
            writer.Write(strokes);
            writer.Write(deaths);
            writer.Write(totalTime);
            writer.Write(activeTime);
            // Always exactly five costume ints, matching the five-entry array.
            for (int i = 0; i < 5; i++)
                writer.Write(costume[i]);

            writer.Write(playerCharacter);

            // The count comes before the events so that the reader knows how many fixed-size
            // records follow.
            writer.Write(events.Count);
            foreach (PlaythroughEvent currentEvent in events)
            {
                writer.Write(currentEvent.time);
                writer.Write(currentEvent.change);
                FileIO.Write(ref writer, currentEvent.playerPos);
                FileIO.Write(ref writer, currentEvent.playerRot);
                writer.Write(currentEvent.inAir);
            }
            // wallImpacts comes after all events, so a reader reaches it only after consuming
            // every event.
            writer.Write(wallImpacts);
            writer.Close();
        }

        /// <summary>
        /// Builds the same type-dependent path as SaveToFile, so a replay is only found when
        /// currentTrackType matches the type used when it was saved.
        /// </summary>
        public bool LoadFromFile(int _levelId)
        {
            string path = GameState.persistentDataPath + "/replay/replay_" + _levelId.ToString("D6") + ".bytes";
            if (currentTrackType == levelType.WIP)
                path = GameState.persistentDataPath + "/replay/editor_replay_" + _levelId.ToString("D6") + ".bytes";
            if (currentTrackType == levelType.Downloaded)
                path = GameState.persistentDataPath + "/downloaded/downloaded_replay_" + _levelId.ToString("D6") + ".bytes";
            return LoadFromFile(path);
        }

        /// <summary>
        /// Clears events first, so a missing file leaves an empty list. A read failure partway
        /// through is logged, and fields and events read up to that point are kept; the result is
        /// true only when at least one event was loaded.
        /// </summary>
        public bool LoadFromFile(string _path)
        {
            Clear();
            Debug.Log("Loading replay from " + _path);
            if (!File.Exists(_path))
            {
                return false;
            }

            BinaryReader reader = new BinaryReader(File.OpenRead(_path));
            try
            {
                // Read to keep the stream aligned with the writer; the value is not used.
                int editorVersion = reader.ReadInt32();
                playerId = reader.ReadInt32();
                playerLevel = reader.ReadInt32();

                levelCode = reader.ReadInt32();
                levelHash = reader.ReadString();

                strokes = reader.ReadInt32();
                deaths = reader.ReadInt32();
                totalTime = reader.ReadSingle();
                activeTime = reader.ReadSingle();
                Debug.Log("strokes:" + strokes + " totalTime:" + totalTime + " activeTime:" + activeTime + " deaths:" + deaths);

                for (int i = 0; i < 5; i++)
                {
                    costume[i] = reader.ReadInt32();
                    Debug.Log("costume " + i + " code is " + costume[i]);
                }

                playerCharacter = reader.ReadInt32();

                // A count that exceeds the data makes a read throw at end of stream, which the
                // catch below logs, so the events read before that point survive.
                int eventsCount = reader.ReadInt32();
                Debug.Log("eventsCount:" + eventsCount);
                for (int i = 0; i < eventsCount; i++)
                {
                    PlaythroughEvent currentEvent = new PlaythroughEvent();
                    currentEvent.time = reader.ReadSingle();
                    currentEvent.change = reader.ReadInt32();
                    currentEvent.playerPos = FileIO.ReadVector3(ref reader);
                    currentEvent.playerRot = FileIO.ReadQuaternion(ref reader);
                    currentEvent.inAir = reader.ReadBoolean();
                    events.Add(currentEvent);
                }
                wallImpacts = reader.ReadInt32();
            }
            catch (Exception e)
            {
                Debug.Log("Some kind of exception" + e);
            }

            reader.Close();

            if (events.Count > 0)
                return true;
            return false;
        }
    }

    /// <summary>
    /// One recorded sample: the time passed by the caller, an int change value, the ball's world
    /// pose and whether it was in the air.
    /// </summary>
    public class PlaythroughEvent
    {
        public float time;

        public int change;

        public Vector3 playerPos;
        public Quaternion playerRot;

        public bool inAir;
    }

    /// <summary>
    /// Everything read from one level file. path records which file LoadTrack opened, and
    /// Playthrough hashes that same file.
    /// </summary>
    public class TrackData
    {
        public string path;
        public int coinCount;
        public int editorVersion;
        public string levelName;
        public int levelMode;
        public int seed;
        public float editTime;
        public int theme;
        /// <summary>
        /// Keyed by piece id; GetAvailableTrackPieceIndex hands out new ids as the largest key plus
        /// one.
        /// </summary>
        public Dictionary<int, TrackPiece> trackPieces;

        public TrackData()
        {
            trackPieces = new Dictionary<int, TrackPiece>();
        }
    }

    /// <summary>
    /// Statics shared with the rest of the game; TrackSelectedCoroutine sets both before building.
    /// int.MinValue marks that no track has been selected yet.
    /// </summary>
    public static levelType currentTrackType;
    public static int currentTrackId = int.MinValue;
    public int currentTestId = -1;

    /// <summary>
    /// Kept in the order packs added them; that order drives GetNextInGameTrack,
    /// GetInGameTrackNumber and the first-track unlock in LoadGoals.
    /// </summary>
    public List<Track> inGameTracks = new List<Track>();
    /// <summary>
    /// Ids of packs already merged; DownloadNewPackCoroutine takes the first id in the remote list
    /// that is not here.
    /// </summary>
    public List<int> inGamePacks = new List<int>();
    /// <summary>
    /// Level ids GetTestLevelId must skip when choosing the next good/bad test level.
    /// </summary>
    public List<int> testedLevelIds = new List<int>();

    /// <summary>
    /// Set at the end of BuildTrack and cleared by ClearTrack; Update chooses sounds only while it
    /// is true.
    /// </summary>
    public bool trackReady = false;
    /// <summary>
    /// Set from TrackSelectedCoroutine's arguments; editorTrack is the inverse of its _inGame flag,
    /// and EditCurrentTrack uses it to decide whether a new editor slot is needed.
    /// </summary>
    public bool editorTrack = false;
    public bool goodBadTrack = false;
    public bool tournamentTrack = false;

    public int currentUpvotes = 0;
    public int currentDownvotes = 0;

    /// <summary>
    /// Indexed by theme number in ChangeTheme, so every array here needs an entry for each theme a
    /// level file may name.
    /// </summary>
    public Material[] grassMaterials;
    public Texture[] grassTextures;

    public Material[] wallMaterials;
    public Color[] wallBottomColors;
    public Color[] wallTopColors;

    public TrackData currentTrackData;
    /// <summary>
    /// Set by LoadGoals; SaveGoals refuses to write until then, so stored progress is never
    /// overwritten by empty lists.
    /// </summary>
    public bool goalsLoaded = false;

    public LayerMask floorLayer;
    public Material grassMaterial;

    /// <summary>
    /// Extra space passed to the floor's resize around the track bounds in BuildTrack.
    /// </summary>
    public static int trackFloorPadding = 4;

    /// <summary>
    /// Static parent for every piece and the track collider; SetTrackAngle rotates this one object
    /// to turn the whole course.
    /// </summary>
    public static GameObject trackHolder;
    public GameObject trackCollider;
    public PhysicMaterial trackColliderMaterial;
    public Vector3 startingPoint;
    public Bounds currentTrackBounds;
    /// <summary>
    /// Same centre as currentTrackBounds with 5 added to each size axis, 2.5 on each side.
    /// </summary>
    public Bounds extendedTrackBounds;

    /// <summary>
    /// Filled by BuildTrack from the built pieces; the closest lists are cleared and refilled every
    /// frame by Update.
    /// </summary>
    private List<WindForce> fans = new List<WindForce>();
    private List<WindForce> closestFans = new List<WindForce>();
    private List<MagnetForce> magnets = new List<MagnetForce>();
    private List<MagnetForce> closestMagnets = new List<MagnetForce>();
    private List<AmbientSfx> ambientObjects = new List<AmbientSfx>();
    private List<AmbientSfx> closestAmbientObjects = new List<AmbientSfx>();

    public Playthrough currentPlaythrough = new Playthrough();
    /// <summary>
    /// Three slots left null here; nothing in this class fills them.
    /// </summary>
    public Playthrough[] tournamentPlaythrough = new Playthrough[3];

    /// <summary>
    /// Written by SaveTrackState and read back by RestoreTrackState.
    /// </summary>
    private List<TrackPieceState> lastTrackState = new List<TrackPieceState>();
    /// <summary>
    /// Set by GetTestLevelId to the track chosen for good/bad testing.
    /// </summary>
    public Track currentGoodBadTrack;

    /// <summary>
    /// Keep only one pack download and one test pack download running at a time; each coroutine
    /// clears its flag on every exit path.
    /// </summary>
    bool newPackDownloading = false;
    bool newTestPackDownloading = false;

    /// <summary>
    /// Runs before other scripts' Start, so Instance, an empty TrackData and the track holder exist
    /// before anyone selects a track.
    /// </summary>
    private void Awake()
    {
        instance = this;

        currentTrackData = new TrackData();
        currentPlaythrough.Clear();

        trackHolder = new GameObject("Track");

        // The track collider is a child of the holder, so it turns with the course when
        // SetTrackAngle rotates the holder.
        trackCollider = new GameObject("TrackCollider");
        trackCollider.transform.SetParent(trackHolder.transform);
        trackCollider.AddComponent<MeshCollider>();
        trackCollider.GetComponent<MeshCollider>().sharedMaterial = trackColliderMaterial;
        // Placed on the Wall layer with the configured physics material so the ball collides with
        // it as a wall.
        trackCollider.gameObject.layer = LayerMask.NameToLayer("Wall");

        // Fills inGameTracks, packs and tested ids from PlayerPrefs and sets goalsLoaded, which
        // SaveGoals needs before it will write.
        LoadGoals();
    }

	void Start()
    {
	
	}
	
	// Update is called once per frame
	void Update()
    {
		// Runs only in the Game state with a built track, since the lists and the ball are only
		// valid then.
		if (GameState.currentGameState == gameState.Game && trackReady)
        {
            // Objects 10 units or more from the ball are silenced outright and never enter the
            // sorted list.
            float treshold = 10f;
            closestFans.Clear();
            foreach (WindForce fan in fans)
            {
                float distance = Vector3.Distance(GameState.Instance.ball.transform.position, fan.transform.position);
                if (distance < treshold)
                {
                    closestFans.Add(fan);
                }
                else
                {
                    fan.EnableSfx(false);
                }
            }
            // Sorted by distance from the ball, nearest first, so the loop below can keep the
            // closest ones.
            closestFans.Sort(delegate (WindForce c1, WindForce c2) { return Vector3.Distance(GameState.Instance.ball.transform.position, c1.transform.position).CompareTo(Vector3.Distance(GameState.Instance.ball.transform.position, c2.transform.position)); });
            int i = 0;
            foreach (WindForce fan in closestFans)
            {
                // Only the first five in sorted order keep sound. Example: with seven fans inside
                // the threshold, the five nearest play and the two farthest are silenced.
                fan.EnableSfx(i < 5);
                i++;
            }

            closestMagnets.Clear();
            foreach (MagnetForce magnet in magnets)
            {
                float distance = Vector3.Distance(GameState.Instance.ball.transform.position, magnet.transform.position);
                if (distance < treshold)
                {
                    closestMagnets.Add(magnet);
                }
                else
                {
                    magnet.EnableSfx(false);
                }
            }
            closestMagnets.Sort(delegate (MagnetForce c1, MagnetForce c2) { return Vector3.Distance(GameState.Instance.ball.transform.position, c1.transform.position).CompareTo(Vector3.Distance(GameState.Instance.ball.transform.position, c2.transform.position)); });
            i = 0;
            foreach (MagnetForce magnet in closestMagnets)
            {
                magnet.EnableSfx(i < 5);
                i++;
            }

            closestAmbientObjects.Clear();
            foreach (AmbientSfx ao in ambientObjects)
            {
                float distance = Vector3.Distance(GameState.Instance.ball.transform.position, ao.transform.position);
                if (distance < treshold)
                {
                    closestAmbientObjects.Add(ao);
                }
                else
                {
                    // Ambient objects are switched through SendMessage, so an object without an
                    // EnableSfx receiver is passed over silently.
                    ao.SendMessage("EnableSfx", false, SendMessageOptions.DontRequireReceiver);
                }
            }
            closestAmbientObjects.Sort(delegate (AmbientSfx c1, AmbientSfx c2) { return Vector3.Distance(GameState.Instance.ball.transform.position, c1.transform.position).CompareTo(Vector3.Distance(GameState.Instance.ball.transform.position, c2.transform.position)); });
            i = 0;
            foreach (AmbientSfx ao in closestAmbientObjects)
            {
                ao.SendMessage("EnableSfx", i < 5, SendMessageOptions.DontRequireReceiver);
                i++;
            }
        }
    }

    /// <summary>
    /// Appends only when no track with that id is present; the first copy wins and later duplicates
    /// are dropped.
    /// </summary>
    void AddInGameTrack(Track _track)
    {
        bool add = true;
        foreach (Track track in inGameTracks)
        {
            if (track.trackId == _track.trackId)
            {
                add = false;
                break;
            }
        }
        if (add)
            inGameTracks.Add(_track);
    }

    /// <summary>
    /// Returns the track that follows the given id in list order; null when the id is last or
    /// absent.
    /// </summary>
    public Track GetNextInGameTrack(int _trackId)
    {
        bool getNext = false;
        foreach (Track track in inGameTracks)
        {
            if (getNext)
                return track;
            if (track.trackId == _trackId)
                getNext = true;
        }
        return null;
    }

    public Track GetInGameTrackWithId(int _id)
    {
        foreach (Track track in inGameTracks)
        {
            if (track.trackId == _id)
                return track;
        }
        return null;
    }

    /// <summary>
    /// Position in the list plus one extra step for every five tracks before it: index 4 gives 4,
    /// index 5 gives 6, index 7 gives 8. -1 when the id is absent.
    /// </summary>
    public int GetInGameTrackNumber(int _id)
    {
        int i = 0;
        foreach (Track track in inGameTracks)
        {
            if (track.trackId == _id)
                return i + Mathf.FloorToInt(i / 5f);
            i++;
        }
        return -1;
    }

    public int GetLockedInGameTrackCount()
    {
        int count = 0;
        foreach (Track track in inGameTracks)
        {
            if (!track.unlocked)
                count++;
        }
        return count;
    }

    /// <summary>
    /// Linear search of the editor level list by file id; null when GameState has no instance yet
    /// or no entry matches.
    /// </summary>
    public GameState.LevelInfo GetEditorTrackInfo(int _fileId)
    {
        if (GameState.Instance != null)
        {
            foreach (GameState.LevelInfo info in GameState.Instance.editorLevels)
            {
                if (info.fileId == _fileId)
                    return info;
            }
            return null;
        }
        return null;
    }

    /// <summary>
    /// Finds the first track whose successor is still locked. Example: with A and B unlocked and C
    /// locked, B's id is returned. 0 when no such pair exists, including when every track is
    /// unlocked.
    /// </summary>
    public int GetLastUnlockedInGameTrackId()
    {
        foreach (Track track in inGameTracks)
        {
            Track next = GetNextInGameTrack(track.trackId);
            if (next != null && !next.unlocked)
                return track.trackId;
        }
        return 0;
    }

    /// <summary>
    /// Seeds from the first piece, then merges the rest; with _includeDecorations false only pieces
    /// tagged Track are merged, though the first piece seeds the box whatever its tag. With no
    /// pieces the box is a unit cube at the origin. Both results are also cached in the bounds
    /// fields.
    /// </summary>
    public Bounds CalculateCurrentTrackBounds(bool _includeDecorations)
    {
        Bounds bounds = new Bounds();
        if (currentTrackData.trackPieces.Count == 0)
        {
            bounds.center = Vector3.zero;
            bounds.size = Vector3.one;
        }
        int i = 0;
        foreach (TrackPiece piece in currentTrackData.trackPieces.Values)
        {
            if (i == 0)
            {
                bounds.center = piece.bounds.center;
                bounds.size = piece.bounds.size;
            }

            if (_includeDecorations)
                bounds.Encapsulate(piece.bounds);
            else if (piece.instance.CompareTag("Track"))
                bounds.Encapsulate(piece.bounds);
            i++;
        }
        currentTrackBounds = bounds;
        extendedTrackBounds = new Bounds(bounds.center, bounds.size + Vector3.one * 5f);
        return bounds;
    }

    /// <summary>
    /// Frames the whole track before capturing it, then restores the player's camera.
    /// </summary>
    public void SaveTrackScreenshot(levelType _levelType)
    {
        Bounds trackBounds = CalculateCurrentTrackBounds(false);
        float initialDist = GameState.Instance.mainCamera.GetComponent<MainCamera>().cameraDist;
        Vector3 initialPos = GameState.Instance.mainCamera.GetComponent<MainCamera>().cameraPos;

        // Each distance is the half-extent divided by the tangent of half the field of view.
        // Example: a 60-degree field gives tan 30° ≈ 0.577; an x extent of 10 at aspect 1.78 gives
        // 10 / 1.78 / 0.577 ≈ 9.7.
        float tanHalfFov = Mathf.Tan(GameState.Instance.mainCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
        float calcDistH = trackBounds.extents.x / GameState.Instance.mainCamera.aspect / tanHalfFov;

        float calcDistW = trackBounds.extents.z / (Screen.width / (float)Screen.height) / tanHalfFov;

        // The larger distance plus 20% margin, clamped to 15..40; the 9.7 above gives 11.7 and is
        // raised to 15.
        GameState.Instance.mainCamera.GetComponent<MainCamera>().SetPosDist(trackBounds.center, Mathf.Clamp(Mathf.Max(calcDistH, calcDistW) * 1.2f, 15f, 40f));
        // StartCoroutine runs the capture body up to its first yield straight away, and the render
        // and pixel read happen before that yield, so restoring the camera on the next line does
        // not change the picture.
        StartCoroutine(SaveTrackScreenshot(currentTrackId, _levelType));
        GameState.Instance.mainCamera.GetComponent<MainCamera>().SetPosDist(initialPos, initialDist);
    }

    /// <summary>
    /// A track that is not already an editor track is first copied into a new WIP slot: a fresh
    /// file id, a default name, saved in GameState and handed to the editor UI before the state
    /// change. An editor track opens as it is.
    /// </summary>
    public void EditCurrentTrack()
    {
        if (!editorTrack)
        {
            GameState.LevelInfo newLevelInfo = new GameState.LevelInfo();
            newLevelInfo.type = levelType.WIP;
            newLevelInfo.levelCode = string.Empty;
            newLevelInfo.fileId = GameState.Instance.GetEmptyFileId();
            newLevelInfo.levelName = "Level " + newLevelInfo.fileId;
            GameState.Instance.editorLevels.Add(newLevelInfo);
            GameState.Instance.SaveBase();

            GameState.Instance.gameUI.UIEditor.GetComponent<UIEditor>().fileId = newLevelInfo.fileId;
            GameState.Instance.gameUI.UIEditor.GetComponent<UIEditor>().levelType = newLevelInfo.type;
            GameState.Instance.gameUI.UIEditor.GetComponent<UIEditor>().inGameLevel = true;
            currentTrackType = newLevelInfo.type;
            GameState.Instance.gameUI.ChangeState(gameState.Editor);
        }
        else
        {
            GameState.Instance.gameUI.ChangeState(gameState.Editor);
        }
    }

    /// <summary>
    /// Shortcut for a normal in-game track: loaded from the downloaded folder, played, no testing
    /// or tournament flags.
    /// </summary>
    public void TrackSelected(int _trackId)
    {
        StartCoroutine(TrackSelectedCoroutine(_trackId, true, true, levelType.InGame, false, false));
    }

    public void TrackSelected(int _trackId, bool _inGame, bool _inGameTrack, levelType _type, bool _goodBadTesting, bool _tournament)
    {
        StartCoroutine(TrackSelectedCoroutine(_trackId, _inGame, _inGameTrack, _type, _goodBadTesting, _tournament));
    }

    /// <summary>
    /// Fades out the screen, swaps the track, and either starts play or falls back to downloading
    /// the level. The static track id and type must be set before BuildTrack and before any
    /// Playthrough.Init that follows.
    /// </summary>
    public IEnumerator TrackSelectedCoroutine(int _trackId, bool _inGame, bool _inGameTrack, levelType _type, bool _goodBadTesting, bool _tournament)
    {
        yield return StartCoroutine(GameState.Instance.gameUI.FadeIn());

        ClearTrack();
        currentTrackId = _trackId;
        currentTrackType = _type;
        editorTrack = !_inGame;
        goodBadTrack = _goodBadTesting;
        tournamentTrack = _tournament;
        ClearTrack();

        // Builds at zero holder rotation so the pieces land at their saved world positions, then
        // turns the whole holder to -30 degrees around Y.
        SetTrackAngle(0f);

        if (LoadTrack(_trackId, _inGame, _inGameTrack, _type, out currentTrackData))
        {
            BuildTrack(currentTrackData, _inGame);
            SetTrackAngle(-30f);

            // In-game tracks are only playable when listed in inGameTracks; shared, downloaded and
            // WIP types need no such entry.
            bool ready = false;
            if (_type == levelType.InGame)
            {
                Track track = GetInGameTrackWithId(currentTrackId);
                if (track != null)
                    ready = true;
            }
            else if (_type == levelType.Shared || _type == levelType.Downloaded || _type == levelType.WIP)
                ready = true;

            if (ready)
            {
                GameState.Instance.gameUI.ChangeState(gameState.Game);
                GameState.Instance.mainCamera.GetComponent<MainCamera>().InitZoom(true);

                // Caps are merged only once every piece is built, since each cap looks for a
                // partner on other pieces.
                TrackManager.Instance.RemoveCaps();
            }
        }
        else
        {
            // A missing in-game file triggers a download and an error dialogue on failure; the
            // fade is then undone.
            if (_type == levelType.InGame)
            {
                StartCoroutine(DownloadLevelAsync(_trackId, null, delegate (bool errorCode)
                {
                    if (errorCode)
                        GameState.Instance.gameUI.ShowDialogue("Connection Error", "Unable to download level. Check your internet connection and try again.");
                }));
            }
            yield return StartCoroutine(GameState.Instance.gameUI.FadeOut());
        }
    }

    /// <summary>
    /// Removes the level file and its screenshot; editor slots use six-digit padded names in the
    /// data folder, downloaded levels use the plain id in the downloaded folder.
    /// </summary>
    public void DeleteEditorTrack(int _trackId, levelType _levelType)
    {
        string path = GameState.persistentDataPath + "/editor_track_" + _trackId.ToString("D6") + ".bytes";
        if (_levelType == levelType.Downloaded)
            path = GameState.persistentDataPath + "/downloaded/" + _trackId + ".bytes";
        string spath = GameState.persistentDataPath + "/editor_track_" + _trackId.ToString("D6") + ".jpg";
        if (_levelType == levelType.Downloaded)
            spath = GameState.persistentDataPath + "/downloaded/" + _trackId + ".jpg";

        Debug.Log("Deleting track " + path);
        if (File.Exists(path))
        {
            File.Delete(path);
        }
        if (File.Exists(spath))
        {
            File.Delete(spath);
        }
    }

    /// <summary>
    /// Renders the main camera at a quarter of the screen size and crops the centre to a 200:150
    /// shape. Example: at 1920×1080 landscape the render is 480×270 and the capture 360×270, read
    /// from x = 60; at 1080×1920 portrait the render is 270×480 and the capture 270×203, read from
    /// y = 138.5.
    /// </summary>
    public IEnumerator SaveTrackScreenshot(int _trackId, levelType _levelType)
    {
        int resWidth = Screen.width / 4;
        int resHeight = Screen.height / 4;

        int captureWidth = Screen.width / 4;
        int captureHeight = Screen.height / 4;

        if (GameState.landscape)
            captureWidth = Mathf.CeilToInt(captureHeight / 150f * 200f);
        else
            captureHeight = Mathf.CeilToInt(captureWidth / 200f * 150f);

        RenderTexture screenshotRenderTexture = new RenderTexture(resWidth, resHeight, 24);
        Texture2D screenshotT2D = new Texture2D(captureWidth, captureHeight, TextureFormat.RGB24, false);

        // The pre/post render component is off during the capture and is turned back on only when
        // post-processing is enabled.
        GameState.Instance.mainCamera.GetComponent<OnPrePostRender>().enabled = false;

        GameState.Instance.mainCamera.targetTexture = screenshotRenderTexture;
        GameState.Instance.mainCamera.Render();

        RenderTexture.active = screenshotRenderTexture;
        if (GameState.landscape)
            screenshotT2D.ReadPixels(new Rect((resWidth - captureWidth) / 2f, 0, captureWidth, resHeight), 0, 0);
        else
            screenshotT2D.ReadPixels(new Rect(0, (resHeight - captureHeight) / 2f, resWidth, captureHeight), 0, 0);

        // Returns the camera to the screen and clears the active render texture before the
        // temporary textures are destroyed.
        GameState.Instance.mainCamera.targetTexture = null;
        if (GameState.postProcessOn)
            GameState.Instance.mainCamera.GetComponent<OnPrePostRender>().enabled = true;
        RenderTexture.active = null;

        byte[] bytes = screenshotT2D.EncodeToJPG(90);
        string screenshotPath = GameState.persistentDataPath + "/editor_track_" + _trackId.ToString("D6") + ".jpg";
        if (_levelType == levelType.Downloaded)
            screenshotPath = GameState.persistentDataPath + "/downloaded/" + _trackId + ".jpg";

        DestroyImmediate(screenshotT2D);
        DestroyImmediate(screenshotRenderTexture);

        // The encoded bytes are captured by the closure and written on a separate thread so the
        // frame is not held up by file I/O; nothing waits for the write to finish.
        var t = new System.Threading.Thread(() => { File.WriteAllBytes(screenshotPath, bytes); });
        t.Start();

        Debug.Log("SaveTrackScreenshot ended");

        yield return null;
    }

    /// <summary>
    /// Round-trips the file: load, rename, save. The result is written in the current editor
    /// version's layout even if it was read with an older one.
    /// </summary>
    public void UpdateTrackName(int _trackId, levelType _levelType, string _trackName)
    {
        TrackData trackData;
        LoadTrack(_trackId, false, false, _levelType, out trackData);
        trackData.levelName = _trackName;
        SaveTrack(_trackId, _levelType, trackData);
    }

    public void UpdateTrack(int _trackId, levelType _levelType)
    {

    }

    /// <summary>
    /// Writes a level in the current editor version's layout. Nothing is written when the id has no
    /// editor LevelInfo, because the level code comes from that entry.
    /// </summary>
    public void SaveTrack(int _trackId, levelType _levelType, TrackData _data)
    {
        string path = GameState.persistentDataPath + "/editor_track_" + _trackId.ToString("D6") + ".bytes";
        if (_levelType == levelType.Downloaded)
            path = GameState.persistentDataPath + "/downloaded/" + _trackId + ".bytes";
        GameState.LevelInfo currentTrackInfo = GetEditorTrackInfo(_trackId);
        if (currentTrackInfo == null)
            return;

        Debug.Log("Saving track with id: " + _trackId + " to " + path);

        // The old file is deleted first, so a failure partway leaves a truncated file rather than
        // the previous one.
        if (File.Exists(path))
            File.Delete(path);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        BinaryWriter writer = new BinaryWriter(File.Create(path));
        Debug.Log("_data.levelMode:" + _data.levelMode);
        writer.Write(GameState.editorVersion);
        writer.Write(_data.levelMode);

        if (_data.levelName == null)
            _data.levelName = string.Empty;
        writer.Write(_data.levelName);

        // Each optional field is written only above its version threshold; LoadTrack tests the
        // same thresholds against the version stored in the file, so the two must change together.
        if (GameState.editorVersion > 7)
            writer.Write(_data.theme);

        if (GameState.editorVersion > 3)
            writer.Write(currentTrackInfo.levelCode);

        if (GameState.editorVersion > 5)
            writer.Write(_data.seed);

        // Stored as whole seconds rounded up: 12.3 becomes 13.
        if (GameState.editorVersion > 6)
            writer.Write(Mathf.CeilToInt(_data.editTime));

        writer.Write(_data.trackPieces.Count);
        // Pieces are written grouped by type in the fixed order Track, Obstacle, Decoration, so a
        // reloaded dictionary lists track pieces first.
        pieceType[] pieceTypes = new pieceType[] { pieceType.Track, pieceType.Obstacle, pieceType.Decoration };
        foreach (pieceType thisPieceType in pieceTypes)
        {
            foreach (TrackPiece piece in _data.trackPieces.Values)
            {
                if (piece.type == thisPieceType)
                {
                    writer.Write(piece.id);
                    writer.Write((int)piece.type);
                    writer.Write(piece.name);
                    FileIO.Write(ref writer, piece.pos);
                    FileIO.Write(ref writer, piece.rot);

                    if (GameState.editorVersion > 1)
                        FileIO.Write(ref writer, piece.scale);

                    if (GameState.editorVersion > 4)
                        writer.Write(piece.mirrored);

                    // Only Teleport pieces carry a linked id, and LoadTrack reads it under the
                    // same name and version test.
                    if (GameState.editorVersion > 2 && piece.name.Equals("Teleport"))
                    {
                        writer.Write(piece.linkedId);
                    }
                }
            }
        }

        writer.Close();
    }

    /// <summary>
    /// Reads a level file into a new TrackData; returns false only when the file is missing. A read
    /// error partway is logged and the method still returns true, keeping the pieces read before
    /// it. A repeated piece id throws in Dictionary.Add and ends reading the same way.
    /// </summary>
    public bool LoadTrack(int _trackId, bool _inGame, bool _inGameTrack, levelType _levelType, out TrackData _data)
    {
        _data = new TrackData();
        _data.coinCount = 0;
        string path = string.Empty;
        // In-game tracks always live in the downloaded folder under the plain id; editor slots use
        // the six-digit name unless the type is Downloaded.
        if (_inGameTrack)
        {
            path = GameState.persistentDataPath + "/downloaded/" + _trackId + ".bytes";
        }
        else
        {
            path = GameState.persistentDataPath + "/editor_track_" + _trackId.ToString("D6") + ".bytes";
            if (_levelType == levelType.Downloaded)
                path = GameState.persistentDataPath + "/downloaded/" + _trackId + ".bytes";
        }

        Debug.Log("Loading track from " + path);
        if (!File.Exists(path))
        {
            Debug.Log(path + " does not exist!");
            return false;
        }

        BinaryReader reader = new BinaryReader(File.OpenRead(path));
        _data.path = path;
        try
        {
            _data.editorVersion = reader.ReadInt32();
            _data.levelMode = reader.ReadInt32();
            _data.levelName = reader.ReadString();
            if (_data.editorVersion > 7)
                _data.theme = reader.ReadInt32();
            else
                _data.theme = 0;

            // The stored level code is read and dropped; SaveTrack writes it afresh from the
            // LevelInfo.
            if (_data.editorVersion > 3)
                reader.ReadString(); //levelCode, not needed

            if (_data.editorVersion > 5)
                _data.seed = reader.ReadInt32();
            else
                _data.seed = UnityEngine.Random.Range(0, 100000);

            if (_data.editorVersion > 6)
                _data.editTime = reader.ReadInt32();
            else
                _data.editTime = 0f;

            int trackPiecesCount = reader.ReadInt32();
            for (int i = 0; i < trackPiecesCount; i++)
            {
                TrackPiece piece = new TrackPiece();
                piece.id = reader.ReadInt32();
                piece.type = (pieceType)reader.ReadInt32();
                piece.name = reader.ReadString();
                piece.pos = FileIO.ReadVector3(ref reader);
                piece.rot = FileIO.ReadQuaternion(ref reader);
                if (_data.editorVersion > 1)
                    piece.scale = FileIO.ReadVector3(ref reader);
                else
                    piece.scale = Vector3.one;

                if (_data.editorVersion > 4)
                    piece.mirrored = reader.ReadBoolean();
                else
                {
                    // Files that predate the mirrored flag mark mirroring through a negative x
                    // scale, so it is recovered from that.
                    if (piece.scale.x < 0)
                        piece.mirrored = true;
                    else
                        piece.mirrored = false;
                }

                if (piece.type == pieceType.Track || piece.type == pieceType.Obstacle || piece.type == pieceType.Decoration)
                {
                    // In level mode 0 coins are left out of the dictionary, but their bytes have
                    // already been read, so the stream stays aligned for the next piece.
                    if (!(_data.levelMode == 0 && piece.name.Equals("Coin")))
                        _data.trackPieces.Add(piece.id, piece);
                }

                // Read for every Teleport whether or not it was added, so the next piece starts at
                // the right byte.
                if (_data.editorVersion > 2 && piece.name.Equals("Teleport"))
                {
                    piece.linkedId = reader.ReadInt32();
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log("Some kind of exception" + e);
        }

        reader.Close();
        return true;
    }

    /// <summary>
    /// Instantiates every piece of a loaded TrackData under the holder, wires teleports, applies
    /// the theme, sizes the floor and collects the sound sources that Update manages. Call after
    /// ClearTrack and LoadTrack; the piece list must be currentTrackData for the teleport lookups
    /// to find partners.
    /// </summary>
    public void BuildTrack(TrackData _data, bool _inGame)
    {
        foreach (TrackPiece piece in _data.trackPieces.Values)
        {
            if (piece.type == pieceType.Track || piece.type == pieceType.Obstacle || piece.type == pieceType.Decoration)
            {
                // The prefab path is the folder for the piece type plus the piece name, loaded
                // from Resources.
                GameObject instance = Instantiate(Resources.Load(GameState.prefabsPiecesPath[(int)piece.type] + piece.name), Vector3.zero, Quaternion.identity) as GameObject;
                piece.instance = instance;
                instance.transform.position = piece.pos;
                instance.transform.rotation = piece.rot;

                if (piece.mirrored)
                {
                    // Mesh and non-mesh mirroring both run so that geometry and child object
                    // positions flip together.
                    MirrorMesh(piece.instance);
                    MirrorNonMesh(piece.instance);
                }
                instance.transform.parent = trackHolder.transform;
                instance.SetActive(true);

                // Outside play, rigidbodies are removed at once so pieces do not move while being
                // edited.
                if (!_inGame)
                {
                    foreach (Rigidbody rb in piece.instance.GetComponentsInChildren<Rigidbody>(true))
                    {
                        DestroyImmediate(rb);
                    }
                }

                // Refreshes cached transform and bounds, counts coins and updates the building
                // piece counts for this piece.
                UpdateTrackPiece(piece);
            }

            if (_data.editorVersion > 2 && piece.name.Equals("Teleport"))
            {
                Teleport t = piece.instance.GetComponent<Teleport>();
                if (piece.linkedId >= 0)
                {
                    // The partner may come later in the dictionary and have no instance yet; then
                    // the play flag is passed on as it is. In play the second argument is always
                    // true, otherwise it copies the partner's line state.
                    if (GetTrackPieceWithId(piece.linkedId).instance != null)
                        t.SetLinkedId(piece.linkedId, _inGame ? true : GetTrackPieceWithId(piece.linkedId).instance.GetComponent<Teleport>().line.enabled);
                    else
                        t.SetLinkedId(piece.linkedId, _inGame);
                }
                else
                    t.SetLinkedId(piece.linkedId, _inGame);
            }
        }

        ChangeTheme(_data.theme);

        GameState.Instance.floor.gameObject.SetActive(true);
        // The floor is sized from bounds that include decorations so nothing placed hangs over its
        // edge.
        GameState.Instance.floor.ResizeToBounds(Instance.CalculateCurrentTrackBounds(true), trackFloorPadding);
        GameState.Instance.floor.DecorateFloor();
        // Outside play, Clear runs right after DecorateFloor.
        if (!_inGame)
            GameState.Instance.floor.Clear();

        // The sound source lists are emptied before the new pieces are collected, so none of the
        // old track's objects stay listed.
        fans.Clear();
        magnets.Clear();
        ambientObjects.Clear();
        GameState.buildingPieces.RefreshCurrentCounts();
        FindStartingPoint();
        // trackReady turns on only after the pieces exist, which is when Update may start working
        // with the lists.
        trackReady = true;
        GameState.Instance.triedPlaying = false;

        foreach (WindForce fan in trackHolder.GetComponentsInChildren<WindForce>(true))
        {
            fans.Add(fan);
        }

        foreach (MagnetForce magnet in trackHolder.GetComponentsInChildren<MagnetForce>(true))
        {
            magnets.Add(magnet);
        }

        foreach (AmbientSfx ao in trackHolder.GetComponentsInChildren<AmbientSfx>(true))
        {
            ambientObjects.Add(ao);
        }
    }

    /// <summary>
    /// A Start obstacle wins and stops the search; otherwise the last Tile03 track piece in
    /// dictionary order is used. Vector3.zero when neither is present.
    /// </summary>
    public void FindStartingPoint()
    {
        startingPoint = Vector3.zero;
        foreach (TrackPiece piece in currentTrackData.trackPieces.Values)
        {
            if (piece.instance != null)
            {
                if (piece.type == pieceType.Obstacle && piece.name.Equals("Start"))
                {
                    startingPoint = piece.instance.transform.position;
                    break;
                }
                else if (piece.type == pieceType.Track && piece.name.Equals("Tile03"))
                {
                    startingPoint = piece.instance.transform.position;
                }
            }
        }
    }

    /// <summary>
    /// Destroys every piece object, empties the dictionary and resets the building counts, and
    /// stops Update's per-frame work until the next build.
    /// </summary>
    public void ClearTrack()
    {
        trackReady = false;
        foreach (TrackPiece piece in currentTrackData.trackPieces.Values)
        {
            if (piece.instance != null)
                DestroyImmediate(piece.instance);
        }
        currentTrackData.trackPieces.Clear();
        GameState.buildingPieces.ClearCurrentCounts();
    }

    /// <summary>
    /// Sends Reset to every piece's root object; pieces without a receiver are skipped silently.
    /// </summary>
    public void ResetTrack()
    {
        foreach (TrackPiece piece in currentTrackData.trackPieces.Values)
        {
            if (piece.instance != null)
                piece.instance.SendMessage("Reset", null, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Hides the line on every Teleport piece.
    /// </summary>
    public void InitTrack()
    {
        foreach (TrackPiece piece in currentTrackData.trackPieces.Values)
        {
            if (piece.instance.GetComponent<Teleport>() != null)
                piece.instance.GetComponent<Teleport>().line.enabled = false;
        }
    }

    /// <summary>
    /// Turns the whole holder to the given angle around Y, then refreshes each piece's cached pose,
    /// bounds and floor texture angle to match.
    /// </summary>
    public void SetTrackAngle(float _yAngle)
    {
        trackHolder.transform.rotation = Quaternion.Euler(0f, _yAngle, 0f);
        foreach (TrackPiece piece in currentTrackData.trackPieces.Values)
        {
            if (piece.instance != null)
            {
                piece.CalcBounds();
                piece.UpdatePosRotScale();
                piece.UpdateTextureAngle(_yAngle);
            }
        }

        if (GameState.Instance != null)
            GameState.Instance.floor.transform.rotation = Quaternion.Euler(0f, 90f + _yAngle, 0f);
    }

    /// <summary>
    /// Registers an object that is already instantiated under the given id. Dictionary.Add throws
    /// when the id is in use, so callers take ids from GetAvailableTrackPieceIndex. The catalogue's
    /// current count is raised by one here.
    /// </summary>
    public TrackPiece AddTrackPiece(int _id, BuildingPieces.BuildingPiece _piece, GameObject _instance)
    {
        TrackPiece piece = new TrackPiece();
        piece.id = _id;
        piece.name = _piece.name;
        piece.type = _piece.type;
        piece.snapOnlyToFloor = _piece.snapOnlyToFloor;
        piece.maxCount = _piece.maxCount;
        piece.pos = _instance.transform.position;
        piece.rot = _instance.transform.rotation;
        piece.instance = _instance;
        piece.instance.transform.parent = trackHolder.transform;
        piece.childrenIds.Clear();
        piece.CalcBounds();

        piece.UpdateTextureAngle(0f);
        currentTrackData.trackPieces.Add(_id, piece);
        _piece.currentCount++;
        return piece;
    }

    /// <summary>
    /// Called for each piece BuildTrack creates. Counts coins, refreshes the cached transform and
    /// bounds, and raises the catalogue count, copying snapOnlyToFloor and maxCount from the
    /// catalogue when it knows the piece.
    /// </summary>
    public void UpdateTrackPiece(TrackPiece _piece)
    {
        if (_piece.name.Equals("Coin"))
            Instance.currentTrackData.coinCount++;
        _piece.CalcBounds();
        _piece.UpdatePosRotScale();
        _piece.UpdateTextureAngle(0f);
        BuildingPieces.BuildingPiece buildingPiece = GameState.buildingPieces.GetBuildingPiece(_piece.name, _piece.type);
        if (buildingPiece != null)
        {
            buildingPiece.currentCount++;
            _piece.snapOnlyToFloor = buildingPiece.snapOnlyToFloor;
            _piece.maxCount = buildingPiece.maxCount;
        }
    }

    /// <summary>
    /// Largest key plus one, so ids are never reused while a higher one exists: keys {0, 3, 7} give
    /// 8, and an empty track gives 0.
    /// </summary>
    public int GetAvailableTrackPieceIndex()
    {
        int i = -1;
        foreach (int key in currentTrackData.trackPieces.Keys)
        {
            if (key > i)
                i = key;
        }
        return i + 1;
    }

    /// <summary>
    /// The first piece tagged Start wins; otherwise the first Tile03 piece; Vector3.zero when
    /// neither is present.
    /// </summary>
    public Vector3 GetStartPos()
    {
        foreach (TrackPiece piece in currentTrackData.trackPieces.Values)
        {
            if (piece.instance.CompareTag("Start"))
                return piece.instance.transform.position;
        }

        foreach (TrackPiece piece in currentTrackData.trackPieces.Values)
        {
            if (piece.instance != null && piece.name.Equals("Tile03"))
                return piece.instance.transform.position;
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Matches the object itself, its parent, or its grandparent against each piece's root, so a
    /// click on a nested child still finds its piece. int.MinValue when nothing matches.
    /// </summary>
    public int GetTrackPieceId(GameObject _instance)
    {
        foreach (TrackPiece piece in currentTrackData.trackPieces.Values)
        {
            if (piece.instance == _instance)
                return piece.id;
            if (piece.instance == _instance.transform.parent.gameObject)
                return piece.id;
            if (_instance.transform.parent.gameObject.transform.parent != null && piece.instance == _instance.transform.parent.gameObject.transform.parent.gameObject)
                return piece.id;
        }

        return int.MinValue;
    }

    public TrackPiece GetTrackPieceWithId(int _id)
    {
        // Null for an unknown id instead of the exception the indexer would throw.
        if (!currentTrackData.trackPieces.ContainsKey(_id))
            return null;
        return currentTrackData.trackPieces[_id];
    }

    /// <summary>
    /// Removes one piece and plays the delete sound. The catalogue count is lowered with a floor of
    /// 0 before the counts are refreshed.
    /// </summary>
    public void DeleteTrackPiece(int _id)
    {
        if (!currentTrackData.trackPieces.ContainsKey(_id))
            return;

        BuildingPieces.BuildingPiece piece = GameState.buildingPieces.GetBuildingPiece(currentTrackData.trackPieces[_id].name, currentTrackData.trackPieces[_id].type);
        if (piece != null)
        {
            piece.currentCount = Mathf.Max(0, piece.currentCount - 1);
            GameState.buildingPieces.RefreshCurrentCounts();
        }

        if (currentTrackData.trackPieces[_id].type == pieceType.Track)
        {
            // Child entries are removed from the dictionary; the loop skips the piece's own id, so
            // it is not removed twice.
            for (int i = 0; i < currentTrackData.trackPieces[_id].childrenIds.Count; i++)
            {
                if (currentTrackData.trackPieces[_id].childrenIds[i] != _id)
                    currentTrackData.trackPieces.Remove(currentTrackData.trackPieces[_id].childrenIds[i]);
            }
            DestroyImmediate(currentTrackData.trackPieces[_id].instance);
            currentTrackData.trackPieces.Remove(_id);
        }
        else if (currentTrackData.trackPieces[_id].type == pieceType.Obstacle || currentTrackData.trackPieces[_id].type == pieceType.Decoration)
        {
            // An obstacle or decoration is first taken out of its parent's children list;
            // FindParentPieceId gives int.MinValue when there is no parent, which fails the >= 0
            // test.
            int parentPieceId = FindParentPieceId(_id);
            if (parentPieceId >= 0)
                currentTrackData.trackPieces[parentPieceId].childrenIds.Remove(_id);

            // A deleted Teleport unlinks its partner on both the component and the saved record,
            // so the partner is not saved pointing at a missing id.
            if (currentTrackData.trackPieces[_id].instance.GetComponent<Teleport>() && GetTrackPieceWithId(currentTrackData.trackPieces[_id].instance.GetComponent<Teleport>().linkedTeleportId) != null)
            {
                GetTrackPieceWithId(currentTrackData.trackPieces[_id].instance.GetComponent<Teleport>().linkedTeleportId).instance.GetComponent<Teleport>().SetLinkedId(-1, true);
                GetTrackPieceWithId(currentTrackData.trackPieces[_id].instance.GetComponent<Teleport>().linkedTeleportId).linkedId = -1;
            }

            DestroyImmediate(currentTrackData.trackPieces[_id].instance);
            currentTrackData.trackPieces.Remove(_id);
        }

        SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.uiObjectDelete, transform.position, sfxCategory.UI, sfxPriority.High);
    }

    public void RotateTrackPiece(int _id)
    {
        if (!currentTrackData.trackPieces.ContainsKey(_id))
            return;

        // Track pieces turn in 90-degree steps and everything else in 45-degree steps; multiplying
        // on the right turns about the object's own Y axis.
        float rotationAngle = currentTrackData.trackPieces[_id].type == pieceType.Track ? 90f : 45f;

        currentTrackData.trackPieces[_id].instance.transform.rotation *= Quaternion.Euler(0f, -rotationAngle, 0f);
        currentTrackData.trackPieces[_id].UpdatePosRotScale();

        SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.uiObjectRotate, transform.position, sfxCategory.UI, sfxPriority.High);
    }

    /// <summary>
    /// Moves the piece in 0.5 steps, clamped to 0..3, and returns the new height. Example: 2.8
    /// moved up gives 3.3, clamped to 3, so the sound pitch value is 1.
    /// </summary>
    public float ChangeTrackPieceHeight(int _id, int _direction)
    {
        if (!currentTrackData.trackPieces.ContainsKey(_id))
            return 0f;
        float y = currentTrackData.trackPieces[_id].instance.transform.position.y;
        y = Mathf.Clamp(y + _direction * 0.5f, 0f, 3f);
        currentTrackData.trackPieces[_id].instance.transform.position = new Vector3(currentTrackData.trackPieces[_id].instance.transform.position.x, y, currentTrackData.trackPieces[_id].instance.transform.position.z);
        currentTrackData.trackPieces[_id].UpdatePosRotScale();

        float pitchValue = Mathf.Clamp01(y / 3f);
        SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.uiObjectHeight, transform.position, sfxCategory.UI, sfxPriority.High, "height", pitchValue);

        return y;
    }

    /// <summary>
    /// Toggles the flag and flips the geometry again; a second mirror brings the shape back, each
    /// time on a fresh mesh copy.
    /// </summary>
    public void MirrorTrackPiece(int _id)
    {
        if (!currentTrackData.trackPieces.ContainsKey(_id))
            return;

        currentTrackData.trackPieces[_id].mirrored = !currentTrackData.trackPieces[_id].mirrored;

        MirrorMesh(currentTrackData.trackPieces[_id].instance);
        MirrorNonMesh(currentTrackData.trackPieces[_id].instance);
        
        currentTrackData.trackPieces[_id].UpdatePosRotScale();

        SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.uiObjectFlip, transform.position, sfxCategory.UI, sfxPriority.High);
    }

    /// <summary>
    /// Flips every mesh under the object along local X, skipping filters tagged NoMirror.
    /// </summary>
    private void MirrorMesh(GameObject _object)
    {
        MeshFilter[] meshes = _object.GetComponentsInChildren<MeshFilter>(true);
        foreach (MeshFilter mf in meshes)
        {
            if (!mf.CompareTag("NoMirror"))
            {
                // Each filter gets its own copy of the mesh before editing, so other objects that
                // share the original mesh keep their shape.
                mf.sharedMesh = Instantiate(mf.sharedMesh);

                Mesh sharedMesh = mf.sharedMesh;

                Vector3[] verts = sharedMesh.vertices;
                for (int v = 0; v < verts.Length; v++)
                {
                    verts[v] = new Vector3(-verts[v].x, verts[v].y, verts[v].z);
                }
                sharedMesh.vertices = verts;

                Vector3[] normals = sharedMesh.normals;
                for (int v = 0; v < normals.Length; v++)
                {
                    normals[v] = new Vector3(-normals[v].x, normals[v].y, normals[v].z);
                }
                sharedMesh.normals = normals;

                // Negating X turns the faces inside out; reversing the whole index array also
                // reverses each triangle's winding, which turns them back.
                sharedMesh.triangles = sharedMesh.triangles.Reverse().ToArray();

                sharedMesh.RecalculateBounds();

                // Child filters also move to the mirrored side of their parent; the root keeps its
                // position.
                if (mf.gameObject.GetInstanceID() != _object.GetInstanceID())
                {
                    mf.transform.localPosition = new Vector3(-mf.transform.localPosition.x, mf.transform.localPosition.y, mf.transform.localPosition.z);
                }

                // A mesh collider is pointed at the edited copy so collision matches what is
                // drawn.
                if (mf.gameObject.GetComponent<MeshCollider>() != null)
                {
                    mf.gameObject.GetComponent<MeshCollider>().sharedMesh = sharedMesh;
                }
            }
        }
    }

    /// <summary>
    /// Moves every child without a MeshFilter to the other side in local X; mesh children were
    /// already moved by MirrorMesh, so no object is moved twice.
    /// </summary>
    private void MirrorNonMesh(GameObject _object)
    {
        Transform[] nodes = _object.GetComponentsInChildren<Transform>(true);
        foreach (Transform node in nodes)
        {
            if (node.GetComponent<MeshFilter>() == null)
            {
                if (!node.CompareTag("NoMirror") && node.gameObject.GetInstanceID() != _object.GetInstanceID())
                {
                    node.localPosition = new Vector3(-node.localPosition.x, node.localPosition.y, node.localPosition.z);
                }
            }
        }
    }

    /// <summary>
    /// Pairs the teleport with the first other Teleport piece that has no partner, in dictionary
    /// order, setting the link on both ends; nothing happens if none is free.
    /// </summary>
    public void LinkTeleport(TrackPiece _teleport)
    {
        foreach (TrackPiece piece in currentTrackData.trackPieces.Values)
        {
            if (_teleport.instance.GetInstanceID() != piece.instance.GetInstanceID() && piece.instance.GetComponent<Teleport>() != null && piece.linkedId < 0)
            {
                _teleport.instance.GetComponent<Teleport>().SetLinkedId(piece.id, false);
                _teleport.linkedId = piece.id;
                piece.instance.GetComponent<Teleport>().SetLinkedId(_teleport.id, true);
                piece.linkedId = _teleport.id;
                break;
            }
        }
    }

    /// <summary>
    /// int.MinValue when no piece lists the id as a child, which DeleteTrackPiece treats as having
    /// no parent.
    /// </summary>
    public int FindParentPieceId(int _id)
    {
        foreach (TrackPiece piece in currentTrackData.trackPieces.Values)
        {
            for (int j = 0; j < piece.childrenIds.Count; j++)
            {
                if (piece.childrenIds[j] == _id)
                    return piece.id;
            }
        }
        return int.MinValue;
    }

    /// <summary>
    /// For each enabled Cap collider on a Track piece, looks for an identical cap elsewhere on the
    /// track; when one is found both cap objects are destroyed.
    /// </summary>
    public void RemoveCaps()
    {
        foreach (TrackPiece piece in currentTrackData.trackPieces.Values)
        {
            if (piece.instance.CompareTag("Track"))
            {
                BoxCollider[] boxColliders = piece.instance.GetComponentsInChildren<BoxCollider>();
                foreach (BoxCollider bc in boxColliders)
                {
                    // The null check matters because an earlier pass may already have destroyed
                    // this cap as someone else's match, and destroyed Unity objects compare equal
                    // to null.
                    if (bc != null && bc.enabled && bc.CompareTag("Cap"))
                    {
                        BoxCollider matchingCap = GetMatchingCap(bc);
                        if (matchingCap != null)
                        {
                            DestroyImmediate(matchingCap.gameObject);
                            DestroyImmediate(bc.gameObject);
                        }
                    }
                }

                MeshCollider[] meshColliders = piece.instance.GetComponentsInChildren<MeshCollider>();
                foreach (MeshCollider mc in meshColliders)
                {
                    if (mc != null && mc.enabled && mc.CompareTag("Cap"))
                    {
                        MeshCollider matchingCap = GetMatchingCap(mc);
                        if (matchingCap != null)
                        {
                            DestroyImmediate(matchingCap.gameObject);
                            DestroyImmediate(mc.gameObject);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Another enabled box Cap on a Track piece with the same world position, size and centre;
    /// Unity's Vector3 equality allows tiny float differences. Null when there is none.
    /// </summary>
    public BoxCollider GetMatchingCap(BoxCollider _cap)
    {
        foreach (TrackPiece piece in currentTrackData.trackPieces.Values)
        {
            if (piece.instance.CompareTag("Track"))
            {
                BoxCollider[] boxColliders = piece.instance.GetComponentsInChildren<BoxCollider>();
                foreach (BoxCollider bc in boxColliders)
                {
                    if (bc.enabled && bc.CompareTag("Cap"))
                    {
                        if (_cap.GetInstanceID() != bc.GetInstanceID())
                        {
                            if (_cap.transform.position == bc.transform.position)
                            {
                                if (_cap.size == bc.size)
                                {
                                    if (_cap.center == bc.center)
                                        return bc;
                                }
                            }
                        }
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Same search for mesh caps, compared by the world bounds of their renderers instead of
    /// collider fields.
    /// </summary>
    public MeshCollider GetMatchingCap(MeshCollider _cap)
    {
        foreach (TrackPiece piece in currentTrackData.trackPieces.Values)
        {
            if (piece.instance.CompareTag("Track"))
            {
                MeshCollider[] meshColliders = piece.instance.GetComponentsInChildren<MeshCollider>();
                foreach (MeshCollider mc in meshColliders)
                {
                    if (mc.enabled && mc.CompareTag("Cap"))
                    {
                        if (_cap.GetInstanceID() != mc.GetInstanceID())
                        {
                            if (_cap.GetComponent<MeshRenderer>().bounds.center == mc.GetComponent<MeshRenderer>().bounds.center)
                            {
                                if (_cap.GetComponent<MeshRenderer>().bounds.size == mc.GetComponent<MeshRenderer>().bounds.size)
                                    return mc;
                            }
                        }
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// True when every Coin obstacle reports pickedUp, including when the track has no coins at
    /// all.
    /// </summary>
    public bool AllCoinsPickedUp()
    {
        foreach (TrackPiece piece in currentTrackData.trackPieces.Values)
        {
            if (piece.type == pieceType.Obstacle && piece.name.Equals("Coin"))
            {
                if (!piece.instance.GetComponent<Coin>().pickedUp)
                    return false;
            }
        }

        return true;
    }

    public int GetPickedUpCoinsCount()
    {
        int coins = 0;

        foreach (TrackPiece piece in currentTrackData.trackPieces.Values)
        {
            if (piece.type == pieceType.Obstacle && piece.name.Equals("Coin"))
            {
                if (piece.instance.GetComponent<Coin>().pickedUp)
                    coins++;
            }
        }

        return coins;
    }

    /// <summary>
    /// Stores position, rotation and used-up state for the listed kinds of movable or breakable
    /// obstacle, so RestoreTrackState can put them back.
    /// </summary>
    public void SaveTrackState()
    {
        lastTrackState.Clear();
        foreach (TrackPiece piece in currentTrackData.trackPieces.Values)
        {
            if (piece.type == pieceType.Obstacle)
            {
                if (piece.name.Equals("Bomb") || piece.name.Equals("BoostPickup") || piece.name.Equals("CardboardBox") || piece.name.Equals("WoodenBox") || piece.name.Equals("IceSquare") || piece.name.Equals("Ice") || piece.name.Equals("Coin"))
                {
                    TrackPieceState state = new TrackPieceState();
                    state.id = piece.id;
                    state.pos = piece.instance.transform.position;
                    state.rot = piece.instance.transform.rotation;
                    state.enabled = true;

                    if (piece.name.Equals("Bomb") && piece.instance.GetComponent<Bomb>().exploded)
                    {
                        state.enabled = false;
                    }

                    if (piece.name.Equals("BoostPickup") && piece.instance.GetComponent<BoostPickup>().pickedUp)
                    {
                        state.enabled = false;
                    }

                    if (piece.name.Equals("WoodenBox") && piece.instance.GetComponent<WoodenBox>().broken)
                    {
                        state.enabled = false;
                    }

                    if (piece.name.Equals("IceSquare") || piece.name.Equals("Ice"))
                    {
                        if (piece.instance.GetComponent<Ice>().broken)
                        {
                            state.enabled = false;
                        }
                    }

                    if (piece.name.Equals("Coin") && piece.instance.GetComponent<Coin>().pickedUp)
                    {
                        state.enabled = false;
                    }

                    lastTrackState.Add(state);
                }
            }
        }
    }

    /// <summary>
    /// Moves each saved obstacle back and resets only those that were still intact when saved; ones
    /// already used up keep their current state.
    /// </summary>
    public void RestoreTrackState()
    {
        foreach (TrackPieceState state in lastTrackState)
        {
            TrackPiece piece = GetTrackPieceWithId(state.id);
            if (piece != null)
            {
                piece.instance.transform.position = state.pos;
                piece.instance.transform.rotation = state.rot;
                if (piece.name.Equals("Bomb") || piece.name.Equals("BoostPickup") || piece.name.Equals("WoodenBox") || piece.name.Equals("IceSquare") || piece.name.Equals("Ice") || piece.name.Equals("Coin"))
                {
                    if (state.enabled)
                    {
                        piece.instance.SendMessage("Reset", null, SendMessageOptions.DontRequireReceiver);
                    }
                }
                // Cardboard boxes are only moved back and have their rigidbody reset, not sent
                // Reset.
                if (piece.name.Equals("CardboardBox"))
                {
                    if (state.enabled)
                        piece.instance.GetComponent<CardboardBox>().ResetRigidbody();
                }
            }
        }
    }

    /// <summary>
    /// Stores track ids by position (track_c_ plus index) and each track's JSON under its id
    /// (track_s_ plus id), then packs and tested ids by position with their counts.
    /// </summary>
    public void SaveGoals()
    {
        if (goalsLoaded == false)
            return;

        int i = 0;
        PlayerPrefs.SetInt("track_num", inGameTracks.Count);
        foreach (Track track in inGameTracks)
        {
            PlayerPrefs.SetInt("track_c_" + i, track.trackId);
            string trackSaveString = JsonUtility.ToJson(track);
            PlayerPrefs.SetString("track_s_" + track.trackId, trackSaveString);
            i++;
        }

        PlayerPrefs.SetInt("pack_num", inGamePacks.Count);
        for (int j = 0; j < inGamePacks.Count; j++)
        {
            PlayerPrefs.SetInt("pack_" + j, inGamePacks[j]);
        }

        PlayerPrefs.SetInt("tested_num", testedLevelIds.Count);
        for (int j = 0; j < testedLevelIds.Count; j++)
        {
            PlayerPrefs.SetInt("tested_" + j, testedLevelIds[j]);
        }
    }

    /// <summary>
    /// Rebuilds lists from the keys SaveGoals writes. Empty strings are skipped, duplicate ids are
    /// dropped by AddInGameTrack, and the first stored track is always unlocked.
    /// </summary>
    public void LoadGoals()
    {
        Debug.Log("Loading goals from user prefs.");
        int trackNum = PlayerPrefs.GetInt("track_num", 0);
        inGameTracks.Clear();
        for (int i = 0; i < trackNum; i++)
        {
            int trackId = PlayerPrefs.GetInt("track_c_" + i);

            string trackLoadString = PlayerPrefs.GetString("track_s_" + trackId);
            if (!trackLoadString.Equals(string.Empty))
            {
                Track loadedTrack = JsonUtility.FromJson<Track>(trackLoadString);
                if (i == 0)
                    loadedTrack.unlocked = true;

                AddInGameTrack(loadedTrack);
            }
        }

        int packNum = PlayerPrefs.GetInt("pack_num", 0);
        inGamePacks.Clear();
        for (int i = 0; i < packNum; i++)
        {
            // Negative defaults mark keys that are missing, so those slots and any duplicates are
            // skipped.
            int packId = PlayerPrefs.GetInt("pack_" + i, -1);
            if (packId >= 0)
            {
                if (!inGamePacks.Contains(packId))
                    inGamePacks.Add(packId);
            }
        }

        int testedNum = PlayerPrefs.GetInt("tested_num", 0);
        testedLevelIds.Clear();
        for (int i = 0; i < testedNum; i++)
        {
            int levelId = PlayerPrefs.GetInt("tested_" + i, -1);
            if (levelId >= 0)
            {
                if (!testedLevelIds.Contains(levelId))
                    testedLevelIds.Add(levelId);
            }
        }

        goalsLoaded = true;
    }

    /// <summary>
    /// Clears progress, packs and tested ids, stores the empty lists (track_num becomes 0, so
    /// LoadGoals will read no tracks), then requests a pack again.
    /// </summary>
    public void ResetGoals()
    {
        int i = 0;
        foreach (Track track in inGameTracks)
        {
            track.unlocked = i == 0;
            for (int j = 0; j < 3; j++)
                track.goalUnlocked[j] = false;
            track.rating = 0;
            i++;
        }

        inGamePacks.Clear();
        testedLevelIds.Clear();

        inGameTracks.Clear();
        GameState.Instance.gameUI.UIMap.GetComponent<UIMap>().ClearPath();
        SaveGoals();

        // New pack unlock needs a path button at position 5 of each group of six, no locked tracks
        // and the chest opened: button 11 gives 11 % 6 = 5.
        bool unlockNewPack = GameState.currentPathButton % 6 == 5 && Instance.GetLockedInGameTrackCount() == 0 && GameState.pathChestOpened;
        DownloadNewPack(null, unlockNewPack);
    }

    /// <summary>
    /// Counts only the first three flags of each track.
    /// </summary>
    public int CompletedGoalsCount()
    {
        int count = 0;
        foreach (Track track in inGameTracks)
        {
            for (int j = 0; j < 3; j++)
            {
                if (track.goalUnlocked[j])
                    count++;
            }
        }
        return count;
    }

    private void OnDestroy()
    {
        // The rotation was written into the shared grass material, so it is put back to zero when
        // this component goes away.
        grassMaterial.SetFloat("_Angle", 0f);
    }

    /// <summary>
    /// Uploads the current editor track with the level type the editor UI holds.
    /// </summary>
    public void ShareLevel(TextMeshProUGUI _text, GameObject _parent)
    {
        Debug.Log("ShareLevel()");

        StartCoroutine(UploadAsync(currentTrackId, _text, GameState.Instance.gameUI.UIEditor.GetComponent<UIEditor>().levelType, _parent, currentTrackData));
    }

    /// <summary>
    /// Posts the saved replay for the level with the player's id, secret and the current
    /// playthrough's totals. Tag values come from currentPlaythrough, not from the file, so Init or
    /// UploadAsync must have set them first.
    /// </summary>
    public IEnumerator UploadReplay(int _trackId, levelType _levelType)
    {
        string replaypath = GameState.persistentDataPath + "/replay/replay_" + _trackId.ToString("D6") + ".bytes";
        if (_levelType == levelType.WIP)
            replaypath = GameState.persistentDataPath + "/replay/editor_replay_" + _trackId.ToString("D6") + ".bytes";
        if (_levelType == levelType.Downloaded)
            replaypath = GameState.persistentDataPath + "/downloaded/downloaded_replay_" + _trackId.ToString("D6") + ".bytes";

        if (!File.Exists(replaypath))
        {
            Debug.Log("file does not exist: " + replaypath);
            yield break;
        }
        BinaryReader breaderreplay = new BinaryReader(File.OpenRead(replaypath));

        WWWForm form = new WWWForm();
        Debug.Log("UploadReplay level:" + currentPlaythrough.levelCode + " levels:" + currentPlaythrough.levelHash);
        form.AddField("player", GameState.Instance.playerId);
        form.AddField("players", GameState.Instance.playerSecret);
        form.AddField("level", currentPlaythrough.levelCode);
        form.AddField("levels", currentPlaythrough.levelHash);
        form.AddField("replay_strokes", currentPlaythrough.strokes);
        form.AddField("deaths", currentPlaythrough.deaths);
        form.AddField("wallImpacts", currentPlaythrough.wallImpacts);
        form.AddField("replay_time", currentPlaythrough.totalTime.ToString());
        form.AddField("active_time", currentPlaythrough.activeTime.ToString());
        form.AddField("replay_playerLevel", currentPlaythrough.playerLevel);
        // The whole replay file is sent as binary form data and the reader is closed once the
        // bytes are taken.
        form.AddBinaryData("replay_file", FileIO.ReadAllBytes(breaderreplay), "user_replay", "application/octet-stream");
        breaderreplay.Close();

        WWW www = new WWW("https://api.example/rup", form);

        yield return www;

        if (www.error != null)
        {
            Debug.Log("UploadReplay error: " + www.error);
        }
        else
        {
            string response = www.text;
            // Server replies start with fail or success; the message after fail begins after the
            // keyword and one space.
            if (response.StartsWith("fail"))
            {
                string errorMessage = response.Substring(5);
                Debug.Log("UploadReplay errorMessage: " + errorMessage);
            }
            else if (response.StartsWith("success"))
            {
                Debug.Log("UploadReplay success!");
            }
        }
    }

    /// <summary>
    /// Posts the downloaded replay with tournament id and secret; only strokes and total time go
    /// with it.
    /// </summary>
    public IEnumerator UploadTournamentReplay(int _trackId, levelType _levelType)
    {
        if (_levelType != levelType.Downloaded)
            yield return false;

        string replaypath = GameState.persistentDataPath + "/downloaded/downloaded_replay_" + _trackId.ToString("D6") + ".bytes";

        if (!File.Exists(replaypath))
        {
            Debug.Log("file does not exist: " + replaypath);
            yield break;
        }
        BinaryReader breaderreplay = new BinaryReader(File.OpenRead(replaypath));

        WWWForm form = new WWWForm();
        form.AddField("player", GameState.Instance.playerId);
        form.AddField("players", GameState.Instance.playerSecret);
        form.AddField("level", currentPlaythrough.levelCode);
        form.AddField("levels", currentPlaythrough.levelHash);
        form.AddField("tid", GameState.currentTournamentId);
        form.AddField("secret", GameState.tournamentSecret);
        form.AddField("replay_strokes", currentPlaythrough.strokes);
        form.AddField("replay_time", currentPlaythrough.totalTime.ToString());
        form.AddBinaryData("replay_file", FileIO.ReadAllBytes(breaderreplay), "user_replay", "application/octet-stream");
        breaderreplay.Close();

        WWW www = new WWW("https://api.example/trup", form);

        yield return www;

        if (www.error != null)
        {
            Debug.Log("UploadTournamentReplay error: " + www.error);
        }
        else
        {
            string response = www.text;
            if (response.StartsWith("fail"))
            {
                string errorMessage = response.Substring(5);
                Debug.Log("UploadTournamentReplay errorMessage: " + errorMessage);
            }
            else if (response.StartsWith("success"))
            {
                // Text after success and its following space is taken as the player's position and
                // only logged.
                string position = response.Substring(8);
                Debug.Log("UploadTournamentReplay positionStr: " + position);
                Debug.Log("UploadTournamentReplay success!");
            }
        }
    }

    public void UploadLevelRating(int _trackId, int _rating)
    {
        StartCoroutine(UploadLevelRatingCoroutine(_trackId, _rating));
    }

    /// <summary>
    /// Sends one rating tagged with the level id and the MD5 of the downloaded file, so the server
    /// can tell which version was rated.
    /// </summary>
    public IEnumerator UploadLevelRatingCoroutine(int _trackId, int _rating)
    {
        string path = GameState.persistentDataPath + "/downloaded/" + _trackId + ".bytes";
        if (!File.Exists(path))
        {
            Debug.Log("file does not exist: " + path);
            yield return false;
        }

        WWWForm form = new WWWForm();
        form.AddField("player", GameState.Instance.playerId);
        form.AddField("players", GameState.Instance.playerSecret);
        form.AddField("level", _trackId);
        form.AddField("levels", CalculateMD5(path));
        form.AddField("rating", _rating);

        WWW www = new WWW("https://api.example/lrate", form);

        yield return www;

        if (www.error != null)
        {
            Debug.Log("UploadLevelRating error: " + www.error);
        }
        else
        {
            string response = www.text;
            if (response.StartsWith("fail"))
            {
                string errorMessage = response.Substring(5);
                Debug.Log("UploadLevelRating errorMessage: " + errorMessage);
            }
            else if (response.StartsWith("success"))
            {
                Debug.Log("UploadLevelRating success!");
            }
        }
    }

    /// <summary>
    /// Same display as GetLevelRating, but also keeps the counts in currentUpvotes and
    /// currentDownvotes.
    /// </summary>
    public void GetCurrentLevelRating(int _trackId, int _slotId, levelType _levelType, TextMeshProUGUI _upvotesText, TextMeshProUGUI _downvotesText, Image _upvotesImage, GameObject _courseRating, bool _show)
    {
        StartCoroutine(GetLevelRatingCoroutine(_trackId, _slotId, _levelType, delegate (int upvotes, int downvotes)
        {
            currentUpvotes = upvotes;
            currentDownvotes = downvotes;
            _upvotesText.text = upvotes.ToString();
            _downvotesText.text = downvotes.ToString();
            int totalCount = upvotes + downvotes;
            // The fill is the upvote share: 3 up and 1 down give 0.75; with no votes it sits at
            // 0.5.
            if (totalCount > 0)
                _upvotesImage.fillAmount = upvotes / (float)(upvotes + downvotes);
            else
                _upvotesImage.fillAmount = 0.5f;

            if (_show)
                _courseRating.SetActive(true);
        }));
    }

    public void GetLevelRating(int _trackId, int _slotId, levelType _levelType, TextMeshProUGUI _upvotesText, TextMeshProUGUI _downvotesText, Image _upvotesImage, GameObject _courseRating, bool _show)
    {
        StartCoroutine(GetLevelRatingCoroutine(_trackId, _slotId, _levelType, delegate (int upvotes, int downvotes)
        {
            Debug.Log("GetLevelRatingCoroutine finished: " + upvotes + "/" + downvotes);
            _upvotesText.text = upvotes.ToString();
            _downvotesText.text = downvotes.ToString();
            int totalCount = upvotes + downvotes;
            if (totalCount > 0)
                _upvotesImage.fillAmount = upvotes / (float)(upvotes + downvotes);
            else
                _upvotesImage.fillAmount = 0.5f;

            if (_show)
                _courseRating.SetActive(true);
        }));
    }

    /// <summary>
    /// Hashes the local file and asks the server for counts. The callback always runs, with 0 and 0
    /// after any network or server failure.
    /// </summary>
    public IEnumerator GetLevelRatingCoroutine(int _trackId, int _slotId, levelType _levelType, System.Action<int, int> callback)
    {
        int upvotes = 0;
        int downvotes = 0;
        string path = GameState.persistentDataPath + "/editor_track_" + _slotId.ToString("D6") + ".bytes";
        if (_levelType == levelType.Downloaded || _levelType == levelType.InGame)
            path = GameState.persistentDataPath + "/downloaded/" + _trackId + ".bytes";

        if (!File.Exists(path))
        {
            Debug.Log("file does not exist: " + path);
            yield return false;
        }

        WWWForm form = new WWWForm();
        form.AddField("level", _trackId);
        form.AddField("levels", CalculateMD5(path));

        WWW www = new WWW("https://api.example/getrating", form);

        yield return www;

        if (www.error != null)
        {
            Debug.Log("GetLevelRating error: " + www.error);
        }
        else
        {
            string response = www.text;
            if (response.StartsWith("fail"))
            {
                string errorMessage = response.Substring(5);
                Debug.Log("errorMessage: " + errorMessage);
            }
            else if (response.StartsWith("success"))
            {
                // Success replies carry the counts as the second and third space-separated words.
                string[] parts = response.Split(new string[] { " " }, System.StringSplitOptions.None);
                upvotes = int.Parse(parts[1]);
                downvotes = int.Parse(parts[2]);
                Debug.Log("GetLevelRating: " + upvotes + "/" + downvotes);
            }
        }

        callback.Invoke(upvotes, downvotes);
    }

    /// <summary>
    /// Uploads the level and its screenshot with piece statistics, then reports to _parent through
    /// UploadFinished: -1 without LevelInfo, -2 on a network error, -3 when the server refuses, 1
    /// on success.
    /// </summary>
    private IEnumerator UploadAsync(int _trackId, TextMeshProUGUI _text, levelType _levelType, GameObject _parent, TrackData _data)
    {
        _text.text = "Sharing level..";

        string path = GameState.persistentDataPath + "/editor_track_" + _trackId.ToString("D6") + ".bytes";
        string imagepath = GameState.persistentDataPath + "/editor_track_" + _trackId.ToString("D6") + ".jpg";
        if (_levelType == levelType.Downloaded)
        {
            path = GameState.persistentDataPath + "/downloaded/" + _trackId + ".bytes";
            imagepath = GameState.persistentDataPath + "/downloaded/" + _trackId + ".jpg";
        }
        if (!File.Exists(path))
        {
            Debug.Log("file does not exist: " + path);
            yield break;
        }
        Debug.Log("Uploading track from " + path);
        GameState.LevelInfo currentTrackInfo = GetEditorTrackInfo(currentTrackId);
        if (currentTrackInfo == null)
            _parent.SendMessage("UploadFinished", -1, SendMessageOptions.RequireReceiver);
        else
        {
            BinaryReader breaderimage = new BinaryReader(File.OpenRead(imagepath));
            BinaryReader breader = new BinaryReader(File.OpenRead(path));
            string fileName = "user_level";
            WWWForm form = new WWWForm();
            form.AddField("player", GameState.Instance.playerId);

            form.AddField("players", GameState.Instance.playerSecret);
            form.AddField("name", _data.levelName);
            form.AddField("theme", _data.theme);
            form.AddField("mode", _data.levelMode);
            form.AddField("edit_time", Mathf.FloorToInt(_data.editTime));
            form.AddField("piece_count", _data.trackPieces.Count);
            int trackCount = 0;
            int decorationCount = 0;
            int obstacleCount = 0;

            // Pieces are counted by type; types outside the three named here still count in
            // piece_count but not in any of these.
            foreach (TrackPiece piece in _data.trackPieces.Values)
            {
                if (piece != null)
                {
                    if (piece.type == pieceType.Track)
                        trackCount++;
                    if (piece.type == pieceType.Decoration)
                        decorationCount++;
                    if (piece.type == pieceType.Obstacle)
                        obstacleCount++;
                }
            }

            form.AddField("obstacle_count", obstacleCount);
            form.AddField("decoration_count", decorationCount);
            form.AddField("track_count", trackCount);
            form.AddField("info", CalculateMD5(path));
            form.AddField("editor_version", GameState.editorVersion);
            form.AddBinaryData("level_file", FileIO.ReadAllBytes(breader), fileName, "application/octet-stream");
            form.AddBinaryData("level_image_file", FileIO.ReadAllBytes(breaderimage), fileName + "_image", "image/png");
            breader.Close();
            breaderimage.Close();

            WWW www = new WWW("https://api.example/lup", form);
            yield return www;
            if (www.error != null)
            {
                _parent.SendMessage("UploadFinished", -2, SendMessageOptions.RequireReceiver);
                Debug.Log("error: " + www.error);
                _text.text = "Error: " + www.error;
            }
            else
            {
                string response = www.text;
                Debug.Log("response: " + response);
                if (response.StartsWith("fail"))
                {
                    string errorMessage = response.Substring(5);
                    Debug.Log("errorMessage: " + errorMessage);
                    _parent.SendMessage("UploadFinished", -3, SendMessageOptions.RequireReceiver);
                    _text.text = "Error: " + errorMessage;
                }
                else if (response.StartsWith("success"))
                {
                    // The five characters after success and a space are the new level code.
                    string levelCode = response.Substring(8, 5);
                    Debug.Log("levelCode: " + levelCode);
                    currentTrackInfo.levelCode = levelCode;
                    currentTrackInfo.type = levelType.Shared;
                    GameState.Instance.SaveBase();
                    _text.text = "Level code is " + levelCode.ToUpper();

                    // Converting the code gives the numeric id the replay is tagged with before
                    // the replay upload starts.
                    int levelUid = LevelCodeToLevelId(levelCode);
                    Debug.Log("level universal ID is " + levelUid);

                    currentPlaythrough.levelCode = levelUid;
                    currentPlaythrough.levelHash = CalculateMD5(path);
                    StartCoroutine(UploadReplay(_trackId, _levelType));

                    _parent.SendMessage("UploadFinished", 1, SendMessageOptions.RequireReceiver);
                }
            }
        }
    }

    /// <summary>
    /// Downloads by numeric id; the callback's flag is true on error. On success a Downloaded
    /// LevelInfo is added whose file id is the level id itself, and its code is rebuilt from that
    /// id.
    /// </summary>
    public void DownloadLevel(int _levelID, TextMeshProUGUI _downloadInfoText)
    {
        StartCoroutine(DownloadLevelAsync(_levelID, _downloadInfoText, delegate (bool errorCode)
        {
            if (!errorCode)
            {
                GameState.LevelInfo newLevelInfo = new GameState.LevelInfo();
                newLevelInfo.type = levelType.Downloaded;
                newLevelInfo.levelCode = LevelIdToLevelCode(_levelID);
                newLevelInfo.levelName = string.Empty;
                newLevelInfo.fileId = _levelID;
                GameState.Instance.editorLevels.Add(newLevelInfo);
                GameState.Instance.SaveBase();
                _downloadInfoText.text = "Downloaded";
            }
            else
            {
                _downloadInfoText.text = "Level with this code does not exist.";
            }

            GameState.Instance.gameUI.UIEditorMenu.GetComponent<UIEditorMenu>().SelectFilter(levelType.Downloaded);
        }));
    }

    /// <summary>
    /// Fetches the level file and then its image; each half reports progress as 0..50% and
    /// 50..100%, and a body containing &lt;Error&gt; or no bytes counts as failure.
    /// </summary>
    private IEnumerator DownloadLevelAsync(int _levelId, TextMeshProUGUI _downloadInfoText, System.Action<bool> callback)
    {
        bool error = false;
        if (!Directory.Exists(GameState.persistentDataPath + "/downloaded/"))
            Directory.CreateDirectory(GameState.persistentDataPath + "/downloaded/");
        WWW www = new WWW("https://s3.amazonaws.com/example-bucket/levels/" + _levelId + ".bytes");

        while (!www.isDone)
        {
            if (_downloadInfoText != null)
                _downloadInfoText.text = "Downloading.. " + (www.progress * 50f).ToString() + "%";
            yield return null;
        }
        if (www.text.Contains("<Error>") || (www.bytes.Length <= 0))
        {
            error = true;
        }
        else
        {
            string path = GameState.persistentDataPath + "/downloaded/" + _levelId + ".bytes";
            File.WriteAllBytes(path, www.bytes);
        }

        WWW wwwimage = new WWW("https://s3.amazonaws.com/example-bucket/levels/" + _levelId + ".jpg");
        while (!wwwimage.isDone)
        {
            if (_downloadInfoText != null)
                _downloadInfoText.text = "Downloading.. " + (50f + wwwimage.progress * 50f).ToString() + "%";
            yield return null;
        }
        if (wwwimage.text.Contains("<Error>") || (wwwimage.bytes.Length <= 0))
        {
            error = true;
        }
        else
        {
            string path = GameState.persistentDataPath + "/downloaded/" + _levelId + ".jpg";
            File.WriteAllBytes(path, wwwimage.bytes);
        }
        // The flag is true if either file failed; the level file may already be saved when only
        // the image fails.
        callback.Invoke(error);
    }    

    public void DownloadNewPack(TextMeshProUGUI _downloadInfoText, bool _everythingOpened)
    {
        if (!newPackDownloading)
        {
            Debug.Log("DownloadNewPack");
            StartCoroutine(DownloadNewPackCoroutine(_downloadInfoText, _everythingOpened));
        }
    }

    /// <summary>
    /// Downloads the list of pack ids, takes the first one not merged yet, downloads that pack,
    /// adds its tracks and starts each level download without waiting for it.
    /// </summary>
    public IEnumerator DownloadNewPackCoroutine(TextMeshProUGUI _downloadInfoText, bool _everythingOpened)
    {
        newPackDownloading = true;
        string pathPrefix = "https://s3.amazonaws.com/example-bucket/packs/";
        yield return StartCoroutine(DownloadFileAsync(pathPrefix + "pack_ids.txt", "pack_ids.bytes", _downloadInfoText, delegate (bool errorCode)
        {
        }));

        string path = GameState.persistentDataPath + "/downloaded/pack_ids.bytes";
        if (!File.Exists(path))
        {
            if (GameState.Instance.gameUI.UIMap.activeSelf && !Debug.isDebugBuild)
                GameState.Instance.gameUI.ShowDialogue("Connection Error", "Unable to download new levels. Check your internet connection and try again.");
            newPackDownloading = false;
            yield break;
        }

        string packId = string.Empty;

        using (StreamReader inp_stm = new StreamReader(File.OpenRead(path)))
        {
            while (!inp_stm.EndOfStream)
            {
                string inp_ln = inp_stm.ReadLine();
                if (inp_ln.Length > 0)
                {
                    // int.Parse throws on a non-numeric line, which ends the coroutine with the
                    // flag still set.
                    if (!inGamePacks.Contains(int.Parse(inp_ln)))
                    {
                        packId = inp_ln;
                        break;
                    }
                }
            }
        }

        if (!packId.Equals(string.Empty))
        {
            yield return StartCoroutine(DownloadFileAsync(pathPrefix + "pack_" + packId + ".txt", "pack_" + packId + ".bytes", _downloadInfoText, delegate (bool errorCode)
            {
            }));

            string packPath = GameState.persistentDataPath + "/downloaded/pack_" + packId + ".bytes";
            if (!File.Exists(packPath))
            {
                if (GameState.Instance.gameUI.UIMap.activeSelf && !Debug.isDebugBuild)
                    GameState.Instance.gameUI.ShowDialogue("Connection Error", "Unable to download new levels. Check your internet connection and try again.");
                newPackDownloading = false;
                yield break;
            }

            // The pack counts as merged once its file is present, before its track levels have
            // arrived.
            if (!inGamePacks.Contains(int.Parse(packId)))
                inGamePacks.Add(int.Parse(packId));

            using (StreamReader inp_stm = new StreamReader(File.OpenRead(packPath)))
            {
                // The first line of a pack file is a header and is skipped.
                string header = inp_stm.ReadLine();

                while (!inp_stm.EndOfStream)
                {
                    string inp_ln = inp_stm.ReadLine();
                    string[] parts = inp_ln.Split(new string[] { " " }, System.StringSplitOptions.None);
                    Debug.Log(inp_ln);
                    if (GetInGameTrackWithId(int.Parse(parts[0])) == null)
                    {
                        // Each pack line holds id, par, time, deaths, wall impacts and secret
                        // separated by single spaces; tracks already listed are left as they are.
                        AddInGameTrack(new Track(int.Parse(parts[0]), string.Empty, false, int.Parse(parts[1]), float.Parse(parts[2]), int.Parse(parts[3]), int.Parse(parts[4]), parts[5]));
                        StartCoroutine(DownloadLevelAsync(int.Parse(parts[0]), _downloadInfoText, delegate (bool errorCode)
                        {
                        }));
                    }
                }
            }

            // The map path is rebuilt only when the chest screen is not showing; with
            // _everythingOpened the map is also reinitialised to show the new track.
            if (!GameState.Instance.gameUI.UIOpenChest.activeSelf)
            {
                GameState.Instance.gameUI.UIMap.GetComponent<UIMap>().RebuildPath();
                if (_everythingOpened)
                {
                    GameState.Instance.newTrackUnlocked = true;
                    GameState.Instance.gameUI.UIMap.GetComponent<UIMap>().Init();
                }
            }
        }
        else
        {
            if (GameState.Instance.gameUI.UIMap.activeSelf && !Debug.isDebugBuild)
                GameState.Instance.gameUI.ShowDialogue("Connection Error", "Unable to download new levels. Check your internet connection and try again.");
        }
        newPackDownloading = false;
    }

    /// <summary>
    /// Ignored while a test pack download runs; the flag is cleared inside the inner callback
    /// before the caller's callback runs.
    /// </summary>
    public void DownloadTestPack(TextMeshProUGUI _downloadInfoText, System.Action<bool> callback)
    {
        if (!newTestPackDownloading)
        {
            StartCoroutine(DownloadTestPackCoroutine(_downloadInfoText, delegate (bool errorCode)
            {
                callback.Invoke(errorCode);
            }));
        }
    }

    public IEnumerator DownloadTestPackCoroutine(TextMeshProUGUI _downloadInfoText, System.Action<bool> callback)
    {
        newTestPackDownloading = true;
        string pathPrefix = "https://s3.amazonaws.com/example-bucket/packs/";
        yield return StartCoroutine(DownloadFileAsync(pathPrefix + "test_pack.txt", "test_pack.bytes", _downloadInfoText, delegate (bool errorCode)
        {
            newTestPackDownloading = false;
            callback.Invoke(errorCode);
        }));
    }

    /// <summary>
    /// Returns the first test level not yet tested and not already an in-game track, storing it in
    /// currentGoodBadTrack as unlocked. A missing list file starts a download that rechecks on
    /// success and returns -1 now; a missing level file starts its download but the id is still
    /// returned.
    /// </summary>
    public int GetTestLevelId()
    {
        string path = GameState.persistentDataPath + "/downloaded/test_pack.bytes";
        Debug.Log("Loading test pack ids from " + path);

        if (!File.Exists(path))
        {
            DownloadTestPack(null, delegate (bool errorCode)
            {
                if (!errorCode)
                {
                    GameState.Instance.gameUI.UIMap.GetComponent<UIMap>().CheckGoodOrBadLevel();
                }
            });
            return -1;
        }

        using (StreamReader inp_stm = new StreamReader(File.OpenRead(path)))
        {
            while (!inp_stm.EndOfStream)
            {
                string inp_ln = inp_stm.ReadLine();
                string[] parts = inp_ln.Split(new string[] { " " }, System.StringSplitOptions.None);
                int levelId = int.Parse(parts[0]);
                if (!testedLevelIds.Contains(levelId))
                {
                    if (GetInGameTrackWithId(levelId) == null)
                    {
                        currentGoodBadTrack = new Track(int.Parse(parts[0]), string.Empty, true, int.Parse(parts[1]), float.Parse(parts[2]), int.Parse(parts[3]), int.Parse(parts[4]), parts[5]);
                        string levelPath = GameState.persistentDataPath + "/downloaded/" + levelId + ".bytes";
                        if (!File.Exists(levelPath))
                        {
                            StartCoroutine(DownloadLevelAsync(levelId, null, delegate (bool errorCode)
                            {
                                if (errorCode)
                                    GameState.Instance.gameUI.ShowDialogue("Connection Error", "Unable to download level. Check your internet connection and try again.");
                            }));
                        }
                        return levelId;
                    }
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this reads: (ended and prize claimed) or no tournament
    /// yet or (ended with no time recorded).
    /// </summary>
    public void GetNewTournament()
    {
        DateTime currentTimeUTC = DateTime.UtcNow;
        TimeSpan timeLeft = GameState.currentTournamentEnd - currentTimeUTC;
        if (timeLeft.TotalSeconds <= 0 && GameState.tournamentPrizeClaimed || GameState.currentTournamentId == 0 || (timeLeft.TotalSeconds <= 0 && GameState.currentTournamentTime == float.MaxValue))
        {
            DownloadTournamentInfo(null);
        }
    }

    /// <summary>
    /// Adopts the tournament in the local info file when there is none yet, or when it differs and
    /// the old one is either claimed or has no recorded time; otherwise the current tournament
    /// stays.
    /// </summary>
    public void CheckTournament()
    {
        string start;
        int duration;
        string secret;
        int levelId = 0;
        int id = GetTournamentInfo(out start, out duration, out levelId, out secret);
        if (id > 0)
        {
            if (GameState.currentTournamentId == 0)
            {
                GameState.currentTournamentId = id;
                GameState.tournamentSecret = secret;
                GameState.tournamentPrizeClaimed = false;
                GameState.currentTournamentPosition = 0;
                GameState.currentTournamentTime = float.MaxValue;
                // The start must match the exact pattern year-month-day hours:minutes:seconds
                // followed by +00:00, and the end is start plus duration hours.
                GameState.currentTournamentEnd = DateTime.ParseExact(start, "yyyy-MM-dd HH:mm:ss+00:00", null).AddHours(duration);
                GameState.Instance.SaveBase();
            }
            else if (GameState.currentTournamentId > 0 && GameState.currentTournamentId != id)
            {
                if (GameState.tournamentPrizeClaimed || GameState.currentTournamentTime == float.MaxValue)
                {
                    GameState.currentTournamentId = id;
                    GameState.tournamentSecret = secret;
                    GameState.tournamentPrizeClaimed = false;
                    GameState.currentTournamentPosition = 0;
                    GameState.currentTournamentTime = float.MaxValue;
                    GameState.currentTournamentEnd = DateTime.ParseExact(start, "yyyy-MM-dd HH:mm:ss+00:00", null).AddHours(duration);
                    GameState.Instance.SaveBase();
                }
            }
        }
    }

    public void DownloadTournamentInfo(TextMeshProUGUI _downloadInfoText)
    {
        Debug.Log("DownloadTournamentInfo");
        StartCoroutine(DownloadTournamentInfoCoroutine(_downloadInfoText));
    }

    public int GetTournamentInfo()
    {
        string tournamentStart;
        int duration;
        string tournamentSecret;
        int levelId;
        return GetTournamentInfo(out tournamentStart, out duration, out levelId, out tournamentSecret);
    }

    /// <summary>
    /// Only the first line of the info file is used: id, level id, date, time, duration in hours,
    /// secret. A missing or empty file starts a fresh download and returns -1, leaving the out
    /// values at their defaults.
    /// </summary>
    public int GetTournamentInfo(out string _tournamentStart, out int _duration, out int _levelId, out string _secret)
    {
        _tournamentStart = string.Empty;
        _duration = 0;
        _levelId = -1;
        _secret = string.Empty;

        string path = GameState.persistentDataPath + "/downloaded/tournament_info.bytes";
        Debug.Log("Loading tournament info from " + path);

        if (!File.Exists(path))
        {
            DownloadTournamentInfo(null);
            return -1;
        }

        using (StreamReader inp_stm = new StreamReader(File.OpenRead(path)))
        {
            while (!inp_stm.EndOfStream)
            {
                string inp_ln = inp_stm.ReadLine();
                string[] parts = inp_ln.Split(new string[] { " " }, System.StringSplitOptions.None);
                Debug.Log(inp_ln);

                int id = int.Parse(parts[0]);
                string datePart = parts[2];
                string timePart = parts[3];
                _secret = parts[5];

                _levelId = int.Parse(parts[1]);
                _duration = int.Parse(parts[4]);
                _tournamentStart = datePart + " " + timePart;

                // The tournament level is fetched in the background when not yet present; an error
                // dialogue is shown only if none is already open.
                string levelPath = GameState.persistentDataPath + "/downloaded/" + _levelId + ".bytes";
                if (!File.Exists(levelPath))
                {
                    StartCoroutine(DownloadLevelAsync(_levelId, null, delegate (bool errorCode)
                    {
                        if (errorCode && !GameState.Instance.gameUI.UIDialogue.activeSelf)
                            GameState.Instance.gameUI.ShowDialogue("Connection Error", "Unable to download level. Check your internet connection and try again.");
                    }));
                }

                return id;
            }
        }

        DownloadTournamentInfo(null);
        return -1;
    }

    /// <summary>
    /// Downloads the info file and then reapplies it with CheckTournament, whether or not the
    /// download succeeded.
    /// </summary>
    public IEnumerator DownloadTournamentInfoCoroutine(TextMeshProUGUI _downloadInfoText)
    {
        string pathPrefix = "https://s3.amazonaws.com/example-bucket/tournament/";
        yield return StartCoroutine(DownloadFileAsync(pathPrefix + "tournament_info.txt", "tournament_info.bytes", _downloadInfoText, delegate (bool errorCode)
        {
        }));
        CheckTournament();
    }

    public void DownloadTournamentLeaderboards(int _tournamentId, System.Action<bool> callback)
    {
        Debug.Log("DownloadTournamentLeaderboards");
        StartCoroutine(DownloadTournamentLeaderboardsCoroutine(_tournamentId, delegate (bool errorCode)
        {
            callback.Invoke(errorCode);
        }));
    }

    public IEnumerator DownloadTournamentLeaderboardsCoroutine(int _tournamentId, System.Action<bool> callback)
    {
        string pathPrefix = "https://s3.amazonaws.com/example-bucket/tournament/";
        yield return StartCoroutine(DownloadFileAsync(pathPrefix + _tournamentId + "/leaderboard.txt", "leaderboard.bytes", null, delegate (bool errorCode)
        {
            callback.Invoke(errorCode);
        }));
    }

    public void DownloadTournamentReplay(int _tournamentId, int _playerId)
    {
        Debug.Log("DownloadTournamentReplay");
        StartCoroutine(DownloadTournamentReplayCoroutine(_tournamentId, _playerId));
    }

    /// <summary>
    /// Saves the replay under a name built from tournament and player ids; the result is ignored.
    /// </summary>
    public IEnumerator DownloadTournamentReplayCoroutine(int _tournamentId, int _playerId)
    {
        string pathPrefix = "https://s3.amazonaws.com/example-bucket/tournament/";
        yield return StartCoroutine(DownloadFileAsync(pathPrefix + _tournamentId + "/replay_" + _tournamentId + "_" + _playerId + ".bytes", "tournament_replay_" + _tournamentId + "_" + _playerId + ".bytes", null, delegate (bool errorCode)
        {
        }));
    }

    public void GetTournamentPosition(int _tournamentId, string _tournamentSecret, System.Action<int, bool> callback)
    {
        StartCoroutine(GetTournamentPositionCoroutine(_tournamentId, _tournamentSecret, delegate (int position, bool error)
        {
            Debug.Log("GetTournamentPosition finished: " + position + " error:" + error);
            callback.Invoke(position, error);
        }));
    }

    /// <summary>
    /// error starts true and is cleared only by a success reply, so the callback always runs, with
    /// position 0 on any failure.
    /// </summary>
    public IEnumerator GetTournamentPositionCoroutine(int _tournamentId, string _tournamentSecret, System.Action<int, bool> callback)
    {
        int position = 0;
        bool error = true;

        WWWForm form = new WWWForm();
        form.AddField("player", GameState.Instance.playerId);
        form.AddField("players", GameState.Instance.playerSecret);
        form.AddField("tid", _tournamentId);
        form.AddField("secret", _tournamentSecret);

        WWW www = new WWW("https://api.example/tpos", form);

        yield return www;

        if (www.error != null)
        {
            Debug.Log("GetTournamentPosition error: " + www.error);
        }
        else
        {
            string response = www.text;
            if (response.StartsWith("fail"))
            {
                string errorMessage = response.Substring(5);
                Debug.Log("errorMessage: " + errorMessage);
            }
            else if (response.StartsWith("success"))
            {
                error = false;
                position = int.Parse(response.Substring(8));
            }
        }

        callback.Invoke(position, error);
    }

    /// <summary>
    /// Generic download into the downloaded folder under _targetPath; the same &lt;Error&gt; and
    /// empty-body checks decide failure, and the optional text shows progress only up to 50%.
    /// </summary>
    private IEnumerator DownloadFileAsync(string _url, string _targetPath, TextMeshProUGUI _downloadInfoText, System.Action<bool> callback)
    {
        bool error = false;
        if (!Directory.Exists(GameState.persistentDataPath + "/downloaded/"))
            Directory.CreateDirectory(GameState.persistentDataPath + "/downloaded/");
        WWW www = new WWW(_url);

        while (!www.isDone)
        {
            if (_downloadInfoText != null)
                _downloadInfoText.text = "Downloading.. " + (www.progress * 50f).ToString() + "%";
            yield return null;
        }
        if (www.text.Contains("<Error>") || (www.bytes.Length <= 0))
        {
            error = true;
        }
        else
        {
            string path = GameState.persistentDataPath + "/downloaded/" + _targetPath;
            File.WriteAllBytes(path, www.bytes);
        }

        if (_downloadInfoText != null)
        {
            if (!error)
                _downloadInfoText.text = "Downloaded";
            else
                _downloadInfoText.text = "Level with this code does not exist.";
        }

        callback.Invoke(error);
    }

    /// <summary>
    /// Applies the theme to the shared grass and wall materials, changing every object that uses
    /// them; the theme number must be a valid index into the texture and both colour arrays.
    /// </summary>
    public void ChangeTheme(int _theme)
    {
        currentTrackData.theme = _theme;
        foreach (Material gm in grassMaterials)
        {
            gm.mainTexture = grassTextures[currentTrackData.theme];
        }
        foreach (Material wm in wallMaterials)
        {
            wm.SetColor("_ColorBottom", wallBottomColors[currentTrackData.theme]);
            wm.SetColor("_ColorTop", wallTopColors[currentTrackData.theme]);
        }
    }

    /// <summary>
    /// Reads the code as a base-33 number over the alphabet below, last character lowest. Example:
    /// "aaabb" is 1×33 + 1 = 34. A character outside the alphabet gives -1 for that digit.
    /// </summary>
    public static int LevelCodeToLevelId(string _levelCode)
    {
        string dict = "abcdefghijkmnopqrstuvwxyz23456789";
        int length = _levelCode.Length;
        int returnVal = 0;

        for (int i = 0; i < length; i++)
        {
            int digit = dict.IndexOf(_levelCode.Substring(length - i - 1, 1));
            returnVal += digit * (int)Math.Pow(dict.Length, i);
        }

        return returnVal;
    }

    /// <summary>
    /// Writes the id in base 33 and left-pads to five characters with the zero digit "a": 34 gives
    /// "bb", then "aaabb". Ids needing more than five digits keep their length.
    /// </summary>
    public static string LevelIdToLevelCode(int _levelId)
    {
        string result = string.Empty;
        string dict = "abcdefghijkmnopqrstuvwxyz23456789";
        int radix = dict.Length;

        do
        {
            result = dict[_levelId % radix] + result;
            _levelId /= radix;
        }
        while (_levelId > 0);

        int iterations = 5 - result.Length;
        for (int i = 0; i < iterations; i++)
            result = "a" + result;

        return result;
    }

    /// <summary>
    /// Lowercase hex MD5 of the file, 32 characters without dashes; an empty string when the file
    /// does not exist.
    /// </summary>
    public static string CalculateMD5(string filename)
    {
        if (!File.Exists(filename))
            return string.Empty;

        using (var md5 = System.Security.Cryptography.MD5.Create())
        {
            using (var stream = File.OpenRead(filename))
            {
                var hash = md5.ComputeHash(stream);
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }
}
