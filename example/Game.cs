// The host: loads PinGPS as the BepInEx loader would, builds a small world as the game would, and
// turns typed commands into input and frames, printing what a player would see and hear.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Sets up the global engine state and loads the plug-ins once in the constructor, then enters
/// world 1. After that, Run turns each command into input, state changes or frames. Changing worlds
/// stores the current map's saved pins under the old world id and rebuilds every world object from
/// scratch.
/// </summary>
public sealed class Game
{
    /// <summary>
    /// Printed for an unknown command and also for any command whose arguments are missing or do
    /// not parse.
    /// </summary>
    private const string Hint = "commands (README): pin X Z NAME, unpin NAME, pins, click X Z, dblclick X Z, hold/release/press KEY,"
        + " move X Z, turn DEG, ground H, screen W H, show/hide PANEL, die, revive, frames N, world ID, quit";

    // The character: its custom data goes with it from world to world; each world keeps its own pins.
    private readonly Dictionary<string, string> _customData = new Dictionary<string, string>();
    /// <summary>
    /// Filled only by LeaveWorld, so the current world's pins live only in _map until the world is
    /// left; EnterWorld restores them from here.
    /// </summary>
    private readonly Dictionary<long, List<(Vector3 pos, string name)>> _worldPins = new Dictionary<long, List<(Vector3, string)>>();
    /// <summary>
    /// Registered with each new world's ZNetScene, so GetPrefab finds these two by name;
    /// sfx_chest_open is never added, so GetPrefab gives null for it.
    /// </summary>
    private readonly List<GameObject> _sounds = new List<GameObject>();
    private long _worldId;
    private GameObject _world;
    private Minimap _map;
    private Player _player;
    private GameCamera _camera;

    public Game()
    {
        // String interpolation in Print follows the current culture, so this keeps printed numbers
        // in the form "3.5" rather than "3,5".
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // The key sets are static, so this clears anything left in them from earlier use in the
        // same process.
        Input.ResetInputAxes();
        Screen.width = 1920;
        Screen.height = 1080;
        Heightmap.m_groundHeight = 32f;
        // These panel flags are static, so they outlast world changes; only hud, chat and map
        // state are rebuilt per world.
        InventoryGui.m_visible = Menu.m_visible = StoreGui.m_visible = TextInput.m_visible = Console.m_visible = false;
        Localization.instance = new Localization();
        Localization.instance.m_translations["$location_trader"] = "Trader";
        _sounds.Add(GameObject.LoadPrefab("sfx_gui_select", typeof(ZSFX)));
        _sounds.Add(GameObject.LoadPrefab("sfx_gui_biomefound", typeof(ZSFX)));
        // Loaded with the game's assets but not registered with the network scene.
        GameObject.LoadPrefab("sfx_chest_open", typeof(ZSFX));

        // The loader: a plug-in whose BepInProcess names this game's process is added to its object.
        Loader = new GameObject("BepInEx_Manager");
        // Only the plug-in's own assembly is scanned, and a type is loaded only if it derives from
        // BaseUnityPlugin and carries a BepInProcess naming valheim.exe.
        foreach (Type type in typeof(PinGPS.PinGPSPlugin).Assembly.GetTypes())
            if (type.IsSubclassOf(typeof(BaseUnityPlugin)) && type.GetCustomAttributes<BepInProcess>().Any(p => p.ProcessName == "valheim.exe"))
                Loader.AddComponent(type);

        // Runs one frame before any world object exists, so the plug-ins first run with no
        // network, map or player.
        EngineLoop.RunFrame(); // the main menu
        EnterWorld(1);
    }

    public GameObject Loader { get; }

    /// <summary>
    /// Builds a fresh world on every call. The Minimap is created before stored pins are restored,
    /// because AddPin needs it. The player gets the same _customData dictionary each time, so data
    /// written in one world is seen in the next.
    /// </summary>
    private void EnterWorld(long id)
    {
        _worldId = id;
        _world = new GameObject("World");
        _world.AddComponent<ZNet>().m_worldUID = id;
        _world.AddComponent<ZNetScene>().m_prefabs.AddRange(_sounds);
        _world.AddComponent<ZoneSystem>();
        _world.AddComponent<Chat>();
        _map = _world.AddComponent<Minimap>();
        // A world visited for the first time has no entry, so its map starts empty; restored pins
        // are marked to be saved again.
        if (_worldPins.TryGetValue(id, out var pins))
            foreach ((Vector3 pos, string name) in pins)
                _map.AddPin(pos, name, true);

        TextMeshProUGUI healthText = Child("HealthText").AddComponent<TextMeshProUGUI>();
        healthText.font = new TMP_FontAsset();
        _world.AddComponent<Hud>().m_healthText = healthText;

        _player = Child("Player").AddComponent<Player>();
        _player.m_customData = _customData;
        // The player starts at the origin, standing on the current ground height.
        _player.transform.position = new Vector3(0f, Heightmap.m_groundHeight, 0f);
        _camera = Child("Main Camera").AddComponent<GameCamera>();
    }

