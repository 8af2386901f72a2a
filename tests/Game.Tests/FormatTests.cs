/*
 * Checks the game's stored formats and id rules by calling TrackManager and GameState directly
 * inside a Play, mostly without driving the UI. Level files are saved and loaded back, older level
 * versions are written byte by byte with BinaryWriter and read under their version gates, and a
 * replay is recorded, saved and loaded. Level codes are checked against ids over their whole
 * range, a shared level is checked against the server's data folder, and GetEmptyFileId is checked
 * against listed levels and leftover files. The last test saves progress with SaveBase, clears the
 * statics and checks that a new Play restores them.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The rules the game rests on: level and replay files, level codes, and what a restart keeps.
public class FormatTests
{
    static TrackManager Tm { get { return TrackManager.Instance; } }

    // A WIP level as the editor menu lists it: pieces added out of type order, a teleport pair, a carrot.
    static TrackManager.TrackData NewLevel(int _mode, out int _fileId)
    {
        // The id is taken before the entry is added, so the listed level and its file share it.
        _fileId = GameState.Instance.GetEmptyFileId();
        GameState.Instance.editorLevels.Add(new GameState.LevelInfo { type = levelType.WIP, levelCode = string.Empty, fileId = _fileId, levelName = "Hills", levelMode = _mode });
        // editTime 12.3 comes back as 13 after a round trip, so the loaded edit time is not kept
        // exactly.
        TrackManager.TrackData data = new TrackManager.TrackData { levelMode = _mode, levelName = "Hills", theme = 2, seed = 4242, editTime = 12.3f };
        // Pieces are added out of order, with the decoration first; teleports 3 and 5 link to each
        // other, and Coin is the mode-1 carrot.
        Piece(data, 7, pieceType.Decoration, "Tree", new Vector3(-1.5f, 1.5f, 1.5f), true);
        Piece(data, 3, pieceType.Obstacle, "Teleport", Vector3.one, false).linkedId = 5;
        Piece(data, 1, pieceType.Track, "Tile03", Vector3.one, false);
        Piece(data, 4, pieceType.Obstacle, "Coin", Vector3.one, false);
        Piece(data, 5, pieceType.Obstacle, "Teleport", Vector3.one, false).linkedId = 3;
        Piece(data, 2, pieceType.Track, "Ramp", new Vector3(1f, 2f, 1f), false);
        return data;
    }

    static TrackManager.TrackPiece Piece(TrackManager.TrackData _data, int _id, pieceType _type, string _name, Vector3 _scale, bool _mirrored)
    {
        // Position and turn come from the id so every piece differs: id 3 gives pos (3, 1.5, -6)
        // turned 90° about y.
        TrackManager.TrackPiece piece = new TrackManager.TrackPiece { id = _id, type = _type, name = _name, pos = new Vector3(_id, 0.5f * _id, -2f * _id), rot = Quaternion.Euler(0f, 30f * _id, 0f), scale = _scale, mirrored = _mirrored };
        _data.trackPieces.Add(_id, piece);
        return piece;
    }

    static TrackManager.TrackData Load(int _fileId)
    {
        TrackManager.TrackData data;
        // LoadTrack reports success as its return value; a failed load fails the test here.
        Assert.True(Tm.LoadTrack(_fileId, false, false, levelType.WIP, out data));
        return data;
    }

    [Fact]
    public void LevelFileKeepsHeaderAndPiecesGroupedByTypeAndDropsCarrotsInTimeAttack()
    {
        using (Play play = new Play(false))
        {
            int id;
            TrackManager.TrackData saved = NewLevel(1, out id);
            Tm.SaveTrack(id, levelType.WIP, saved);
            TrackManager.TrackData loaded = Load(id);
            // The version is GameState.editorVersion even though the saved data never set one, so
            // saving writes the current version.
            Assert.Equal((GameState.editorVersion, 1, "Hills", 2, 4242, 13f), (loaded.editorVersion, loaded.levelMode, loaded.levelName, loaded.theme, loaded.seed, loaded.editTime));
            // Loaded keys come back as track pieces 1 and 2, then obstacles 3 to 5, then
            // decoration 7, whatever the order of adding.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 7 }, loaded.trackPieces.Keys);
            foreach (TrackManager.TrackPiece p in saved.trackPieces.Values)
            {
                TrackManager.TrackPiece q = loaded.trackPieces[p.id];
                Assert.Equal((p.type, p.name, p.pos, p.rot, p.scale, p.mirrored, p.linkedId), (q.type, q.name, q.pos, q.rot, q.scale, q.mirrored, q.linkedId));
            }

            // Saving the same data as mode 0 drops the Coin (id 4), while both teleports and their
            // link stay.
            saved.levelMode = 0;
            Tm.SaveTrack(id, levelType.WIP, saved);
            loaded = Load(id);
            Assert.Equal(new[] { 1, 2, 3, 5, 7 }, loaded.trackPieces.Keys);
            Assert.Equal(3, loaded.trackPieces[5].linkedId);
        }
    }

    // A level file as an older editor wrote it: fields after its version are absent.
    static int WriteOldLevel(int _version)
    {
        // Layout: version, mode 1, name "Old", a code only above version 3, a count of 2, then per
        // piece its id, type and name, seven floats (a position, then the identity rotation as x,
        // y, z, w), a scale only above version 1 and a link only above version 2.
        int id = GameState.Instance.GetEmptyFileId();
        // D6 pads the id to six digits, so id 7 is editor_track_000007.bytes.
        using (BinaryWriter w = new BinaryWriter(File.Create(GameState.persistentDataPath + "/editor_track_" + id.ToString("D6") + ".bytes")))
        {
            w.Write(_version);
            w.Write(1);
            w.Write("Old");
            if (_version > 3)
                w.Write("aaabc");
            w.Write(2);
            foreach (int piece in new[] { 3, 4 })
            {
                w.Write(piece);
                w.Write(piece == 3 ? (int)pieceType.Obstacle : (int)pieceType.Track);
                w.Write(piece == 3 ? "Teleport" : "Tile01");
                // Piece 4's position is (2, 0, 20), since z is 5 times the id.
                foreach (float f in new[] { 2f, 0f, 5f * piece, 0f, 0f, 0f, 1f })
                    w.Write(f);
                if (_version > 1)
                    foreach (float f in new[] { piece == 4 ? -1f : 1f, 1f, 1f })
                        w.Write(f);
                // Only the teleport carries a link, so a reader that expected a link on every
                // piece would read piece 4 from the wrong offset.
                if (_version > 2 && piece == 3)
                    w.Write(9);
            }
        }
        return id;
    }

    [Fact]
    public void OlderLevelFilesAreReadUnderTheirOwnVersionGates()
    {
        using (Play play = new Play(false))
        {
            // Version 4: a level code, scales and teleport links; no theme, seed, edit time or mirror flag.
            TrackManager.TrackData v4 = Load(WriteOldLevel(4));
            // Fields the file lacks come back as zero: theme 0, edit time 0.
            Assert.Equal((4, 1, "Old", 0, 0f), (v4.editorVersion, v4.levelMode, v4.levelName, v4.theme, v4.editTime));
            // The seed is not in the file, so it is chosen on load, within 0 to 99999.
            Assert.InRange(v4.seed, 0, 99999);
            Assert.Equal(9, v4.trackPieces[3].linkedId);
            Assert.Equal((new Vector3(2f, 0f, 20f), new Vector3(-1f, 1f, 1f), true), (v4.trackPieces[4].pos, v4.trackPieces[4].scale, v4.trackPieces[4].mirrored));

            // Version 1: no level code, scale or link; the piece after the teleport is still read in place.
            TrackManager.TrackData v1 = Load(WriteOldLevel(1));
            // With no link stored, linkedId is -1.
            Assert.Equal((1, "Old", -1), (v1.editorVersion, v1.levelName, v1.trackPieces[3].linkedId));
            // With no scale stored, scale defaults to one and mirrored to false.
            Assert.Equal(("Tile01", new Vector3(2f, 0f, 20f), Vector3.one, false), (v1.trackPieces[4].name, v1.trackPieces[4].pos, v1.trackPieces[4].scale, v1.trackPieces[4].mirrored));
        }
    }

    [Fact]
    public void ReplayFileKeepsHeaderAndEventsWithWallImpactsLast()
    {
        using (Play play = new Play(false))
        {
            int id;
            TrackManager.TrackData level = NewLevel(0, out id);
            Tm.SaveTrack(id, levelType.WIP, level);
            // Recording reads the current track's type, id and loaded data, so they are set before
            // Init.
            TrackManager.currentTrackType = levelType.WIP;
            TrackManager.currentTrackId = id;
            Tm.LoadTrack(id, false, false, levelType.WIP, out Tm.currentTrackData);
            // The player id and exp count become the replay's playerId and playerLevel, 321 and
            // 17.
            GameState.Instance.playerId = 321;
            GameState.expCount = 17;
            GameState.Instance.costumes.GetCostume("Hat-Cap", costumeType.Hat).equipped = true;

            TrackManager.Playthrough rec = Tm.currentPlaythrough;
            GameObject ball = GameState.Instance.ball;
            rec.Init();
            ball.transform.position = new Vector3(1f, 2f, 3f);
            ball.transform.rotation = Quaternion.Euler(10f, 20f, 30f);
            // Three events are added but only two are kept; since rec.events and the loaded events
            // match, AddEvent drops one, not the save.
            rec.AddEvent(ball, 0f, 0);
            rec.AddEvent(ball, -1f, 0);
            ball.transform.position = new Vector3(4f, 5f, 6f);
            rec.AddEvent(ball, 1.25f, 2, true);
            // The arguments come back as strokes 5, totalTime 9.5, activeTime 7.25, deaths 2 and
            // wallImpacts 11.
            rec.Finished(5, 9.5f, 7.25f, 2, 11);
            rec.SaveToFile();

            TrackManager.Playthrough back = new TrackManager.Playthrough();
            Assert.True(back.LoadFromFile(id));
            Assert.Equal((321, 17, id, TrackManager.CalculateMD5(Tm.currentTrackData.path), 5, 2, 9.5f, 7.25f, 11, 0),
                (back.playerId, back.playerLevel, back.levelCode, back.levelHash, back.strokes, back.deaths, back.totalTime, back.activeTime, back.wallImpacts, back.playerCharacter));
            // The level hash is an MD5 of the level file, written as 32 hex digits.
            Assert.Equal(32, back.levelHash.Length);
            Assert.NotEqual(0, back.costume[(int)costumeType.Hat]);
            Assert.Equal(rec.costume, back.costume);
            Assert.Equal(2, back.events.Count);
            Assert.Equal(rec.events.Select(e => (e.time, e.change, e.playerPos, e.playerRot, e.inAir)), back.events.Select(e => (e.time, e.change, e.playerPos, e.playerRot, e.inAir)));
            byte[] bytes = File.ReadAllBytes(GameState.persistentDataPath + "/replay/editor_replay_" + id.ToString("D6") + ".bytes");
            // The wall-impact count, 11, is written last as a four-byte int.
            Assert.Equal(11, BitConverter.ToInt32(bytes, bytes.Length - 4));
        }
    }

    [Fact]
    public void LevelCodesAndIdsMapBothWaysOverAllFiveLetterCodes()
    {
        // Codes are base 33 with 'a' as 0 and 'b' as 1, so "aaaba" is 33.
        Assert.Equal((1, 33), (TrackManager.LevelCodeToLevelId("aaaab"), TrackManager.LevelCodeToLevelId("aaaba")));
        // Every id below 40000 is checked, then every 997th up to 33^5 − 1 = 39135392, which keeps
        // the loop short.
        for (int id = 0; id < 39135393; id += id < 40000 ? 1 : 997)
        {
            string code = TrackManager.LevelIdToLevelCode(id);
            Assert.Equal(5, code.Length);
            Assert.Equal(id, TrackManager.LevelCodeToLevelId(code));
        }
        // The highest code "99999" gives 39135392, so '9' is the digit 32.
        Assert.Equal(39135392, TrackManager.LevelCodeToLevelId("99999"));
    }

    [Fact]
    public void SharedLevelIsStoredByTheServerUnderTheIdItsCodeDecodesTo()
    {
        // A new folder per run, named by a Guid, keeps runs from sharing server data.
        string serverData = Path.Combine(Path.GetTempPath(), "golf-server-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(serverData, "levels"));
        // A file is already stored under one level id before this share.
        File.WriteAllText(Path.Combine(serverData, "levels", "17788814.bytes"), "older upload");
        using (Play play = new Play(_serverData: serverData))
        {
            int id;
            TrackManager.TrackData data = NewLevel(0, out id);
            Tm.SaveTrack(id, levelType.WIP, data);
            // A thumbnail is written beside the level file with the same six-digit name.
            File.WriteAllBytes(GameState.persistentDataPath + "/editor_track_" + id.ToString("D6") + ".jpg", new Texture2D(8, 6).EncodeToJPG(90));
            // ShareLevel reads the current id, the current data and the editor's level type, so
            // all three are set first.
            TrackManager.currentTrackId = id;
            Tm.currentTrackData = data;
            GameState.Instance.gameUI.UIEditor.GetComponent<UIEditor>().levelType = levelType.WIP;
            Tm.ShareLevel(GameState.Instance.gameUI.UIPublish.GetComponent<UIPublish>().shareInfoText, GameState.Instance.gameUI.UIPublish);
            GameState.LevelInfo info = Tm.GetEditorTrackInfo(id);
            // The upload finishes later, so the test waits for the listed entry to become Shared
            // before looking for the file.
            play.WaitFor(() => info.type == levelType.Shared);
            string stored = Path.Combine(serverData, "levels", TrackManager.LevelCodeToLevelId(info.levelCode) + ".bytes");
            Assert.True(File.Exists(stored), info.levelCode);
            // The server keeps the level file byte for byte, under the id the new code decodes to.
            Assert.Equal(File.ReadAllBytes(GameState.persistentDataPath + "/editor_track_" + id.ToString("D6") + ".bytes"), File.ReadAllBytes(stored));
        }
    }

    [Fact]
    public void NewFileIdIsNeverOneAListedLevelOrAnEditorFileUses()
    {
        using (Play play = new Play(false))
        {
            // Ids 0, 1 and 3 are listed, and id 2 is taken only by a file on disk.
            GameState.Instance.editorLevels.Add(new GameState.LevelInfo { type = levelType.Downloaded, fileId = 0, levelCode = "aaaaa" });
            GameState.Instance.editorLevels.Add(new GameState.LevelInfo { type = levelType.WIP, fileId = 1 });
            GameState.Instance.editorLevels.Add(new GameState.LevelInfo { type = levelType.Shared, fileId = 3, levelCode = "aaaad" });
            File.WriteAllText(GameState.persistentDataPath + "/editor_track_000002.bytes", "left by a deleted level");
            int id = GameState.Instance.GetEmptyFileId();
            // The new id must match neither a listed level nor an existing editor file.
            Assert.Null(Tm.GetEditorTrackInfo(id));
            Assert.False(File.Exists(GameState.persistentDataPath + "/editor_track_" + id.ToString("D6") + ".bytes"));
        }
    }

    [Fact]
    public void ARestartKeepsProgressGoalsAndEditorLevels()
    {
        string gameData;
        // The tournament end and chest time are fixed so they can be compared exactly after
        // reloading.
        DateTime end = new DateTime(2026, 12, 20, 18, 0, 0, DateTimeKind.Utc), chest = DateTime.UtcNow.AddHours(3);
        TrackManager.Track first = new TrackManager.Track(101, "Course 1", false, 3, 20f, 1, 4, "s3cr");
        first.goalUnlocked[0] = first.goalUnlocked[2] = true;
        first.goalsUnlocked = 2;
        first.myShots = 2; first.myTime = 14.5f; first.myDeaths = 0; first.myWallImpacts = 3; first.rating = 1; first.levelCode = "aaadf";
        TrackManager.Track second = new TrackManager.Track(102, "Course 2", false, 4, 30f, 2, 6, "k7r2");
        using (Play play = new Play(false))
        {
            GameState gs = GameState.Instance;
            GameState.gemsCount = 40; GameState.starsCount = 12; GameState.commonTokenCount = 3; GameState.rareTokenCount = 2; GameState.epicTokenCount = 1;
            GameState.expCount = 250; GameState.currentPathButton = 5; GameState.pathChestOpened = true; GameState.starChestType = 2; GameState.adsChestType = 1;
            GameState.currentTournamentId = 7; GameState.tournamentSecret = "k7r2p9"; GameState.tournamentPrizeClaimed = true;
            GameState.currentTournamentPosition = 4; GameState.currentTournamentTime = 33.5f; GameState.currentTournamentEnd = end; GameState.postProcessOn = false;
            gs.playerName = "Alice"; gs.playerId = 77; gs.playerSecret = "pw"; gs.sfxVolume = 0.25f; gs.voxVolume = 0.5f; gs.bgmVolume = 0.75f;
            gs.editorLevels.Add(new GameState.LevelInfo { type = levelType.Shared, levelCode = "aaabc", fileId = 4, levelName = "Hills", levelMode = 1 });
            // The chest time is stored under this key and read back as timeOfMainChest.
            gs.WriteTimestamp("unbiasedmain", chest);
            Tm.inGameTracks.AddRange(new[] { first, second });
            Tm.inGamePacks.Add(1);
            Tm.testedLevelIds.Add(201);
            // Everything set above is written by SaveBase before this Play ends.
            gs.SaveBase();
            gameData = play.gameData;
        }
        // A new process starts from blank statics.
        GameState.gemsCount = GameState.starsCount = GameState.commonTokenCount = GameState.rareTokenCount = GameState.epicTokenCount = 0;
        GameState.expCount = GameState.currentPathButton = GameState.starChestType = GameState.adsChestType = GameState.currentTournamentId = GameState.currentTournamentPosition = 0;
        GameState.pathChestOpened = GameState.tournamentPrizeClaimed = false;
        GameState.postProcessOn = true;
        GameState.tournamentSecret = string.Empty;
        GameState.currentTournamentTime = float.MaxValue;
        GameState.currentTournamentEnd = DateTime.MinValue;
        using (Play again = new Play(false, gameData))
        {
            GameState gs = GameState.Instance;
            Assert.Equal((40, 12, 3, 2, 1, 250, 5, true, 2, 1), (GameState.gemsCount, GameState.starsCount, GameState.commonTokenCount, GameState.rareTokenCount, GameState.epicTokenCount,
                GameState.expCount, GameState.currentPathButton, GameState.pathChestOpened, GameState.starChestType, GameState.adsChestType));
            Assert.Equal((7, "k7r2p9", true, 4, 33.5f, end, false), (GameState.currentTournamentId, GameState.tournamentSecret, GameState.tournamentPrizeClaimed,
                GameState.currentTournamentPosition, GameState.currentTournamentTime, GameState.currentTournamentEnd, GameState.postProcessOn));
            Assert.Equal(("Alice", 77, "pw", 0.25f, 0.5f, 0.75f, chest), (gs.playerName, gs.playerId, gs.playerSecret, gs.sfxVolume, gs.voxVolume, gs.bgmVolume, gs.timeOfMainChest));
            // Level entries are compared by their JsonUtility form, so every serialized field has
            // to match.
            Assert.Equal(JsonUtility.ToJson(new GameState.LevelInfo { type = levelType.Shared, levelCode = "aaabc", fileId = 4, levelName = "Hills", levelMode = 1 }), JsonUtility.ToJson(gs.editorLevels.Single()));
            // The first course always opens; the rest keep what was saved.
            first.unlocked = true;
            // Tracks are compared the same way, by JSON, covering the goal flags and personal
            // bests set above.
            Assert.Equal(new[] { first, second }.Select(t => JsonUtility.ToJson(t)), Tm.inGameTracks.Select(t => JsonUtility.ToJson(t)));
            Assert.Equal((1, 201), (Tm.inGamePacks.Single(), Tm.testedLevelIds.Single()));
        }
    }
}
