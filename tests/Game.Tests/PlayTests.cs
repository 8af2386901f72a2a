using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayTests
{
    // A course file as the editor saves it (version 8), on the server; pieces one tile apart, by tile column and row.
    internal static void Course(Play _play, int _id, int _mode, params (string name, int x, int z)[] _pieces)
    {
        string dir = Path.Combine(_play.serverData, "levels");
        File.WriteAllBytes(Path.Combine(dir, _id + ".jpg"), new byte[] { 1 });
        using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(dir, _id + ".bytes"))))
        {
            w.Write(8); w.Write(_mode); w.Write("Course " + _id); w.Write(0); w.Write(""); w.Write(1); w.Write(0);
            w.Write(_pieces.Length);
            for (int i = 0; i < _pieces.Length; i++)
            {
                bool track = _pieces[i].name.StartsWith("Tile") || _pieces[i].name == "Hole" || _pieces[i].name == "Pipe";
                w.Write(i); w.Write((int)(track ? pieceType.Track : pieceType.Obstacle)); w.Write(_pieces[i].name);
                foreach (float f in new float[] { _pieces[i].x, 0, _pieces[i].z, 0, 0, 0, 1, 1, 1, 1 }) w.Write(f);
                w.Write(false);
                if (_pieces[i].name == "Teleport") w.Write(Enumerable.Range(0, _pieces.Length).First(j => j != i && _pieces[j].name == "Teleport"));
            }
        }
    }

    // A new player on the map, named; _server changes the server's data before the pack comes.
    internal static Play OnMap(Action<Play> _server = null)
    {
        Play play = new Play();
        _server?.Invoke(play);
        play.TapOn("cube Map");
        play.WaitFor(() => play.Screen().Contains("map course 1") && play.Screen().Contains("[UIChangeName]"));
        play.Rename("Alice");
        play.Do("press Canvas/UIDialogue okClick");
        return play;
    }

    // Taps a course until it is in play (the first tap downloads a missing one).
    internal static void PlayCourse(Play _play, int _number)
    {
        _play.TapOn("map course " + _number);
        if (!_play.Screen().Contains("state: Game"))
        {
            _play.WaitFor(() => File.Exists(_play.gameData + "/downloaded/" + TrackManager.Instance.inGameTracks[_number - 1].trackId + ".jpg"));
            _play.TapOn("map course " + _number);
        }
        Assert.Contains("state: Game", _play.Screen());
        _play.WaitFor(() => GameState.Instance.ball.GetComponent<Ball>().resting);
    }

    // A pull from the screen centre that sends the ball along the course's _angle (0 up the rows, 90 along the
    // columns; the course is turned -30 degrees in play and the camera's yaw turns the shot), then the ball's roll.
    static void Shoot(Play _play, float _angle, float _pull)
    {
        float a = (_angle - 30f - GameState.Instance.mainCamera.GetComponent<MainCamera>().GetCameraYAngle()) * Mathf.Deg2Rad;
        _play.Do(FormattableString.Invariant($"drag 540 960 {540 - Mathf.Sin(a) * _pull} {960 - Mathf.Cos(a) * _pull}"));
        _play.WaitFor(() => GameState.Instance.ball.GetComponent<Ball>().resting || GameState.currentGameState != gameState.Game);
    }

    static Vector3 BallPos => GameState.Instance.ball.transform.position;

    [Fact]
    public void MapPlaysAnUnlockedCourseDownloadedWhenMissingAndALockedOneSaysSo()
    {
        using (Play play = OnMap())
        {
            play.TapOn("map course 2 (locked)");
            Assert.Contains("Course Locked!", play.Screen());
            play.Do("press Canvas/UIDialogue okClick");
            // The pack's courses come with it; one that failed to come is fetched on the first tap.
            play.WaitFor(() => File.Exists(play.gameData + "/downloaded/105.jpg"));
            File.Delete(play.gameData + "/downloaded/101.bytes");
            play.TapOn("map course 1");
            Assert.DoesNotContain("state: Game", play.Screen());
            play.WaitFor(() => File.Exists(play.gameData + "/downloaded/101.bytes"));
            PlayCourse(play, 1);
            string shown = play.Screen();
            Assert.Contains("parText: Par 2", shown);
            Assert.Contains("timerText: 12.5s", shown);
            Assert.Equal(0f, Vector3.Distance(BallPos, new Vector3(0, 0.1f, 0)), 2);

            // Turning the phone in play keeps the ball on the course.
            Screen.SetResolution(1920, 1080, false);
            play.Do("wait 2");
            Assert.True(GameState.Instance.ball.activeSelf);
        }
    }

    [Fact]
    public void AimShootTurnAndZoomTheCameraAndADeathOrAFallPutsTheBallBackAtTheLastShot()
    {
        using (Play play = OnMap(p => Course(p, 101, 0, ("Tile03", 0, 0), ("Tile01", 0, 1), ("Tile01", 1, 1), ("Spikes", 1, 1), ("Tile01", 0, 2), ("Spring", 0, 2))))
        {
            PlayCourse(play, 1);
            Transform cam = GameState.Instance.mainCamera.transform;
            // A drag round the screen's edge, outside the aim circle, turns the camera about the ball.
            play.Do("drag 540 1500 1000 960");
            Assert.InRange(cam.eulerAngles.y, 30f, 330f);
            // Two fingers spreading apart zoom in.
            float far = Vector3.Distance(cam.position, BallPos);
            play.Do("pinch 540 1400 200 600", "wait 60");
            Assert.True(Vector3.Distance(cam.position, BallPos) < far - 2f, "zoom " + far + " -> " + Vector3.Distance(cam.position, BallPos));

            // Up one tile, then into the spikes, then onto the spring that throws the ball off the course.
            Shoot(play, 0f, 200f);
            Vector3 lastShot = BallPos;
            Assert.InRange(lastShot.z, 0.6f, 1.2f);
            Shoot(play, 90f, 300f);
            Assert.Equal(1, GameState.Instance.deathsCount);
            Assert.True(Vector3.Distance(BallPos, lastShot) < 0.05f, "after the spikes " + BallPos);
            Shoot(play, 0f, 300f);
            Assert.Equal(2, GameState.Instance.deathsCount);
            Assert.True(Vector3.Distance(BallPos, lastShot) < 0.05f, "after the fall " + BallPos);
            Assert.Contains("shotsCountText: 3", play.Screen());
        }
    }

    [Fact]
    public void FinishingACourseGivesItsGoalsStarsAndGemsAndUnlocksTheNext()
    {
        string gameData;
        using (Play play = OnMap())
        {
            PlayCourse(play, 1);
            Shoot(play, 0f, 400f);
            string results = play.Screen();
            Assert.Contains("state: GameOver", results);
            Assert.Contains("Course Complete!", results);
            Assert.Contains("Shots: 1 / par 2", results);
            Assert.Contains("3/3 stars", results);
            play.Do("press Canvas/UIGameOver MapButton", "wait 120");
            string map = play.Screen();
            Assert.Contains("map course 2 at", map);
            Assert.Contains("map course 3 (locked)", map);
            Assert.Contains("gemsText: 3", map);
            Assert.Contains("Canvas/UIInfo/starsText: 3/12", map);
            gameData = play.gameData;
        }
        using (Play again = new Play(_gameData: gameData))
        {
            again.TapOn("cube Map");
            again.WaitFor(() => again.Screen().Contains("map course 2 at"));
            Assert.Contains("gemsText: 3", again.Screen());
            Assert.Equal(1, PlayerPrefs.GetInt("path_button"));
        }
    }

    [Fact]
    public void PauseResumesLeavesToTheMapAndSkipsACourseForThreeGems()
    {
        using (Play play = OnMap())
        {
            PlayCourse(play, 1);
            play.Do("press Canvas/UIGame PauseButton");
            string paused = play.Screen();
            Assert.Contains("state: Paused", paused);
            Assert.Contains("Course Type: Time Attack", paused);
            Assert.Contains("finish in 2 or less shots", paused);
            play.Do("press Canvas/UIPause SkipLevelButton");
            Assert.Contains("You need 3 gems to skip this level.", play.Screen());
            play.Do("press Canvas/UIDialogue okClick", "press Canvas/UIPause/ResumeButton onClick");
            Assert.Contains("state: Game", play.Screen());
            Shoot(play, 0f, 400f);
            play.Do("press Canvas/UIGameOver MapButton", "wait 120");
            Assert.Contains("gemsText: 3", play.Screen());

            PlayCourse(play, 2);
            play.Do("press Canvas/UIGame PauseButton", "press Canvas/UIPause MenuButton");
            Assert.Contains("state: Map", play.Screen());
            Assert.Contains("map course 3 (locked)", play.Screen());
            PlayCourse(play, 2);
            play.Do("press Canvas/UIGame PauseButton", "press Canvas/UIPause SkipLevelButton", "wait 120");
            string map = play.Screen();
            Assert.Contains("state: Map", map);
            Assert.Contains("map course 3 at", map);
            Assert.Contains("gemsText: 0", map);
            Assert.Equal(2, GameState.currentPathButton);
        }
    }

    [Fact]
    public void PlayingThePathThroughAndOpeningItsChestBringsTheNextPackOfCourses()
    {
        using (Play play = OnMap())
        {
            // Each course of pack 1 in its shots: (angle, pull) as the course turns (see Shoot).
            float[][] shots = { new[] { 0f, 400 }, new[] { 0f, 250, 90, 300 }, new[] { 0f, 600 }, new[] { 0f, 400 }, new[] { 0f, 180, -90, 170, 0, 350 } };
            for (int n = 1; n <= 5; n++)
            {
                PlayCourse(play, n);
                for (int i = 0; i < shots[n - 1].Length; i += 2)
                {
                    Shoot(play, shots[n - 1][i], shots[n - 1][i + 1]);
                }
                Assert.Contains("3/3 stars", play.Screen());
                play.Do("press Canvas/UIGameOver MapButton", "wait 120");
            }
            Assert.Contains("gemsText: 15", play.Screen());
            // The chest after the fifth course, reached: two hours to wait, or 12 gems to open it now.
            play.TapOn("map chest");
            Assert.Contains("Open now for 12", play.Screen());
            play.Do("press Canvas/UIChestInfo OpenButton");
            // The chest fetches the next pack as it opens; a player's taps take longer than the download.
            play.WaitFor(() => TrackManager.Instance.inGameTracks.Count == 7);
            for (int i = 0; i < 10 && !play.Screen().Contains("state: Map"); i++)
            {
                play.Do("press Canvas/UIOpenChest Open", "wait 60");
            }
            play.WaitFor(() => play.Screen().Contains("map course 6 at"));
            Assert.Contains("map course 7 (locked)", play.Screen());
            Assert.Equal(6, GameState.currentPathButton);
            Assert.True(File.Exists(play.gameData + "/downloaded/107.bytes"));
        }
    }

    // Goals are won once each: par (shots), time from the first shot (Time Attack), every carrot (Pick Them All);
    // only newly won ones add stars and gems.
    [Fact]
    public void GoalsForParTimeAndCarrotsAreWonOnceEach()
    {
        using (Play play = OnMap())
        {
            PlayCourse(play, 1);
            Shoot(play, 0f, 150f);
            play.Do("wait 800");
            Shoot(play, 0f, 500f);
            Assert.Contains("Shots: 2 / par 2", play.Screen());
            Assert.Contains("2/3 stars", play.Screen());
            Assert.Equal(new[] { true, true, false }, TrackManager.Instance.GetInGameTrackWithId(101).goalUnlocked);
            play.Do("press Canvas/UIGameOver RetryButton");
            play.WaitFor(() => GameState.Instance.ball.GetComponent<Ball>().resting);
            Shoot(play, 0f, 150f);
            Shoot(play, 0f, 150f);
            Shoot(play, 0f, 500f);
            Assert.Contains("Shots: 3 / par 2", play.Screen());
            Assert.Contains("3/3 stars", play.Screen());
            play.Do("press Canvas/UIGameOver MapButton", "wait 120");
            Assert.Contains("gemsText: 3", play.Screen());
            Assert.Contains("Canvas/UIInfo/starsText: 3/12", play.Screen());
        }
        // A Pick Them All course with a carrot behind the start.
        using (Play play = OnMap(p => Course(p, 101, 1, ("Tile01", 0, -1), ("Coin", 0, -1), ("Tile03", 0, 0), ("Tile01", 0, 1), ("Coin", 0, 1),
            ("Tile01", 0, 2), ("Coin", 0, 2), ("Hole", 0, 3))))
        {
            PlayCourse(play, 1);
            Shoot(play, 0f, 500f);
            Assert.Contains("2/3 stars", play.Screen());
            play.Do("press Canvas/UIGameOver RetryButton");
            play.WaitFor(() => GameState.Instance.ball.GetComponent<Ball>().resting);
            Shoot(play, 180f, 200f);
            Assert.Contains("carrotText: 1/3", play.Screen());
            Shoot(play, 0f, 600f);
            Assert.Contains("3/3 stars", play.Screen());
        }
    }

    // Only a course finished from the player's own slot opens the next one: a replay of a course behind it opens nothing.
    [Fact]
    public void ThePathUnlocksOnlyFromThePlayersSlot()
    {
        using (Play play = OnMap())
        {
            for (int i = 0; i < 2; i++)
            {
                PlayCourse(play, 1);
                Shoot(play, 0f, 400f);
                play.Do("press Canvas/UIGameOver MapButton", "wait 120");
            }
            Assert.Contains("map course 2 at", play.Screen());
            Assert.Contains("map course 3 (locked)", play.Screen());
            Assert.Equal(1, GameState.currentPathButton);
            Assert.Equal(3, GameState.gemsCount);
        }
    }

    // The course turned -30 degrees in play: a hard shot across it bounces between its side walls and comes to
    // rest on the course.
    [Fact]
    public void AShotAcrossTheCourseBouncesOffItsWallsAndComesToRest()
    {
        using (Play play = OnMap())
        {
            PlayCourse(play, 1);
            float east = 0f, west = 0f;
            play.host.Drag(540, 960, 540 - Mathf.Sin(60f * Mathf.Deg2Rad) * 600f, 960 - Mathf.Cos(60f * Mathf.Deg2Rad) * 600f, 10);
            play.WaitFor(() =>
            {
                float x = (Quaternion.Euler(0, 30, 0) * BallPos).x;
                east = Mathf.Max(east, x);
                west = Mathf.Min(west, x);
                return GameState.Instance.ball.GetComponent<Ball>().resting;
            });
            Assert.True(east > 0.3f && west < -0.3f, east + " " + west);
            Assert.Equal(0, GameState.Instance.deathsCount);
            Vector3 rest = Quaternion.Euler(0, 30, 0) * BallPos;
            Assert.InRange(rest.x, -0.4f, 0.4f);
            Assert.InRange(rest.z, -0.2f, 0.2f);
            Assert.Equal(0.1f, rest.y, 2);
        }
    }

    // One shot up a course of the tests' own, then what the course holds is looked at.
    static void Played((string name, int x, int z)[] _pieces, float _angle, float _pull, Action<Play> _check)
    {
        using (Play play = OnMap(p => Course(p, 101, 0, _pieces)))
        {
            PlayCourse(play, 1);
            Shoot(play, _angle, _pull);
            _check(play);
        }
    }

    static T Piece<T>(string _name) where T : Component => TrackManager.Instance.currentTrackData.trackPieces.Values.First(p => p.name == _name).instance.GetComponent<T>();

    static Vector3 OnCourse(Vector3 _position) => Quaternion.Euler(0, 30, 0) * _position;

    // What each obstacle does to the ball: a gentle shot that stops short on the plain course reaches the hole over a
    // speed pad or past a fan, and goes on out of a pipe's far opening; a hard shot goes through ice, a pipe and a
    // crate; a magnet pulls the ball off its line; a cardboard box is knocked along; a spinner turns. No script throws.
    [Fact]
    public void ObstaclePiecesActOnTheBall()
    {
        StringWriter errors = new StringWriter();
        TextWriter console = Console.Error;
        Console.SetError(errors);
        try
        {
            (string, int, int)[] line = { ("Tile03", 0, 0), ("Tile01", 0, 1), ("Tile01", 0, 2), ("Hole", 0, 3), ("Tile01", 1, 2) };
            Played(line.Append(("Spinner", 1, 2)).ToArray(), 0f, 200f, play =>
            {
                Assert.Equal(gameState.Game, GameState.currentGameState);
                Assert.InRange(OnCourse(BallPos).z, 0.9f, 1.5f);
                float turned = Piece<RotateScript>("Spinner").transform.eulerAngles.y;
                play.Do("wait 10");
                Assert.True(Mathf.Abs(Mathf.DeltaAngle(turned, Piece<RotateScript>("Spinner").transform.eulerAngles.y)) > 5f);
            });
            foreach (string piece in new[] { "SpeedPad", "Fan" })
            {
                Played(line.Append((piece, 0, 1)).ToArray(), 0f, 200f, play => Assert.Equal(gameState.GameOver, GameState.currentGameState));
            }
            Played(new[] { ("Tile03", 0, 0), ("Pipe", 0, 1), ("Tile01", 0, 2), ("Hole", 0, 3) }, 0f, 200f, play => Assert.InRange(OnCourse(BallPos).z, 1.8f, 2.7f));
            Played(new[] { ("Tile03", 0, 0), ("Tile01", 0, 1), ("Ice", 0, 1), ("Pipe", 0, 2), ("Tile01", 0, 3), ("WoodenBox", 0, 3), ("Hole", 0, 4) }, 0f, 650f, play =>
            {
                Assert.Equal(gameState.GameOver, GameState.currentGameState);
                Assert.True(Piece<Ice>("Ice").broken && Piece<WoodenBox>("WoodenBox").broken);
            });
            // Along the columns past a magnet that pulls towards the rows behind it.
            Played(new[] { ("Tile03", 0, 0), ("Tile01", 1, 0), ("Magnet", 1, 0), ("Tile01", 2, 0) }, 90f, 200f, play => Assert.True(OnCourse(BallPos).z < -0.2f, "ball at " + OnCourse(BallPos)));
            Played(line.Append(("CardboardBox", 0, 1)).ToArray(), 0f, 200f, play => Assert.True(OnCourse(Piece<CardboardBox>("CardboardBox").transform.position).z > 1.2f));
        }
        finally
        {
            Console.SetError(console);
        }
        Assert.DoesNotContain("Exception", errors.ToString());
    }
}