    private GameObject Child(string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(_world.transform, false);
        return child;
    }

    private void LeaveWorld()
    {
        // Keeps only the pins marked for saving, with position and name alone, so checked and
        // pulsing marks are lost on return; a pin added with save set to false does not come back.
        _worldPins[_worldId] = _map.Pins.Where(p => p.m_save).Select(p => (p.m_pos, p.m_name)).ToList();
        Object.Destroy(_world);
        // Gives the plug-ins one frame with no world between leaving one world and entering the
        // next.
        EngineLoop.RunFrame(); // the main menu
    }

    /// <summary>Runs one command line; false once the host has quit.</summary>
    public bool Run(string line)
    {
        // Splits on any run of whitespace, so "pin  10 20  Big   Rock" gives five words, and Rest
        // joins them back as "Big Rock".
        string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        // A missing word throws IndexOutOfRangeException, a bad number throws FormatException, an
        // unknown key or panel throws ArgumentException and an out-of-range integer throws
        // OverflowException; each of these prints the hint instead.
        try
        {
            if (w.Length == 0)
                return true;
            switch (w[0])
            {
                case "pin":
                    // The pin's height is always 0, whatever the ground height is.
                    _map.AddPin(new Vector3(Number(w[1]), 0f, Number(w[2])), Rest(w, 3), true);
                    break;
                case "unpin":
                    // Matches the whole rest of the line exactly; when several pins share the
                    // name, only the first is removed.
                    Minimap.PinData pin = _map.Pins.FirstOrDefault(p => p.m_name == Rest(w, 1));
                    if (pin == null) Print($"no pin named {Rest(w, 1)}");
                    else _map.RemovePin(pin);
                    break;
                case "pins":
                    foreach (Minimap.PinData p in _map.Pins)
                        Print($"pin {p.m_name} at ({p.m_pos.x:0.##}, {p.m_pos.z:0.##}){(p.m_checked ? " checked" : "")}{(p.m_animate ? " pulsing" : "")}");
                    break;
                case "click":
                case "dblclick":
                    // The large map must be shown first with "show map", or the click does
                    // nothing.
                    if (!Minimap.IsOpen()) Print("the map is not open");
                    else _map.Click(new Vector3(Number(w[1]), 0f, Number(w[2])), w[0] == "dblclick");
                    break;
                case "hold":
                    // Keys take effect only in a later frame, so a "frames N" command must follow
                    // before the plug-in sees them.
                    Input.Hold(Key(w[1]));
                    break;
                case "release":
                    Input.Release(Key(w[1]));
                    break;
                case "press":
                    Input.Press(Key(w[1]));
                    break;
                case "move":
                    _player.transform.position = new Vector3(Number(w[1]), Heightmap.m_groundHeight, Number(w[2]));
                    break;
                case "turn":
                    _camera.m_yaw = Number(w[1]);
                    break;
                case "ground":
                    Heightmap.m_groundHeight = Number(w[1]);
                    // Keeps the player standing on the ground after it moves.
                    _player.transform.position = new Vector3(_player.transform.position.x, Heightmap.m_groundHeight, _player.transform.position.z);
                    break;
                case "screen":
                    // The cast truncates, so "screen 1280.9 720" gives a width of 1280.
                    Screen.width = (int)Number(w[1]);
                    Screen.height = (int)Number(w[2]);
                    break;
                case "show":
                case "hide":
                    SetPanel(w[1], w[0] == "show");
                    break;
                case "die":
                case "revive":
                    _player.m_dead = w[0] == "die";
                    break;
                case "frames":
                    // A count of 0 or less runs no frames but still prints the marker, which
                    // reports the current state.
                    for (int i = int.Parse(w[1], CultureInfo.InvariantCulture); i > 0; i--)
                        EngineLoop.RunFrame();
                    PrintMarker();
                    break;
                case "world":
                    // The id is parsed before leaving, so a bad id prints the hint and the current
                    // world stays intact.
                    long id = long.Parse(w[1], CultureInfo.InvariantCulture);
                    LeaveWorld();
                    EnterWorld(id);
                    break;
                case "quit":
                    // Program calls Quit itself only when input ends, so this path returns false
                    // to stop its loop instead.
                    Quit();
                    return false;
                default:
                    Print(Hint);
                    break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException || e is OverflowException)
        {
            Print(Hint);
        }
        return true;
    }

    /// <summary>Unloads the plug-in as the loader does when the game closes, then the rest.</summary>
    public void Quit()
    {
        // The loader goes first so the plug-in is unloaded while the world still exists, as it is
        // when the game closes.
        Object.Destroy(Loader);
        foreach (GameObject gameObject in Resources.FindObjectsOfTypeAll<GameObject>())
            Object.Destroy(gameObject);
    }

    private void SetPanel(string panel, bool shown)
    {
        switch (panel)
        {
            case "hud": Hud.instance.m_visible = shown; break;
            case "map": _map.m_largeMapShown = shown; break;
            case "inventory": InventoryGui.m_visible = shown; break;
            case "menu": Menu.m_visible = shown; break;
            case "store": StoreGui.m_visible = shown; break;
            case "textinput": TextInput.m_visible = shown; break;
            case "console": Console.m_visible = shown; break;
            case "chat": Chat.instance.m_focused = shown; break;
            case "pinname": _map.m_nameInputFocused = shown; break;
            // Reaches the catch in Run, so an unknown panel name prints the hint.
            default: throw new ArgumentException(panel);
        }
    }

    private static void PrintMarker()
    {
        // Searches every loaded component by object name, and the first match wins if several
        // share a name.
        T Part<T>(string name) where T : Component => Resources.FindObjectsOfTypeAll<T>().FirstOrDefault(c => c.name == name);
        RectTransform marker = Part<RectTransform>("Marker");
        if (marker == null || !marker.gameObject.activeInHierarchy)
        {
            Print("marker: hidden");
            return;
        }
        Image icon = Part<Image>("Icon");
        Image arrow = Part<Image>("Arrow");
        TextMeshProUGUI label = Part<TextMeshProUGUI>("Label");
        Quaternion turn = arrow.transform.localRotation;
        // Reads the rotation about the screen axis: a quaternion (0, 0, 0.7071, 0.7071) gives 2 ×
        // atan2(0.7071, 0.7071) = 2 × 45 = 90 degrees.
        string arrowText = arrow.gameObject.activeSelf ? $"arrow {2 * Math.Atan2(turn.z, turn.w) * 180 / Math.PI:0} deg" : "no arrow";
        // Maps a channel from 0–1 onto 0–255; 0.5 gives 127.5, which Math.Round takes to the even
        // 128.
        int Byte(float channel) => (int)Math.Round(channel * 255f);
        // Newlines in the label are shown as " | ", so each report stays on one line.
        Print($"marker: at ({marker.anchoredPosition.x:0}, {marker.anchoredPosition.y:0}) icon {icon.rectTransform.sizeDelta.x:0.#}px"
            + $" #{Byte(label.color.r):X2}{Byte(label.color.g):X2}{Byte(label.color.b):X2} \"{label.text.Replace("\n", " | ")}\" {arrowText}");
    }

    /// <summary>
    /// Accepts a sign, decimals and exponents, such as "1e3", which gives 1000. Thousands
    /// separators are not accepted, so "1,000" throws FormatException.
    /// </summary>
    private static float Number(string text) => float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

    /// <summary>
    /// Enum.TryParse accepts numeric text such as "99" and is case-sensitive here; IsDefined
    /// rejects numbers outside the enum, so "99" and "g" both throw.
    /// </summary>
    private static KeyCode Key(string text) => Enum.TryParse(text, out KeyCode key) && Enum.IsDefined(typeof(KeyCode), key) ? key : throw new ArgumentException(text);

    /// <summary>
    /// Throws when no words are left, so "pin 1 2" with no name is handled like a missing argument.
    /// </summary>
    private static string Rest(string[] words, int from) => words.Length > from ? string.Join(" ", words.Skip(from)) : throw new IndexOutOfRangeException();

    /// <summary>
    /// Named in full because Console here refers to the panel class.
    /// </summary>
    private static void Print(string text) => System.Console.WriteLine(text);
}
