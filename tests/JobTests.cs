/*
 * Plays the plug-in's main features end to end through the host. Each test opens a fresh Session,
 * which loads the plug-in and enters world 1. It sends text commands such as pin, click, move and
 * frames, and checks the lines printed back: sounds, chat messages, marker readouts, pin lists and
 * log lines. Because the output is matched word for word, a change to any printed format or
 * default setting shows up here.
 */
using System.IO;
using System.Linq;
using System.Threading;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace PinGPS.Tests
{
    /// <summary>One test a job of shared/JOBS.md, played through the host.</summary>
    public class JobTests
    {
        [Fact]
        public void LoadWritesSettingsAndPatchesAndUnloadUndoesThem()
        {
            using var s = new Session();
            Assert.Contains("[Info   :PinGPS-Velsavik] PinGPS-Velsavik 1.0.0 loaded.", s.Loaded);
            string[] lines = File.ReadAllLines(Session.ConfigPath);
            // Counts seventeen setting lines, meaning lines with " = " that are not '#' comments,
            // in four numbered sections; adding, removing or renaming a setting or section fails
            // these two checks.
            Assert.Equal(17, lines.Count(l => !l.StartsWith("#") && l.Contains(" = ")));
            Assert.Equal(new[] { "[1 - Controls]", "[2 - Display]", "[3 - Arrival]", "[4 - Messages]" }, lines.Where(l => l.StartsWith("[")));
            Assert.True(Harmony.HasAnyPatches(PinGPSPlugin.PluginGuid));
            Assert.NotEmpty(Resources.FindObjectsOfTypeAll<GpsHud>());

            // Destroying the game's loader object is how the host unloads the plug-in. Afterwards
            // no patch under the plug-in's id and no GpsHud may remain, so unloading has to undo
            // both.
            Object.Destroy(s.Game.Loader);
            Assert.False(Harmony.HasAnyPatches(PinGPSPlugin.PluginGuid));
            Assert.Empty(Resources.FindObjectsOfTypeAll<GpsHud>());
        }

        [Fact]
        public void ModifierClickOnPinSetsDestination()
        {
            using var s = new Session();
            // The click at x 3 is 3 m from the pin at (0, 100), which is close enough to pick it.
            string shown = s.Run("pin 0 100 $location_trader", "show map", "hold LeftControl", "click 3 100", "frames 1", "pins");
            Assert.Contains("sound: sfx_gui_select at (0.0, 32.0, 0.0)", shown);
            Assert.Contains("message [TopLeft]: GPS destination set: Trader", shown);
            Assert.Contains("pin $location_trader at (0, 100) pulsing\n", shown); // not checked: vanilla skipped
        }

        [Fact]
        public void ClickingTheTargetAgainTurnsOffAndAnotherPinRetargets()
        {
            using var s = new Session();
            s.Target("0", "100");
            string shown = s.Run("pin 0 300 Far", "show map", "hold LeftControl", "click 0 300", "frames 1", "pins");
            Assert.Contains("GPS destination set: Far", shown);
            // Home is now listed without 'pulsing', so only the current target pulses.
            Assert.Contains("pin Home at (0, 100)\n", shown);
            // LeftControl is still held from the previous run, so this click on the current target
            // turns the GPS off rather than setting it again.
            shown = s.Run("click 0 300", "frames 1", "pins");
            Assert.Contains("sound: sfx_gui_select", shown);
            Assert.Contains("message [TopLeft]: GPS turned off", shown);
            Assert.Contains("pin Far at (0, 300)\n", shown);
        }

        [Fact]
        public void DoubleClickAddsAPinOnlyWithoutTheModifier()
        {
            using var s = new Session();
            Assert.Empty(s.Run("show map", "hold LeftControl", "dblclick 50 60", "pins"));
            // The pin has an empty name, which gives the two spaces after 'pin'.
            Assert.Equal("pin  at (50, 60)\n", s.Run("release LeftControl", "dblclick 50 60", "pins"));
        }

        [Fact]
        public void TurnOffKeyNeedsItsModifier()
        {
            // TurnOffKey is written as modifier + key, and G pressed alone must not count.
            using var s = new Session("[1 - Controls]\nTurnOffKey = LeftAlt + G\n");
            s.Target("0", "100");
            Assert.DoesNotContain("GPS turned off", s.Run("press G", "frames 1"));
            Assert.Contains("message [TopLeft]: GPS turned off", s.Run("hold LeftAlt", "press G", "frames 1"));
        }

        [Fact]
        public void MarkerShowsWhereTheCameraSeesThePin()
        {
            using var s = new Session();
            s.Target("0", "100");
            // x 960 is half the default 1920-pixel screen width, so a pin straight ahead is
            // centred. After turning 60 degrees the pin is off screen, and the marker sits at x
            // 1850, 70 pixels inside the right edge, with an arrow.
            Assert.Equal("marker: at (960, 561) icon 40px #FFD966 \"Home | 100 m\" no arrow\n", s.Run("frames 1"));
            Assert.Equal("marker: at (1850, 563) icon 40px #FFD966 \"Home | 100 m\" arrow -89 deg\n", s.Run("turn -60", "frames 1"));
            Assert.Equal("marker: hidden\n", s.Run("hide hud", "frames 1"));
        }

        [Fact]
        public void ComingWithinArrivalDistanceArrives()
        {
            using var s = new Session();
            s.Target("0", "100");
            // The first frame runs while the player is still 100 m away. Arrival needs that before
            // the move to 5 m away can count.
            string shown = s.Run("frames 1", "move 0 95", "frames 1");
            Assert.Contains("sound: sfx_gui_biomefound at (0.0, 32.0, 95.0)", shown);
            Assert.Contains("message [Center]: You have reached your destination", shown);
            // With the default settings, arrival turns the GPS off, so the marker stays hidden
            // even after walking away.
            Assert.EndsWith("marker: hidden\n", s.Run("move 0 0", "frames 1"));
        }

        [Fact]
        public void DeletingThePinClearsTargetAndSavedEntry()
        {
            using var s = new Session();
            s.Target("0", "100");
            s.Run("frames 1");
            Assert.Equal("marker: hidden\n", s.Run("unpin Home", "frames 1"));
            // Deleting the pin also removes the saved target from the player's custom data,
            // leaving it empty.
            Assert.Empty(Player.m_localPlayer.m_customData);
        }

        [Fact]
        public void TargetIsRestoredInItsOwnWorldOnly()
        {
            using var s = new Session();
            s.Target("0", "100");
            // World 2 gets a pin at the same spot as Home. The saved target belongs to world 1, so
            // it must not be restored there.
            s.Run("frames 1", "world 2", "pin 0 100 Other");
            Assert.DoesNotContain("restored", s.Run("frames 70"));
            // Back in world 1, the restore must not come within 55 frames but must come within the
            // next 10.
            Assert.DoesNotContain("restored", s.Run("world 1", "frames 55"));
            Assert.Contains("[Info   :PinGPS-Velsavik] GPS destination restored: Home at (0.0, 0.0, 100.0).", s.Run("frames 10"));
        }

        [Fact]
        public void EditedSettingsFileReloadsWhileRunning()
        {
            using var s = new Session();
            s.Target("0", "100");
            File.WriteAllText(Session.ConfigPath, File.ReadAllText(Session.ConfigPath).Replace("IconSize = 40", "IconSize = 500"));
            string shown = "";
            // The reload may come later than the next frame. So this polls for up to 100 frames,
            // sleeping 50 ms after each, for about five seconds in all.
            for (int i = 0; i < 100 && !shown.Contains("Config reloaded."); i++, Thread.Sleep(50))
                shown += s.Run("frames 1");
            Assert.Contains("[Info   :PinGPS-Velsavik] Config reloaded.", shown);
            // IconSize 500 is drawn at 128 px, so the size is capped at 128.
            Assert.Contains("icon 128px", s.Run("frames 1"));
        }

        [Fact]
        public void SoundsComeFromRegisteredOrLoadedPrefabs()
        {
            using (var s = new Session("[3 - Arrival]\nSetSound = sfx_chest_open\n"))
                Assert.Contains("sound: sfx_chest_open at (0.0, 32.0, 0.0)", s.Target("0", "100"));
            using (var s = new Session("[3 - Arrival]\nSetSound = sfx_missing\n"))
            {
                string shown = s.Target("0", "100") + s.Target("0", "200", "Far");
                // Targeting twice with the same missing sound gives exactly one warning and plays
                // nothing.
                Assert.Single(shown.Split('\n'), l => l == "[Warning:PinGPS-Velsavik] Sound 'sfx_missing' not found.");
                Assert.DoesNotContain("sound:", shown);
            }
            // An empty SetSound plays nothing and logs no sound line.
            using (var s = new Session("[3 - Arrival]\nSetSound = \n"))
                Assert.DoesNotContain("sound:", s.Target("0", "100"));
        }
    }
}
