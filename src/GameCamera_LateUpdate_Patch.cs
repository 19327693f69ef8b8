using HarmonyLib;
using UnityEngine;

namespace PinGPS
{
    /// <summary>
    /// Refreshes the GPS marker once per frame, after the camera has been updated.
    /// </summary>
    [HarmonyPatch(typeof(GameCamera), "LateUpdate")]
    internal static class GameCamera_LateUpdate_Patch
    {
        private static readonly AccessTools.FieldRef<GameCamera, Camera> CameraRef =
            AccessTools.FieldRefAccess<GameCamera, Camera>("m_camera");

        /// <summary>
        /// A postfix runs after the vanilla LateUpdate has moved the camera, so the marker is
        /// placed for this frame's view and does not lag one frame.
        /// </summary>
        private static void Postfix(GameCamera __instance)
        {
            GpsHud.Instance?.Refresh(CameraRef(__instance));
        }
    }
}
