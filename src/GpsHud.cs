using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PinGPS;

// The GPS marker, drawn on a screen-space overlay canvas, positioned over the world position of the selected
// pin and clamped to the screen edge when it falls off screen. Uses the font of the HUD's health text and the
// map pin's own icon sprite, so the marker always matches the pin it tracks.
internal class GpsHud : MonoBehaviour
{
    // UI sizes in the config are in screen pixels at this reference height; the screen rect is scaled from it.
    private const float ReferenceHeight = 1080f;

    internal static GpsHud? Instance { get; private set; }

    private Canvas? _canvas;
    private RectTransform? _marker;
    private Image? _icon;
    private RectTransform? _arrow;
    private Image? _arrowImage;
    private TextMeshProUGUI? _label;
    private int _lastRefreshFrame = -1;

    // The marker's height is interpolated toward the pin's ground level rather than snapped to it, so height
    // changes glide instead of stepping.
    private Minimap.PinData? _smoothedPin;
    private float _smoothedY;

    private void Awake()
    {
        Instance = this;
        BuildUi();
    }

    private void Update()
    {
        // Not refreshed this frame anymore (the selected pin went away without the normal hide path) — never leave a
        // ghost marker behind.
        if (_lastRefreshFrame < Time.frameCount - 1)
            Show(false);
    }

    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    private void BuildUi()
    {
        _canvas = gameObject.AddComponent<Canvas>();
        _canvas.renderMode = RenderMode.ScreenSpaceOverlay;

        // Behind other overlay canvases, so the pin marker never paints over UI that must stay readable.
        _canvas.sortingOrder = -100;

        _marker = NewRect("Marker", _canvas.transform);
        // With the anchor at the bottom-left of a pixel-unit overlay canvas, anchoredPosition
        // equals screen pixels, as returned by WorldToScreenPoint.
        _marker.anchorMin = _marker.anchorMax = Vector2.zero;
        _marker.pivot = new Vector2(0.5f, 0.5f);

        RectTransform iconRect = NewRect("Icon", _marker);
        _icon = iconRect.gameObject.AddComponent<Image>();
        _icon.preserveAspect = true;
        _icon.raycastTarget = false;

        _arrow = NewRect("Arrow", _marker);
        _arrowImage = _arrow.gameObject.AddComponent<Image>();
        _arrowImage.sprite = CreateArrowSprite();
        _arrowImage.raycastTarget = false;

        RectTransform labelRect = NewRect("Label", _marker);
        // The top pivot makes the label hang downward from its anchored position, below the icon.
        labelRect.pivot = new Vector2(0.5f, 1f);
        _label = labelRect.gameObject.AddComponent<TextMeshProUGUI>();
        _label.alignment = TextAlignmentOptions.Top;
        _label.overflowMode = TextOverflowModes.Overflow;
        _label.raycastTarget = false;

        Show(false);
    }

    private static RectTransform NewRect(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);

