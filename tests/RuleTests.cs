/*
 * Checks the smaller rules the features rest on, each in a fresh Session. These cover which pin a
 * click picks, when keys and the marker are ignored or hidden, and where the marker sits on
 * screen. They also cover how the label is built, when arrival counts, and how the saved target is
 * matched on restore. Several tests change ModConfig values directly between runs instead of
 * through the settings file.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace PinGPS.Tests
{
    /// <summary>The rules the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void ModifierClickPicksTheNearestShownSavedPinInReach()
        {
            using var s = new Session();
            s.Run("pin 0 100 A", "pin 0 110 B", "show map", "hold LeftControl");
            // B at 110 is 4 m from the click at 106 and A is 6 m away, so the nearer pin wins.
            Assert.Contains("set: B", s.Run("click 0 106"));
            // A click at 123 is 13 m from B and 23 m from A.
            Assert.DoesNotContain("GPS", s.Run("click 0 123")); // beyond the pick radius

            // Hiding B's map icon takes B out of the pick. A is 10 m from the click at 110 and is
            // still picked, so the reach lies between 10 and 13 m.
            Minimap.instance.Pins[1].m_uiElement.gameObject.SetActive(false);
            Assert.Contains("set: A", s.Run("click 0 110"));
            // A pin added with its save flag false is never picked, even when clicked exactly.
            Minimap.instance.AddPin(new Vector3(0f, 0f, 300f), "Unsaved", false);
            Assert.DoesNotContain("GPS", s.Run("click 0 300"));
        }

        [Fact]
        public void TurnOffKeyIsIgnoredWhileTyping()
        {
            using var s = new Session("[1 - Controls]\nTurnOffKey = G\n");
            s.Target("0", "100");
            // Each panel is open only around its own key press. The last press, with no panel
            // open, proves the key itself still works.
            foreach (string panel in new[] { "chat", "console", "textinput", "pinname" })
                Assert.DoesNotContain("GPS turned off", s.Run($"show {panel}", "press G", "frames 1", $"hide {panel}"));
            Assert.Contains("GPS turned off", s.Run("press G", "frames 1"));
        }

        [Fact]
        public void MarkerIsHiddenBehindPanelsWhenDeadAndWithoutCameraUpdate()
        {
            using var s = new Session();
            s.Target("0", "100");
            foreach (string panel in new[] { "map", "inventory", "menu", "store", "textinput", "console" })
                Assert.Equal("marker: hidden\n", s.Run($"show {panel}", "frames 1", $"hide {panel}"));
            Assert.Equal("marker: hidden\n", s.Run("die", "frames 1", "revive"));
            Assert.StartsWith("marker: at", s.Run("frames 1"));
            // Once the GameCamera is gone, the marker must hide. Two frames are run after
            // destroying it.
            Object.Destroy(Resources.FindObjectsOfTypeAll<GameCamera>()[0]);
            Assert.Equal("marker: hidden\n", s.Run("frames 2"));
        }

        [Fact]
        public void MarkerSticksToTheEdgeTowardThePin()
        {
            using var s = new Session();
            s.Target("-100", "-100", "BehindLeft");
            // The pin at (-100, -100) is about 141.4 m from the origin, which prints as 141 m.
            // Since it lies behind and to the left, the marker hugs the left edge at x 70.
            Assert.Equal("marker: at (70, 560) icon 40px #FFD966 \"BehindLeft | 141 m\" arrow 89 deg\n", s.Run("frames 1"));
            ModConfig.ShowEdgeArrow.Value = false;
            Assert.EndsWith("no arrow\n", s.Run("frames 1"));
            ModConfig.EdgeMargin.Value = 300f;
            // On a 300 by 1000 screen, a 300-pixel margin leaves no room, and the marker lands
            // near the middle at (149, 500).
            Assert.StartsWith("marker: at (149, 500)", s.Run("screen 300 1000", "frames 1"));
        }

        [Fact]
        public void MarkerFloatsAboveGroundOrWaterAndGlides()
        {
            using var s = new Session();
            s.Target("0", "100");
            Assert.StartsWith("marker: at (960, 561)", s.Run("frames 1"));
            // The reading one frame after the ground change differs from the one 300 frames later,
            // so the height glides rather than jumping at once.
            Assert.StartsWith("marker: at (960, 316)", s.Run("ground 60", "frames 1"));
            Assert.StartsWith("marker: at (960, 561)", s.Run("frames 300"));
            Assert.StartsWith("marker: at (960, 841)", s.Run("ground 0", "frames 300")); // water level 30 + 4 m
            // Retargeting to Far, 400 m away, puts the marker at y 540, the vertical centre of the
            // 1080-pixel screen.
            Assert.Contains("marker: at (960, 540)", s.Run("pin 0 400 Far", "show map", "hold LeftControl", "click 0 400", "hide map", "frames 1"));
        }

        [Fact]
        public void LabelFormatsNameDistanceAndColour()
        {
            using var s = new Session();
            s.Target("0", "1249");
            // 1249 m is printed in kilometres with one decimal, as 1.2 km.
            Assert.Contains("#FFD966 \"Home | 1.2 km\"", s.Run("frames 1"));
            ModConfig.TextColor.Value = "orange";
            ModConfig.ShowName.Value = false;
            // 1249 − 1096.6 = 152.4 m, which prints as 152 m. The colour name 'orange' gives
            // #FFA500.
            Assert.Contains("#FFA500 \"152 m\"", s.Run("move 0 1096.6", "frames 1"));
            // A colour that cannot be parsed falls back to the default #FFD966.
            ModConfig.TextColor.Value = "not a colour";
            ModConfig.ShowName.Value = true;
            ModConfig.ShowDistance.Value = false;
            Assert.Contains("#FFD966 \"Home\"", s.Run("frames 1"));
            ModConfig.ShowName.Value = false;
            // With both name and distance turned off, the label is an empty string.
            Assert.Contains("\"\"", s.Run("frames 1"));
        }

        [Fact]
        public void ArrivalNeedsToHaveBeenAwayAliveAndTurnOffOnArrival()
        {
            using var s = new Session();
            // The player starts 5 m from where the target is then set.
            s.Run("move 0 95");
            s.Target("0", "100");
            // Starting inside arrival distance does not count as arriving, because the player has
            // to have been away first.
            Assert.DoesNotContain("reached", s.Run("frames 5"));
            s.Run("move 0 0", "frames 1", "die");
            // A dead player does not arrive.
            Assert.DoesNotContain("reached", s.Run("move 0 95", "frames 1"));
            ModConfig.TurnOffOnArrival.Value = false;
            // Revived 5 m away with TurnOffOnArrival off, the marker is hidden while in range. The
            // target is kept, and the marker shows again after walking away.
            Assert.Equal("marker: hidden\n", s.Run("revive", "frames 1"));
            Assert.StartsWith("marker: at", s.Run("move 0 0", "frames 1"));
        }

        [Fact]
        public void RestoreMatchesWithinHalfAMetreAndDropsAStaleEntry()
        {
            using var s = new Session();
            s.Run("pin 0 100 Home");
            // A saved point 0.4 m off the pin still matches it.
            Player.m_localPlayer.m_customData["velsavik.pingps.1"] = "0.4;100";
            Assert.Contains("restored: Home", s.Run("frames 70"));

            s.Run("world 1");
            // 0.6 m off is beyond half a metre, so nothing is restored and the stale entry is
            // deleted, leaving the custom data empty.
            Player.m_localPlayer.m_customData["velsavik.pingps.1"] = "0.6;100";
            Assert.DoesNotContain("restored", s.Run("frames 70"));
            Assert.Empty(Player.m_localPlayer.m_customData);
        }

        [Fact]
        public void SoundLookupSkipsADestroyedCachedPrefab()
        {
            using var s = new Session();
            s.Target("0", "100");
            GameObject cached = ZNetScene.instance.GetPrefab("sfx_gui_select");
            // The destroyed prefab compares equal to null, so the lookup has to find the newly
            // registered one rather than use the cached object.
            Object.Destroy(cached);
            ZNetScene.instance.m_prefabs.Add(GameObject.LoadPrefab("sfx_gui_select", typeof(ZSFX)));
            Assert.Contains("sound: sfx_gui_select", s.Run("show map", "hold LeftControl", "click 0 100"));
        }
    }
}
