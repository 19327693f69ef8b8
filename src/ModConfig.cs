/*
 * Declares the plugin's settings as BepInEx config entries and binds them, with defaults,
 * descriptions and, for some numbers, an allowed range, in four sections: controls, display,
 * arrival and messages. Bind must run before any entry is read, since the fields stay null until
 * then. Other code reads each entry's Value at the moment of use, so reloading the file changes
 * behaviour without binding again.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace PinGPS
{
    // Section names carry a 1/2/3/4 prefix so the sections are listed in this order.
    internal static class ModConfig
    {
        /// <summary>
        /// Held during a left-click on the large map to pick or release a pin, and during a
        /// double-click to keep it from creating a pin.
        /// </summary>
        internal static ConfigEntry<KeyCode> SelectModifier;
        internal static ConfigEntry<KeyboardShortcut> TurnOffKey;

        internal static ConfigEntry<float> IconSize;
        internal static ConfigEntry<bool> ShowName;
        internal static ConfigEntry<bool> ShowDistance;
        internal static ConfigEntry<string> TextColor;
        internal static ConfigEntry<bool> ShowEdgeArrow;
        internal static ConfigEntry<float> EdgeMargin;
        internal static ConfigEntry<float> HeightAboveGround;
        /// <summary>
        /// Read every frame by the target tick, which either re-applies the pin's animation or
        /// removes the animation it added.
        /// </summary>
        internal static ConfigEntry<bool> PulseOnMap;

        /// <summary>
        /// Compared with the horizontal distance to the pin; TurnOffOnArrival decides whether
        /// coming within it clears the target.
        /// </summary>
        internal static ConfigEntry<float> ArrivalDistance;
        internal static ConfigEntry<bool> TurnOffOnArrival;
        /// <summary>
        /// Sound names are prefab names resolved by Sounds; blank values play nothing because Play
        /// returns early on whitespace.
        /// </summary>
        internal static ConfigEntry<string> SetSound;
        internal static ConfigEntry<string> ArrivalSound;

        /// <summary>
        /// Shown as written; MsgSet is followed by ": " and the pin's display name.
        /// </summary>
        internal static ConfigEntry<string> MsgSet;
        internal static ConfigEntry<string> MsgOff;
        internal static ConfigEntry<string> MsgArrived;

        internal static void Bind(ConfigFile cfg)
        {
            SelectModifier = cfg.Bind(
                "1 - Controls", "SelectModifier", KeyCode.LeftControl,
                "Hold this key and left-click a pin on the large map to make it the GPS destination. Do it again on the same pin to turn the GPS off.");

            // KeyboardShortcut.Empty as default means no key is bound.
            TurnOffKey = cfg.Bind(
                "1 - Controls", "TurnOffKey", KeyboardShortcut.Empty,
                "Optional key that turns the GPS off without opening the map (e.g. \"G\" or \"LeftAlt + G\"). Empty = none.");

            // AcceptableValueRange makes BepInEx clamp values outside 16 to 128.
            IconSize = cfg.Bind(
                "2 - Display", "IconSize", 40f,
                new ConfigDescription("Size of the on-screen icon, in pixels at 1080p (scaled with the resolution).", new AcceptableValueRange<float>(16f, 128f)));
            ShowName = cfg.Bind(
                "2 - Display", "ShowName", true, "Show the name of the pin under the icon (when the pin has one).");
            ShowDistance = cfg.Bind(
                "2 - Display", "ShowDistance", true, "Show the distance to the destination under the icon.");
            TextColor = cfg.Bind(
                "2 - Display", "TextColor", "#FFD966", "Color of the name/distance text: a hex code (#RRGGBB) or a Unity color name (yellow, orange, white...).");
            ShowEdgeArrow = cfg.Bind(
                "2 - Display", "ShowEdgeArrow", true, "When the destination is out of view, the icon sticks to the edge of the screen; this adds an arrow pointing towards it.");
            // Clamped to 0 to 300.
            EdgeMargin = cfg.Bind(
                "2 - Display", "EdgeMargin", 70f,
                new ConfigDescription("Distance (pixels at 1080p) kept from the screen edges when the icon is stuck to the edge.", new AcceptableValueRange<float>(0f, 300f)));
            HeightAboveGround = cfg.Bind(
                "2 - Display", "HeightAboveGround", 4f, "When the destination is close enough for the terrain to be loaded, the icon floats this many meters above the ground. Farther away it sits on the horizon.");
            PulseOnMap = cfg.Bind(
                "2 - Display", "PulseOnMap", true, "Make the active pin pulse on the map and minimap.");

            // Clamped to 1 to 200 meters.
            ArrivalDistance = cfg.Bind(
                "3 - Arrival", "ArrivalDistance", 10f,
                new ConfigDescription("You have arrived when you are this close (meters, horizontal distance).", new AcceptableValueRange<float>(1f, 200f)));
            TurnOffOnArrival = cfg.Bind(
                "3 - Arrival", "TurnOffOnArrival", true, "Turn the GPS off automatically on arrival. If false, the marker is just hidden while you are within ArrivalDistance.");
            // The same sound serves both setting and turning off the GPS.
            SetSound = cfg.Bind(
                "3 - Arrival", "SetSound", "sfx_gui_select", "Vanilla sound played when a destination is set or turned off. Empty = silent.");
            ArrivalSound = cfg.Bind(
                "3 - Arrival", "ArrivalSound", "sfx_gui_biomefound", "Vanilla sound played on arrival. Empty = silent.");

            MsgSet = cfg.Bind(
                "4 - Messages", "DestinationSet", "GPS destination set", "Message shown when a pin becomes the GPS destination.");
            MsgOff = cfg.Bind(
                "4 - Messages", "GpsOff", "GPS turned off", "Message shown when the GPS is turned off.");
            MsgArrived = cfg.Bind(
                "4 - Messages", "Arrived", "You have reached your destination", "Message shown on arrival.");
        }

        /// <summary>
        /// Any string TryParseHtmlString rejects, such as a typo, gives the fallback (1, 0.85,
        /// 0.4), which equals the default #FFD966: 0xD9 = 217 and 217/255 ≈ 0.85, 0x66 = 102 and
        /// 102/255 = 0.4.
        /// </summary>
        internal static Color ParseTextColor()
        {
            if (!ColorUtility.TryParseHtmlString(TextColor.Value, out Color color))
                color = new Color(1f, 0.85f, 0.4f);
            return color;
        }
    }
}
