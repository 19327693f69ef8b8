using System.IO;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace PinGPS
{
    /// <summary>
    /// GPS for Valheim (client-side): hold a modifier and left-click a pin on the
    /// map to make it the GPS destination. A marker stays pinned on the direction
    /// of the target, on the horizon when it is far away, and a sound plus a
    /// message tell you when you arrive.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInProcess("valheim.exe")]
    public class PinGPSPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// The GUID is also the Harmony id, so UnpatchSelf in OnDestroy removes only the patches
        /// made under it.
        /// </summary>
        public const string PluginGuid = "velsavik.valheim.pingps";
        public const string PluginName = "PinGPS-Velsavik";
        public const string PluginVersion = "1.0.0";

        internal static BepInEx.Logging.ManualLogSource Log { get; private set; }

        private Harmony _harmony;
        private FileSystemWatcher _watcher;
        /// <summary>
        /// Set by FileSystemWatcher events on a worker thread and read in Update on the main
        /// thread, so it is volatile; the reload itself runs only in Update.
        /// </summary>
        private volatile bool _configChanged;
        private GpsHud _hud;

        private void Awake()
        {
            Log = Logger;

            ModConfig.Bind(Config);
            _harmony = new Harmony(PluginGuid);
            _harmony.PatchAll(typeof(PinGPSPlugin).Assembly);

            GameObject hudObject = new GameObject("PinGPS_Hud");
            DontDestroyOnLoad(hudObject);
            _hud = hudObject.AddComponent<GpsHud>();

            WatchConfigFile();
            Log.LogInfo($"{PluginName} {PluginVersion} loaded.");
        }

        // Config hot-reload: watch the file and reload it when it changes.
        private void WatchConfigFile()
        {
            // Watches just the one config file by name; Renamed and Created are included because
            // an editor may save by writing a new file and renaming it over the old one.
            _watcher = new FileSystemWatcher(Path.GetDirectoryName(Config.ConfigFilePath),
                                             Path.GetFileName(Config.ConfigFilePath))
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size,
                IncludeSubdirectories = false,
            };
            _watcher.Changed += (_, __) => _configChanged = true;
            _watcher.Created += (_, __) => _configChanged = true;
            _watcher.Renamed += (_, __) => _configChanged = true;
            _watcher.EnableRaisingEvents = true;
        }

        private void Update()
        {
            // Tick runs before the turn-off key check so a pin whose map has gone is already
            // cleared.
            GpsTarget.Tick();

            // The key is ignored while any text field has focus, so typing its letter in chat or a
            // pin name does not turn the GPS off.
            if (GpsTarget.Pin != null && ModConfig.TurnOffKey.Value.IsDown() && !IsTyping())
                GpsTarget.TurnOff();

            if (!_configChanged) return;
            _configChanged = false;
            try
            {
                Config.Reload();
                Log.LogInfo("Config reloaded.");
            }
            catch (IOException)
            {
                // The flag is set again so the reload is retried on every frame until the file can
                // be read.
                _configChanged = true; // half-written file, try again next frame
            }
        }

        private static bool IsTyping()
        {
            return Console.IsVisible()
                || TextInput.IsVisible()
                || Minimap.InTextInput()
                || (Chat.instance != null && Chat.instance.HasFocus());
        }

        private void OnDestroy()
        {
            _watcher?.Dispose();
            _harmony?.UnpatchSelf();
            if (_hud != null)
                Object.Destroy(_hud.gameObject);
        }
    }
}