        return (RectTransform)go.transform;
    }

    // A simple upward-pointing triangle, white, with antialiased edges.
    private static Sprite CreateArrowSprite()
    {
        const int size = 64;

        var texture = new Texture2D(size, size, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
        var pixels = new Color32[size * size];

        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                // The triangle narrows from its base at the bottom row to the tip at the top row.
                float fromBottom = (y + 0.5f) / size;
                float half = (1f - fromBottom) * 0.5f;
                float dist = Mathf.Abs((x + 0.5f) / size - 0.5f);

                // ~1.5px antialiasing on both the slanted sides and the bottom.
                float alpha = Mathf.Clamp01((half - dist) * size * 0.75f)
                              * Mathf.Clamp01((fromBottom - 0.08f) * size * 0.5f);

                pixels[y * size + x] = new Color32(255, 255, 255, (byte)(alpha * 255f));
            }

        texture.SetPixels32(pixels);
        texture.Apply();

        return Sprite.Create(texture, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f));
    }

    private void Show(bool visible)
    {
        // Comparing first avoids calling SetActive every frame.
        if (_marker != null && _marker.gameObject.activeSelf != visible)
            _marker.gameObject.SetActive(visible);
    }

    // The marker stays hidden whenever the HUD itself is hidden or the map, inventory, menu, store, text input
    // or console is open.
    private static bool HudAllowsMarker() =>
        Hud.instance != null && Hud.instance.IsVisible() &&
        !Minimap.IsOpen() && !InventoryGui.IsVisible() && !Menu.IsVisible() && !StoreGui.IsVisible() &&
        !TextInput.IsVisible() && !Console.IsVisible();

    // Positions the marker off the camera's real projection of the pin.
    internal void Refresh(Camera camera)
    {
        _lastRefreshFrame = Time.frameCount;

        Minimap.PinData? pin = GpsTarget.Pin;
        Player player = Player.m_localPlayer;

        if (pin == null || player == null || player.IsDead() || camera == null || !HudAllowsMarker())
        {
            Show(false);

            return;
        }

        float distance = GpsTarget.HorizontalDistance(player);

        // Checked before Show(true), so the marker stays hidden inside the arrival distance.
        if (distance < ModConfig.ArrivalDistance.Value)
        {
            Show(false);

            return;
        }

        Show(true);
        ApplyStyle(pin);

        // The pin's own horizontal position, at a height above the ground under it.
        var world = new Vector3(pin.m_pos.x, TargetHeight(pin, camera), pin.m_pos.z);

        PlaceOnScreen(camera, world);

        _label!.text = LabelText(pin, distance);
    }

    // Where the marker should hover: the configured height above the terrain at the pin (never below the water
    // level). Where no terrain height is available, the camera's height is used instead.
    private float TargetHeight(Minimap.PinData pin, Camera camera)
    {
        float targetY = Heightmap.GetHeight(pin.m_pos, out float groundY)
            ? Mathf.Max(groundY, ZoneSystem.instance != null ? ZoneSystem.instance.m_waterLevel : 30f) +
              ModConfig.HeightAboveGround.Value
            : camera.transform.position.y;

        // The comparison is by object identity, so a different pin object counts as a new target
        // even if its data is equal.
        if (!ReferenceEquals(_smoothedPin, pin))
        {
            // A new target starts exactly where it belongs, not gliding up from the last one.
            _smoothedPin = pin;
            _smoothedY = targetY;
        }
        else
            _smoothedY = Mathf.Lerp(_smoothedY, targetY, 1f - Mathf.Exp(-4f * Time.unscaledDeltaTime));

        return _smoothedY;
    }

    private void ApplyStyle(Minimap.PinData pin)
    {
        // The label's top edge sits a little over half an icon below the icon's centre.
        float scale = Screen.height / ReferenceHeight;
        float iconSize = ModConfig.IconSize.Value * scale;

        _icon!.sprite = pin.m_icon;
        _icon.rectTransform.sizeDelta = new Vector2(iconSize, iconSize);

        _arrow!.sizeDelta = new Vector2(iconSize * 0.45f, iconSize * 0.45f);

        Color color = ModConfig.ParseTextColor();
        _arrowImage!.color = color;
        _label!.color = color;

        _label.fontSize = 20f * scale;
        _label.rectTransform.anchoredPosition = new Vector2(0f, -iconSize * 0.55f);
        _label.rectTransform.sizeDelta = new Vector2(400f * scale, 60f * scale);

        // The font and material are copied only when they differ, and only once the HUD's health
        // text exists.
        if (Hud.instance != null && Hud.instance.m_healthText != null && _label.font != Hud.instance.m_healthText.font)
        {
            _label.font = Hud.instance.m_healthText.font;
            _label.fontSharedMaterial = Hud.instance.m_healthText.fontSharedMaterial;
        }
    }

    private void PlaceOnScreen(Camera camera, Vector3 world)
    {
        Vector3 projected = camera.WorldToScreenPoint(world);
        bool behind = projected.z < 0f;

        Vector2 center = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
        // Behind the camera the projected point is mirrored through the screen centre, so the
        // direction is flipped to point toward the pin's real side.
        Vector2 dir = behind ? center - (Vector2)projected : (Vector2)projected - center;

        // The edge margin scales with the screen height, like the other UI sizes.
        float margin = ModConfig.EdgeMargin.Value * (Screen.height / ReferenceHeight);
        // Floored at 1 so an oversized margin cannot leave a zero or negative bound.
        float maxX = Mathf.Max(1f, center.x - margin);
        float maxY = Mathf.Max(1f, center.y - margin);

        bool clamped = behind || Mathf.Abs(dir.x) > maxX || Mathf.Abs(dir.y) > maxY;

        if (clamped)
        {
            // Straight ahead/behind has no direction of its own — fall back to straight down.
            if (dir.sqrMagnitude < 0.01f)
                dir = Vector2.down;

            // Walk from the centre until the rectangle edge, preserving the real bearing.
            float scaleX = Mathf.Abs(dir.x) > 0.0001f ? maxX / Mathf.Abs(dir.x) : float.MaxValue;
            float scaleY = Mathf.Abs(dir.y) > 0.0001f ? maxY / Mathf.Abs(dir.y) : float.MaxValue;
            // Scaling by the smaller factor stops at whichever edge comes first. With a 1920x1080
            // screen and a margin of 40, maxX is 920 and maxY is 500; dir (1840, 200) scales by
            // 0.5 to (920, 100).
            dir *= Mathf.Min(scaleX, scaleY);
        }

        _marker!.anchoredPosition = center + dir;

        bool showArrow = clamped && ModConfig.ShowEdgeArrow.Value;

        if (_arrow!.gameObject.activeSelf != showArrow)
            _arrow.gameObject.SetActive(showArrow);

        if (showArrow)
        {
            Vector2 d = dir.normalized;
            float iconSize = _icon!.rectTransform.sizeDelta.x;

            // At 0.75 of the icon size the arrow sits just outside the icon, whose edge is at half
            // its size.
            _arrow.anchoredPosition = d * (iconSize * 0.75f);
            // Atan2 measures from the +x axis, but the arrow sprite points up, hence the 90 degree
            // offset.
            _arrow.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg - 90f);
        }
    }

    private static string LabelText(Minimap.PinData pin, float distance)
    {
        string name = ModConfig.ShowName.Value ? GpsTarget.DisplayName(pin) : "";
        string dist = ModConfig.ShowDistance.Value ? FormatDistance(distance) : "";

        // The newline appears only when both parts are present. With both turned off the label is
        // empty.
        return name.Length > 0 && dist.Length > 0 ? name + "\n" + dist : name + dist;
    }

    private static string FormatDistance(float meters) =>
        meters >= 1000f ? (meters / 1000f).ToString("0.0", CultureInfo.InvariantCulture) + " km"
                        : Mathf.RoundToInt(meters) + " m";
}
