/*
 * Keeps track of one map pin chosen as the GPS destination, picks the pin under the cursor for
 * clicks, and remembers the choice as x;z coordinates in the local player's custom data under a
 * per-world key. Tick is called every frame: it resets state when no minimap exists, restores the
 * saved pin once the player has existed for over a second, drops the target if its pin leaves the
 * map, keeps it pulsing and detects arrival. Set and Clear share a flag recording whether the pin
 * already animated, so only animation added here is undone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using HarmonyLib;
using UnityEngine;

namespace PinGPS
{
    /// <summary>
    /// The map pin the GPS is pointing at. Stored on the local player
    /// (per character and per world) as coordinates only.
    /// </summary>
    internal static class GpsTarget
    {
        /// <summary>
        /// Followed by the world UID in SaveKey, so each world gets its own entry.
        /// </summary>
        private const string SaveKeyPrefix = "velsavik.pingps.";

        /// <summary>
        /// Private map fields and method reached through reflection; the pin list is read when
        /// picking, ticking and restoring, and the update flag is set whenever the pin's animation
        /// changes.
        /// </summary>
        private static readonly AccessTools.FieldRef<Minimap, List<Minimap.PinData>> PinsRef =
            AccessTools.FieldRefAccess<Minimap, List<Minimap.PinData>>("m_pins");
        private static readonly AccessTools.FieldRef<Minimap, bool> PinUpdateRequiredRef =
            AccessTools.FieldRefAccess<Minimap, bool>("m_pinUpdateRequired");
        private static readonly ScreenToWorldPointFn ScreenToWorldPoint =
            AccessTools.MethodDelegate<ScreenToWorldPointFn>(
                AccessTools.Method(typeof(Minimap), "ScreenToWorldPoint"));

        private delegate Vector3 ScreenToWorldPointFn(Minimap minimap, Vector3 screenPos);

        internal static Minimap.PinData Pin { get; private set; }

        /// <summary>
        /// False after Set until the player is seen outside ArrivalDistance, so picking a pin you
        /// already stand beside does not count as an arrival at once.
        /// </summary>
        private static bool _armed;
        /// <summary>
        /// True when the pin was animating before it was targeted; such pins are then left
        /// animating.
        /// </summary>
        private static bool _pinWasAnimated;

        /// <summary>
        /// Lets Restore run at most once until the minimap disappears.
        /// </summary>
        private static bool _restoreDone;
        private static float _playerAliveTime;

        /// <summary>Pin under the mouse cursor on the large map.</summary>
        internal static Minimap.PinData FindPinUnderCursor(Minimap minimap)
        {
            Vector3 cursor = ScreenToWorldPoint(minimap, ZInput.pointerPosition);
            // The pick radius grows with the large-map zoom: with m_removeRadius 10 and LargeZoom
            // 0.5 it is 10 * (0.5 * 2) = 10 world units.
            float radius = minimap.m_removeRadius * (minimap.LargeZoom * 2f);

            Minimap.PinData best = null;
            float bestDistance = float.MaxValue;
            foreach (Minimap.PinData pin in PinsRef(minimap))
            {
                // Only saved pins whose icon is currently active on the map can be picked.
                if (!pin.m_save || pin.m_uiElement == null || !pin.m_uiElement.gameObject.activeInHierarchy)
                    continue;
                float distance = Utils.DistanceXZ(cursor, pin.m_pos);
                // Strict comparisons keep the first of equally close pins and reject a pin lying
                // exactly on the radius.
                if (distance < radius && distance < bestDistance)
                {
                    best = pin;
                    bestDistance = distance;
                }
            }
            return best;
        }

        /// <summary>Clicking the pin already under the GPS turns it off, anything else retargets.</summary>
        internal static void Toggle(Minimap.PinData pin)
        {
            // Reference comparison, so only the same pin object switches the GPS off.
            if (pin == Pin)
            {
                TurnOff();
                return;
            }

            Set(pin);
            Sounds.Play(ModConfig.SetSound.Value);
            Player.m_localPlayer?.Message(MessageHud.MessageType.TopLeft,
                ModConfig.MsgSet.Value + ": " + DisplayName(pin), 0, pin.m_icon);
        }

        internal static void TurnOff()
        {
            if (Pin == null) return;
            Clear(forget: true);
            Sounds.Play(ModConfig.SetSound.Value);
            Player.m_localPlayer?.Message(MessageHud.MessageType.TopLeft, ModConfig.MsgOff.Value);
        }

        internal static string DisplayName(Minimap.PinData pin)
        {
            if (string.IsNullOrEmpty(pin.m_name)) return "";
            return Localization.instance == null ? pin.m_name : Localization.instance.Localize(pin.m_name);
        }

        internal static void Tick()
        {
            Minimap minimap = Minimap.instance;
            if (minimap == null)
            {
                // Without a minimap the target is dropped without touching the save, and restore
                // is rearmed.
                Pin = null;
                _restoreDone = false;
                _playerAliveTime = 0f;
                return;
            }

            Player player = Player.m_localPlayer;
            if (player == null)
            {
                _playerAliveTime = 0f;
                return;
            }

            // Restore waits until the player has existed for over a second, about 60 frames at 60
            // fps, and is skipped if a pin was chosen before then.
            _playerAliveTime += Time.deltaTime;
            if (!_restoreDone && _playerAliveTime > 1f)
            {
                _restoreDone = true;
                if (Pin == null)
                    Restore(minimap, player);
            }

            if (Pin == null) return;

            // The pin was removed from the map, so the GPS switches off and the saved entry is
            // erased.
            if (!PinsRef(minimap).Contains(Pin))
            {
                Clear(forget: true);
                return;
            }

            // Repeated explicitly, in case something clears the animation flag.
            if (ModConfig.PulseOnMap.Value)
            {
                Pin.m_animate = true;
                PinUpdateRequiredRef(minimap) = true;
            }
            else if (Pin.m_animate && !_pinWasAnimated)
            {
                // Pulse disabled while a pin is targeted: restore its vanilla state.
                StopAnimation(minimap, Pin);
            }

            // Inside ArrivalDistance only an armed, living player turns the GPS off; with
            // TurnOffOnArrival false nothing happens.
            if (HorizontalDistance(player) < ModConfig.ArrivalDistance.Value)
            {
                if (_armed && !player.IsDead() && ModConfig.TurnOffOnArrival.Value)
                {
                    Clear(forget: true);
                    Sounds.Play(ModConfig.ArrivalSound.Value);
                    player.Message(MessageHud.MessageType.Center, ModConfig.MsgArrived.Value);
                }
            }
            else
            {
                _armed = true;
            }
        }

        internal static float HorizontalDistance(Player player)
        {
            // Returns 0 when nothing is targeted; height differences are ignored.
            return Pin == null ? 0f : Utils.DistanceXZ(player.transform.position, Pin.m_pos);
        }

        private static void Set(Minimap.PinData pin)
        {
            // Releases the previous pin's animation but keeps the save entry, which Save
            // overwrites just below.
            Clear(forget: false);
            Pin = pin;
            _pinWasAnimated = pin.m_animate;
            _armed = false;
            Save(pin.m_pos);
        }

        private static void Clear(bool forget)
        {
            // Only animation added by this class is stopped; a pin that pulsed before being
            // targeted keeps pulsing.
            if (Pin != null && Minimap.instance != null && !_pinWasAnimated)
                StopAnimation(Minimap.instance, Pin);
            Pin = null;
            if (forget) Save(null);
        }

        private static void StopAnimation(Minimap minimap, Minimap.PinData pin)
        {
            // Besides clearing the flag, the pin's UI element is destroyed and a pin update
            // requested, so the pulsing icon is not kept on the map.
            pin.m_animate = false;
            if (pin.m_uiElement != null)
            {
                UnityEngine.Object.Destroy(pin.m_uiElement.gameObject);
                pin.m_uiElement = null;
            }
            PinUpdateRequiredRef(minimap) = true;
        }

        private static string SaveKey()
        {
            // Null without a network instance, which makes Save and Restore do nothing.
            if (ZNet.instance == null) return null;
            return SaveKeyPrefix + ZNet.instance.GetWorldUID().ToString(CultureInfo.InvariantCulture);
        }

        private static void Save(Vector3? position)
        {
            Player player = Player.m_localPlayer;
            string key = SaveKey();
            if (player == null || key == null) return;

            // Only x and z are kept, joined by ';'; the round-trip "R" format with invariant
            // culture keeps full float precision and a '.' decimal point in any locale, e.g.
            // "123.5;-40.25".
            if (position.HasValue)
                player.m_customData[key] = position.Value.x.ToString("R", CultureInfo.InvariantCulture) + ";" +
                                           position.Value.z.ToString("R", CultureInfo.InvariantCulture);
            else
                player.m_customData.Remove(key);
        }

        private static void Restore(Minimap minimap, Player player)
        {
            string key = SaveKey();
            if (key == null || !player.m_customData.TryGetValue(key, out string data)) return;

            string[] parts = data.Split(';');
            // A malformed entry is left in place and ignored.
            if (parts.Length != 2 ||
                !float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x) ||
                !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float z))
                return;

            Vector3 position = new Vector3(x, 0f, z);

            foreach (Minimap.PinData pin in PinsRef(minimap))
            {
                // The first saved pin within 0.5 units horizontally is taken as the stored one.
                if (pin.m_save && Utils.DistanceXZ(position, pin.m_pos) < 0.5f)
                {
                    Set(pin);
                    PinGPSPlugin.Log.LogInfo($"GPS destination restored: {DisplayName(pin)} at {position}.");
                    return;
                }
            }

            // Nothing matched, so the entry is dropped and not searched for again.
            player.m_customData.Remove(key); // the pin is gone
        }
    }
}
