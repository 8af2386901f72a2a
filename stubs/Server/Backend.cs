// Stand-in for the game's backend and storage bucket: what each call stores under the data folder and answers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Http;

class Backend
{
    public const int FirstUploadId = 10000;
    public const string Dict = "abcdefghijkmnopqrstuvwxyz23456789";
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public string dataDir;
    public int tournamentId;
    public int tournamentLevelId;
    public int tournamentHours;
    public string tournamentSecret;

    public Backend(string _dataDir)
    {
        dataDir = _dataDir;
    }

    // Copies each starting file the data folder lacks, then dates the tournament info at _now.
    public void Init(string _seedDir, DateTime _now)
    {
        if (Directory.Exists(_seedDir))
        {
            foreach (string file in Directory.GetFiles(_seedDir, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(dataDir, Path.GetRelativePath(_seedDir, file));
                if (!File.Exists(target))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
            }
        }
        foreach (string dir in new[] { "levels", "packs", "tournament", "server/replays", "server/ratings" })
            Directory.CreateDirectory(Path.Combine(dataDir, dir));

        string tournamentFile = Path.Combine(dataDir, "tournament.txt");
        if (!File.Exists(tournamentFile))
            return;
        string[] parts = File.ReadAllText(tournamentFile).Trim().Split(' ');
        tournamentId = int.Parse(parts[0]);
        tournamentLevelId = int.Parse(parts[1]);
        tournamentHours = int.Parse(parts[2]);
        tournamentSecret = parts[3];
        File.WriteAllText(Path.Combine(dataDir, "tournament", "tournament_info.txt"), tournamentId + " " + tournamentLevelId + " "
            + _now.ToString("yyyy-MM-dd HH:mm:ss", Inv) + "+00:00 " + tournamentHours + " " + tournamentSecret + "\n");
    }

    public string BucketPath(string _key)
    {
        string[] parts = _key.Split('/');
        if (parts.Length < 2 || Array.IndexOf(new[] { "levels", "packs", "tournament" }, parts[0]) < 0 || parts.Any(p => p.Length == 0 || p == "." || p == ".."))
            return null;
        return Path.Combine(dataDir, Path.Combine(parts));
    }

    public string UploadLevel(IFormCollection _form)
    {
        Log("lup", _form);
        IFormFile level = _form.Files["level_file"];
        IFormFile image = _form.Files["level_image_file"];
        if (level == null || level.Length == 0 || image == null)
            return "fail missing level file";

        int id = FirstUploadId;
        foreach (string file in Directory.GetFiles(Path.Combine(dataDir, "levels"), "*.bytes"))
        {
            int n;
            if (int.TryParse(Path.GetFileNameWithoutExtension(file), out n) && n >= id)
                id = n + 1;
        }
        string code = LevelIdToLevelCode(id);
        while (File.Exists(Path.Combine(dataDir, "levels", LevelCodeToLevelId(code) + ".bytes")))
            code = LevelIdToLevelCode(++id);
        int uid = LevelCodeToLevelId(code);
        Save(level, Path.Combine(dataDir, "levels", uid + ".bytes"));
        Save(image, Path.Combine(dataDir, "levels", uid + ".jpg"));
        return "success " + code;
    }

    public string UploadReplay(IFormCollection _form)
    {
        Log("rup", _form);
        IFormFile replay = _form.Files["replay_file"];
        if (replay == null)
            return "fail missing replay file";
        string prefix = Int(_form, "level") + "_" + Int(_form, "player") + "_";
        int n = Directory.GetFiles(Path.Combine(dataDir, "server", "replays"), prefix + "*").Length;
        Save(replay, Path.Combine(dataDir, "server", "replays", prefix + n + ".bytes"));
        return "success";
    }

    public string UploadTournamentReplay(IFormCollection _form)
    {
        Log("trup", _form);
        IFormFile replay = _form.Files["replay_file"];
        if (replay == null)
            return "fail missing replay file";
        int tid = Int(_form, "tid");
        if (tid != tournamentId || tournamentId == 0 || _form["secret"] != tournamentSecret)
            return "fail unknown tournament";
        int player = Int(_form, "player");
        float time = float.Parse(_form["replay_time"].ToString().Replace(',', '.'), NumberStyles.Float, Inv);
        int shots = Int(_form, "replay_strokes");

        List<Entry> board = Leaderboard(tid);
        Entry mine = board.FirstOrDefault(e => e.player == player);
        if (mine == null || time < mine.time || (time == mine.time && shots < mine.shots))
        {
            board.Remove(mine);
            string[] named;
            board.Add(new Entry { time = time, shots = shots, player = player, name = Players().TryGetValue(player, out named) ? named[1] : "Player" + player });
            board = board.OrderBy(e => e.time).ThenBy(e => e.shots).ToList();
            WriteLeaderboard(tid, board);
            Save(replay, Path.Combine(dataDir, "tournament", tid.ToString(), "replay_" + tid + "_" + player + ".bytes"));
        }
        return "success " + Position(board, player);
    }

    public string TournamentPosition(IFormCollection _form)
    {
        Log("tpos", _form);
        int tid = Int(_form, "tid");
        if (tid != tournamentId || tournamentId == 0 || _form["secret"] != tournamentSecret)
            return "fail unknown tournament";
        return "success " + Position(Leaderboard(tid), Int(_form, "player"));
    }

    // Keeps the player's latest name (the first secret it came with guards it) and puts it in that player's
    // leaderboard rows.
    public string RenamePlayer(IFormCollection _form)
    {
        Log("pname", _form);
        int player = Int(_form, "player");
        string secret = _form["players"].ToString();
        string name = string.Join(" ", _form["name"].ToString().Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
        if (name.Length == 0 || secret.Length == 0)
            return "fail missing name";
        Dictionary<int, string[]> players = Players();
        string[] known;
        if (players.TryGetValue(player, out known) && known[0] != secret)
            return "fail wrong secret";
        players[player] = new[] { secret, name };
        File.WriteAllLines(PlayersPath, players.Select(kv => kv.Key + " " + kv.Value[0] + " " + kv.Value[1]));
        foreach (string dir in Directory.GetDirectories(Path.Combine(dataDir, "tournament")))
        {
            int tid;
            if (!int.TryParse(Path.GetFileName(dir), out tid))
                continue;
            List<Entry> board = Leaderboard(tid);
            Entry mine = board.FirstOrDefault(e => e.player == player);
            if (mine == null)
                continue;
            mine.name = name;
            WriteLeaderboard(tid, board);
        }
        return "success";
    }

    public string RateLevel(IFormCollection _form)
    {
        Log("lrate", _form);
        File.AppendAllText(Path.Combine(dataDir, "server", "ratings", Int(_form, "level") + ".txt"), Int(_form, "player") + " " + Int(_form, "rating") + "\n");
        return "success";
    }

    public string GetRating(IFormCollection _form)
    {
        Log("getrating", _form);
        string path = Path.Combine(dataDir, "server", "ratings", Int(_form, "level") + ".txt");
        int up = 0, down = 0;
        if (File.Exists(path))
            foreach (string line in File.ReadAllLines(path).Where(l => l.Length > 0))
            {
                if (int.Parse(line.Split(' ')[1]) > 0) up++;
                else down++;
            }
        return "success " + up + " " + down;
    }

    public class Entry { public float time; public int shots; public int player; public string name; }

    List<Entry> Leaderboard(int _tid)
    {
        string path = Path.Combine(dataDir, "tournament", _tid.ToString(), "leaderboard.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        if (!File.Exists(path))
            return new List<Entry>();
        return File.ReadAllLines(path).Where(l => l.Length > 0).Select(l => l.Split(' ')).Select(p => new Entry
        {
            time = float.Parse(p[1], Inv), shots = int.Parse(p[2]), player = int.Parse(p[3]), name = string.Join(" ", p.Skip(4))
        }).ToList();
    }

    void WriteLeaderboard(int _tid, List<Entry> _board)
    {
        File.WriteAllLines(Path.Combine(dataDir, "tournament", _tid.ToString(), "leaderboard.txt"),
            _board.Select((e, i) => (i + 1) + " " + e.time.ToString("F3", Inv) + " " + e.shots + " " + e.player + " " + e.name));
    }

    // Each line "id secret name...".
    string PlayersPath => Path.Combine(dataDir, "server", "players.txt");

    Dictionary<int, string[]> Players()
    {
        if (!File.Exists(PlayersPath))
            return new Dictionary<int, string[]>();
        return File.ReadAllLines(PlayersPath).Where(l => l.Length > 0).Select(l => l.Split(' ', 3)).ToDictionary(p => int.Parse(p[0]), p => new[] { p[1], p[2] });
    }

    static int Position(List<Entry> _board, int _player)
    {
        return _board.FindIndex(e => e.player == _player) + 1;
    }

    static int Int(IFormCollection _form, string _key)
    {
        return int.Parse(_form[_key].ToString(), Inv);
    }

    static void Save(IFormFile _file, string _path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path));
        using (FileStream fs = File.Create(_path))
            _file.CopyTo(fs);
    }

    void Log(string _call, IFormCollection _form)
    {
        IEnumerable<string> fields = _form.Select(kv => kv.Key + "=" + WebUtility.UrlEncode(kv.Value.ToString()))
            .Concat(_form.Files.Select(f => f.Name + "=<" + f.Length + " bytes>"));
        File.AppendAllText(Path.Combine(dataDir, "server", _call + ".log"), DateTime.UtcNow.ToString("o") + " " + string.Join("&", fields) + "\n");
    }

    // The game's own code rule (TrackManager.LevelCodeToLevelId / LevelIdToLevelCode).
    public static int LevelCodeToLevelId(string _levelCode)
    {
        int length = _levelCode.Length;
        int returnVal = 0;
        for (int i = 0; i < length; i++)
        {
            int digit = Dict.IndexOf(_levelCode.Substring(length - i - 1, 1));
            returnVal += digit * (int)Math.Pow(Dict.Length, i);
        }
        return returnVal;
    }

    public static string LevelIdToLevelCode(int _levelId)
    {
        string result = string.Empty;
        do
        {
            result = Dict[_levelId % Dict.Length] + result;
            _levelId /= Dict.Length;
        }
        while (_levelId > 0);
        return result.PadLeft(5, 'a');
    }
}
