// Stand-in for the game's classes that the plug-in calls (player, HUD and panels, camera, input,
// localization, network objects, sounds, terrain). Panel and player states are set by the host;
// messages and sounds are printed, as the player would see and hear them.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public bool m_dead;

    private void Awake() => m_localPlayer = this;

    public bool IsDead() => m_dead;

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) =>
        System.Console.WriteLine($"message [{type}]: {msg}");
}

public class MessageHud
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2,
    }
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public TextMeshProUGUI m_healthText;
    public bool m_visible = true;

    private void Awake() => instance = this;

    public bool IsVisible() => m_visible;
}

// A panel whose shown state the host sets; each panel type keeps its own.
public class Panel<T>
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class InventoryGui : Panel<InventoryGui>
{
}

public class Menu : Panel<Menu>
{
}

public class StoreGui : Panel<StoreGui>
{
}

public class TextInput : Panel<TextInput>
{
}

public class Console : Panel<Console>
{
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_focused;

    private void Awake() => instance = this;

    public bool HasFocus() => m_focused;
}

public class GameCamera : MonoBehaviour
{
    private Camera m_camera;
    // Degrees clockwise from +Z, set by the host.
    public float m_yaw;

    private void Awake() => m_camera = gameObject.AddComponent<Camera>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LateUpdate()
    {
        Player player = Player.m_localPlayer;
        if (player == null) return;
        m_camera.transform.position = player.transform.position + new Vector3(0f, 1.8f, 0f);
        m_camera.transform.rotation = Quaternion.Euler(0f, m_yaw, 0f);
    }
}

public static class ZInput
{
    public static Vector3 pointerPosition => Input.mousePosition;

    public static bool GetKey(KeyCode key, bool logWarning = true) => Input.GetKey(key);
}

public static class Utils
{
    public static float DistanceXZ(Vector3 a, Vector3 b) => Mathf.Sqrt((a.x - b.x) * (a.x - b.x) + (a.z - b.z) * (a.z - b.z));
}

public class Localization
{
    public static Localization instance;
    public readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    // Replaces each $token it holds a translation for.
    public string Localize(string text) =>
        Regex.Replace(text, @"\$\w+", m => m_translations.TryGetValue(m.Value, out string word) ? word : m.Value);
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public long m_worldUID;

    private void Awake() => instance = this;

    public long GetWorldUID() => m_worldUID;
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake() => instance = this;

    public GameObject GetPrefab(string name) => m_prefabs.FirstOrDefault(p => p != null && p.name == name);
}

public class ZNetView
{
    public static bool m_forceDisableInit;
}

// The audio device's stand-in: a sound says which sound played where.
public class ZSFX : MonoBehaviour
{
    private void Awake() =>
        System.Console.WriteLine($"sound: {name.Replace("(Clone)", "")} at {transform.position}");
}

public class Heightmap
{
    // The terrain is loaded this far around the player; the host sets its height.
    public const float LoadedRadius = 200f;
    public static float m_groundHeight;

    public static bool GetHeight(Vector3 worldPos, out float height)
    {
        Player player = Player.m_localPlayer;
        bool loaded = player != null && Utils.DistanceXZ(worldPos, player.transform.position) < LoadedRadius;
        height = loaded ? m_groundHeight : 0f;
        return loaded;
    }
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public float m_waterLevel = 30f;

    private void Awake() => instance = this;
}
