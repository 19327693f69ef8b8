// Stand-in for the game's map (Minimap): its pins and the large map's click handlers. Pins are added
// and removed by the host; the large map shows the world origin at the screen centre.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Minimap : MonoBehaviour
{
    public static Minimap instance;

    public class PinData
    {
        public string m_name;
        public Vector3 m_pos;
        public Sprite m_icon;
        public bool m_save;
        public bool m_checked;
        public bool m_animate;
        public RectTransform m_uiElement;
    }

    private List<PinData> m_pins = new List<PinData>();
    private bool m_pinUpdateRequired;
    private Sprite m_pinIcon;

    public float m_removeRadius = 64f;
    public float LargeZoom = 0.1f;
    public bool m_largeMapShown;
    public bool m_nameInputFocused;

    // Metres of world per screen pixel on the large map.
    private float PixelSize => LargeZoom * 10f;

    public static bool IsOpen() => instance != null && instance.m_largeMapShown;

    public static bool InTextInput() => instance != null && instance.m_nameInputFocused;

    public IReadOnlyList<PinData> Pins => m_pins;

    private void Awake()
    {
        instance = this;
        // The pin art is missing: a blank placeholder.
        m_pinIcon = Sprite.Create(new Texture2D(32, 32, TextureFormat.RGBA32, false), new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f));
    }

    private void Update()
    {
        if (!m_pinUpdateRequired) return;
        m_pinUpdateRequired = false;
        foreach (PinData pin in m_pins)
            if (pin.m_uiElement == null)
                pin.m_uiElement = NewIcon(pin);
    }

    public PinData AddPin(Vector3 pos, string name, bool save)
    {
        var pin = new PinData { m_name = name, m_pos = pos, m_icon = m_pinIcon, m_save = save };
        pin.m_uiElement = NewIcon(pin);
        m_pins.Add(pin);
        return pin;
    }

    public void RemovePin(PinData pin)
    {
        m_pins.Remove(pin);
        if (pin.m_uiElement != null) Destroy(pin.m_uiElement.gameObject);
    }

    private RectTransform NewIcon(PinData pin)
    {
        var icon = new GameObject("Pin " + pin.m_name, typeof(RectTransform));
        icon.transform.SetParent(transform, false);
        return (RectTransform)icon.transform;
    }

    // What the large map's UI does on a click: the pointer is over the world point, then the handler runs.
    public void Click(Vector3 world, bool doubleClick)
    {
        Input.mousePosition = new Vector3(world.x / PixelSize + Screen.width * 0.5f, world.z / PixelSize + Screen.height * 0.5f, 0f);
        if (doubleClick) OnMapDblClick();
        else OnMapLeftClick();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private Vector3 ScreenToWorldPoint(Vector3 screenPos) =>
        new Vector3((screenPos.x - Screen.width * 0.5f) * PixelSize, 0f, (screenPos.y - Screen.height * 0.5f) * PixelSize);

    // Vanilla: toggles the checked mark of the nearest pin under the cursor.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnMapLeftClick()
    {
        Vector3 cursor = ScreenToWorldPoint(ZInput.pointerPosition);
        PinData nearest = null;
        foreach (PinData pin in m_pins)
            if (Utils.DistanceXZ(cursor, pin.m_pos) < m_removeRadius * LargeZoom * 2f &&
                (nearest == null || Utils.DistanceXZ(cursor, pin.m_pos) < Utils.DistanceXZ(cursor, nearest.m_pos)))
                nearest = pin;
        if (nearest != null) nearest.m_checked = !nearest.m_checked;
    }

    // Vanilla: adds a pin at the cursor.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnMapDblClick() => AddPin(ScreenToWorldPoint(ZInput.pointerPosition), "", true);
}
