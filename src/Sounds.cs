/*
 * Found prefabs are cached by name and unknown names are warned about only once, while failed
 * lookups are retried on every later call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PinGPS
{
    /// <summary>
    /// Plays a vanilla sound at the local player's position: looks the prefab up
    /// by name and instantiates it with network initialisation disabled.
    /// </summary>
    internal static class Sounds
    {
        private static readonly Dictionary<string, GameObject> Cache = new Dictionary<string, GameObject>();
        private static readonly HashSet<string> Missing = new HashSet<string>();

        internal static void Play(string name)
        {
            Player player = Player.m_localPlayer;
            if (string.IsNullOrWhiteSpace(name) || player == null) return;
            name = name.Trim();

            GameObject prefab = Find(name);
            if (prefab == null)
            {
                if (Missing.Add(name)) PinGPSPlugin.Log.LogWarning($"Sound '{name}' not found.");
                return;
            }

            // The flag is raised only around Instantiate and lowered in finally, so an exception
            // cannot leave it set for other spawns.
            ZNetView.m_forceDisableInit = true;
            try
            {
                UnityEngine.Object.Instantiate(prefab, player.transform.position, Quaternion.identity);
            }
            finally
            {
                ZNetView.m_forceDisableInit = false;
            }
        }

        private static GameObject Find(string name)
        {
            // Unity's null check is also true for destroyed objects, so a cached prefab that was
            // unloaded is looked up again.
            if (Cache.TryGetValue(name, out GameObject cached) && cached != null)
                return cached;

            GameObject found = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(name) : null;

            if (found == null)
            {
                // Fall back to loaded root sound prefabs that are not part of a scene.
                foreach (ZSFX sfx in UnityEngine.Resources.FindObjectsOfTypeAll<ZSFX>())
                {
                    // A root object with no valid scene is a loaded asset, not an instance placed
                    // in the world.
                    if (sfx.name == name && sfx.transform.parent == null && sfx.gameObject.scene.IsValid() == false)
                    {
                        found = sfx.gameObject;
                        break;
                    }
                }
            }

            if (found != null) Cache[name] = found;
            return found;
        }
    }
}
