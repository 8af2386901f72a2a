// The start's player: runs the frames and turns typed lines into the player's input (see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class GameHost
{
    // Frames that run after each action, as a player's pace between two inputs.
    public const int SettleFrames = 30;

    public List<GameObject> roots = new List<GameObject>();

    public static GameHost Start()
    {
        GameHost host = new GameHost();
        host.BuildScene();
        EngineLoop.Frames(SettleFrames);
        return host;
    }

    public string Execute(string _line)
    {
        string[] words = _line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return "";
        }
        switch (words[0])
        {
            case "tap":
                Drag(Float(words[1]), Float(words[2]), Float(words[1]), Float(words[2]), 1);
                break;
            case "drag":
                Drag(Float(words[1]), Float(words[2]), Float(words[3]), Float(words[4]), words.Length > 5 ? int.Parse(words[5]) : 10);
                break;
            case "pinch":
                Pinch(Float(words[1]), Float(words[2]), Float(words[3]), Float(words[4]), words.Length > 5 ? int.Parse(words[5]) : 10);
                break;
            case "press":
                Press(words[1], words.Length > 2 ? words[2] : "onClick", words.Length > 3 ? string.Join(" ", words.Skip(3)) : null);
                break;
            case "type":
                Find(words[1]).GetComponent<TMP_InputField>().text = string.Join(" ", words.Skip(2));
                break;
            case "wait":
                // At a player's pace: the frames leave real time for the server's replies.
                for (int i = int.Parse(words[1]); i > 0; i--)
                {
                    EngineLoop.Frame();
                    System.Threading.Thread.Sleep(5);
                }
                return "";
            case "screen":
                return Screen();
            default:
                return "unknown command: " + words[0];
        }
        EngineLoop.Frames(SettleFrames);
        return "";
    }

    static float Float(string _s)
    {
        return float.Parse(_s, CultureInfo.InvariantCulture);
    }

    // A finger down at the first point, moved to the second over the frames, and lifted there.
    public void Drag(float _x1, float _y1, float _x2, float _y2, int _frames)
    {
        Input.SetMousePosition(new Vector3(_x1, _y1, 0));
        Input.SetMouseButton(0, true);
        EngineLoop.Frame();
        for (int i = 1; i <= _frames; i++)
        {
            float t = (float)i / _frames;
            Input.SetMousePosition(new Vector3(Mathf.Lerp(_x1, _x2, t), Mathf.Lerp(_y1, _y2, t), 0));
            EngineLoop.Frame();
        }
        Input.SetMouseButton(0, false);
        EngineLoop.Frame();
    }

    // Two fingers either side of X Y, their distance going from the first value to the second, then lifted.
    public void Pinch(float _x, float _y, float _from, float _to, int _frames)
    {
        for (int i = 0; i <= _frames; i++)
        {
            float half = Mathf.Lerp(_from, _to, (float)i / _frames) / 2f, step = i == 0 ? 0f : (_to - _from) / _frames / 2f;
            TouchPhase phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved;
            Input.SetTouches(new Touch { fingerId = 0, position = new Vector2(_x - half, _y), deltaPosition = new Vector2(-step, 0), phase = phase },
                new Touch { fingerId = 1, position = new Vector2(_x + half, _y), deltaPosition = new Vector2(step, 0), phase = phase });
            // The first finger is also the mouse, as Unity simulates it from touches.
            Input.SetMousePosition(new Vector3(_x - half, _y, 0));
            Input.SetMouseButton(0, true);
            EngineLoop.Frame();
        }
        Input.SetTouches();
        Input.SetMouseButton(0, false);
        EngineLoop.Frame();
    }

    // What a wired scene button does: METHOD on the component of PATH that has it ("onClick": the Button's listeners).
    public void Press(string _path, string _method, string _arg)
    {
        GameObject go = Find(_path);
        if (_method == "onClick")
        {
            go.GetComponent<Button>().onClick.Invoke();
            return;
        }
        if (_method == "onValueChanged")
        {
            go.GetComponent<Slider>().value = Float(_arg);
            return;
        }
        foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
        {
            MethodInfo method = behaviour.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == _method && m.GetParameters().Length == (_arg == null ? 0 : 1));
            if (method == null)
            {
                continue;
            }
            object[] args = _arg == null ? new object[0] : new object[] { Convert(_arg, method.GetParameters()[0].ParameterType) };
            object result = method.Invoke(behaviour, args);
            if (result is System.Collections.IEnumerator routine)
            {
                behaviour.StartCoroutine(routine);
            }
            return;
        }
        throw new ArgumentException("no " + _method + " on " + _path);
    }

    static object Convert(string _arg, Type _type)
    {
        if (_type.IsEnum)
        {
            return Enum.Parse(_type, _arg);
        }
        return System.Convert.ChangeType(_arg, _type, CultureInfo.InvariantCulture);
    }

    // A GameObject by its path of names from a scene root, inactive ones too; "Name#2" is the third sibling of that name.
    public GameObject Find(string _path)
    {
        string[] names = _path.Split('/');
        GameObject root = roots.FirstOrDefault(r => r != null && r.name == names[0]);
        Transform current = root == null ? null : root.transform;
        for (int i = 1; i < names.Length && current != null; i++)
        {
            string[] nameIndex = names[i].Split('#');
            int skip = nameIndex.Length > 1 ? int.Parse(nameIndex[1]) : 0;
            Transform next = null;
            foreach (Transform child in current)
            {
                if (child.name == nameIndex[0] && skip-- == 0)
                {
                    next = child;
                    break;
                }
            }
            current = next;
        }
        if (current == null)
        {
            throw new ArgumentException("no object at " + _path);
        }
        return current.gameObject;
    }

    // The active screens with the texts they show, and where the 3D buttons are on the screen.
    public string Screen()
    {
        StringBuilder sb = new StringBuilder();
        Camera cam = GameState.Instance.mainCamera;
        sb.AppendLine("state: " + GameState.currentGameState);
        foreach (Transform screen in canvas.transform)
        {
            if (!screen.gameObject.activeSelf || !screenNames.Contains(screen.name))
            {
                continue;
            }
            sb.AppendLine("[" + screen.name + "]");
            foreach (TMP_Text text in screen.GetComponentsInChildren<TMP_Text>(false))
            {
                // The editor's sidebar counts are listed with their buttons below.
                if (!string.IsNullOrEmpty(text.text) && text.transform.parent.GetComponent<TrackPieceButton>() == null)
                {
                    sb.AppendLine("  " + PathOf(text.transform) + ": " + text.text);
                }
            }
            foreach (Text text in screen.GetComponentsInChildren<Text>(false))
            {
                if (!string.IsNullOrEmpty(text.text))
                {
                    sb.AppendLine("  " + PathOf(text.transform) + ": " + text.text);
                }
            }
            foreach (TMP_InputField field in screen.GetComponentsInChildren<TMP_InputField>(false))
            {
                sb.AppendLine("  " + PathOf(field.transform) + " (input): " + field.text);
            }
            foreach (Slider slider in screen.GetComponentsInChildren<Slider>(false))
            {
                sb.AppendLine("  " + PathOf(slider.transform) + " (slider): " + slider.value.ToString(CultureInfo.InvariantCulture));
            }
        }
        foreach (CubeButton cube in EngineLoop.Active<CubeButton>())
        {
            sb.AppendLine("cube " + cube.targetState + " at " + ScreenPos(cam, cube.transform.position));
        }
        foreach (MapLevel slot in EngineLoop.Active<MapLevel>())
        {
            sb.AppendLine("map " + (slot.isChest ? "chest" : "course " + slot.numberText.text) + (slot.unlocked ? "" : " (locked)") + " at " + ScreenPos(cam, slot.transform.position));
        }
        // The editor: the sidebar's piece buttons of the open tab and the placed pieces (world x y z).
        foreach (BuildingPieces.BuildingPiece piece in GameState.buildingPieces.pieces.Where(p => p.button != null && p.button.gameObject.activeInHierarchy))
        {
            sb.AppendLine("sidebar " + piece.name + (piece.button.countText.enabled ? " " + piece.button.countText.text : "") + " at " + ScreenPos(GameState.Instance.gameUI.UICamera, piece.button.transform.position));
        }
        if (named["UIEditor"].activeSelf)
        {
            foreach (TrackManager.TrackPiece piece in TrackManager.Instance.currentTrackData.trackPieces.Values.Where(p => p.instance != null))
            {
                Vector3 w = piece.instance.transform.position;
                sb.AppendLine("piece " + piece.id + " " + piece.name + " (" + w.x.ToString("0.##", CultureInfo.InvariantCulture) + " " + w.y.ToString("0.##", CultureInfo.InvariantCulture) + " " + w.z.ToString("0.##", CultureInfo.InvariantCulture) + ") turned " + Mathf.RoundToInt(piece.instance.transform.eulerAngles.y) + (piece.mirrored ? " mirrored" : "") + " at " + ScreenPos(cam, w));
            }
        }
        return sb.ToString().TrimEnd();
    }

    static string ScreenPos(Camera _cam, Vector3 _world)
    {
        Vector3 p = _cam.WorldToScreenPoint(_world);
        return Mathf.RoundToInt(p.x) + " " + Mathf.RoundToInt(p.y);
    }

    public static string PathOf(Transform _t)
    {
        string path = NameOf(_t);
        for (Transform p = _t.parent; p != null; p = p.parent)
        {
            path = NameOf(p) + "/" + path;
        }
        return path;
    }

    // The name as Find reads it: "#N" after it for the N-th later sibling of the same name.
    static string NameOf(Transform _t)
    {
        int index = 0;
        for (int i = 0; _t.parent != null && _t.parent.GetChild(i) != _t; i++)
        {
            index += _t.parent.GetChild(i).name == _t.name ? 1 : 0;
        }
        return index > 0 ? _t.name + "#" + index : _t.name;
    }

    // Leaving the game, as the engine does: the scripts get OnApplicationQuit (GameState saves).
    public void Quit()
    {
        EngineLoop.Frame();
        EngineLoop.Quit();
    }
}
