using HarmonyLib;
using UnityEngine;

namespace PinGPS
{
    internal static class MapInput
    {
        internal static bool ModifierHeld()
        {
            return ZInput.GetKey(ModConfig.SelectModifier.Value, true);
        }
    }

    /// <summary>
    /// Interception of the left-clicks on the large map. While the modifier is
    /// held, a click on a pin selects it as GPS destination instead of the
    /// vanilla click handling. A click on an empty spot of the map keeps the
    /// vanilla behaviour.
    /// </summary>
    [HarmonyPatch(typeof(Minimap), "OnMapLeftClick")]
    internal static class Minimap_OnMapLeftClick_Patch
    {
        /// <summary>
        /// Returning false skips the vanilla handler; true lets it run as usual.
        /// </summary>
        private static bool Prefix(Minimap __instance)
        {
            if (!MapInput.ModifierHeld()) return true;

            Minimap.PinData pin = GpsTarget.FindPinUnderCursor(__instance);
            // Only a click that lands on a pin is taken over, so the modifier click on bare map
            // behaves as vanilla.
            if (pin == null) return true; // empty map: vanilla behaviour

            GpsTarget.Toggle(pin);
            return false; // skip the vanilla click
        }
    }

    /// <summary>The same modifier keeps a double-click from creating a new pin.</summary>
    [HarmonyPatch(typeof(Minimap), "OnMapDblClick")]
    internal static class Minimap_OnMapDblClick_Patch
    {
        /// <summary>
        /// While the modifier is held the vanilla double-click never runs, so the second click of a
        /// double-click cannot also place a pin.
        /// </summary>
        private static bool Prefix() => !MapInput.ModifierHeld();
    }
}
