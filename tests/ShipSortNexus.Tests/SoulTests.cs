/*
 * Drives the soul camera through a scripted GameSession, which feeds keys, mouse moves and held
 * frames, and checks the camera, the on-screen text and the saved anchors after each step. The
 * tests cover entering and leaving the mode, the forced exits, click selection and anchor
 * placement, and the clamping of speed, sensitivity and pitch. FloorAtCrosshair recomputes
 * independently where a click should land, so anchor positions can be compared against it.
 */
using GameNetcodeStuff;
using UnityEngine;
using Xunit;

namespace ShipSortNexus.Tests
{
    public class SoulTests
    {
        /// <summary>
        /// One tab-separated anchor record for Shovel, passed as the session's anchors so the
        /// overlay has a numbered entry to list.
        /// </summary>
        private const string ShovelAheadOfEyes = "Shovel\t铲子\tGrabbableObject\t0\t1.3\t4\t0\tTrue\t2026-01-01T00:00:00.0000000Z\n";

        [Fact]
        public void F6_FliesTheSoulCameraLeashedOnTheSurface_EscReturns()
        {
            using var game = new GameSession(anchors: ShovelAheadOfEyes);
            PlayerControllerB player = game.Player;
            SoulMode soul = game.Plugin.Soul;

            game.Key("F6");
            Assert.Contains("SOUL LINK ESTABLISHED // 灵魂模式已接入", game.Screen);
            Assert.False(player.gameplayCamera.enabled || player.visorCamera.enabled || player.thisPlayerModelArms.enabled);
            Assert.Same(soul.Camera, StartOfRound.Instance.activeCamera);
            Assert.Contains(game.Screen, t => t.StartsWith("X "));
            Assert.Contains(game.Screen, t => t.StartsWith("SPEED "));
            // The anchor loaded from ShovelAheadOfEyes is listed as entry 01 under its display
            // name.
            Assert.Contains("#01  铲子", game.Screen);

            // 700 units at the default sensitivity 0.11 turn 9.24 degrees.
            game.Do("look 700 0");
            // The expected 99.24 implies the camera starts at yaw 90, plus the 9.24 degree turn.
            Assert.Equal(99.24f, soul.Camera.transform.eulerAngles.y, 1);
            Vector3 forward = soul.Camera.transform.forward, right = soul.Camera.transform.right;
            // Each key is checked against the axes captured once before moving, so all six
            // directions are measured in the same frame of reference.
            foreach ((string key, Vector3 direction) in new[] { ("W", forward), ("S", -forward), ("D", right), ("A", -right), ("Space", Vector3.up), ("LeftCtrl", Vector3.down) })
            {
                Vector3 before = soul.Position;
                // 15 frames at 8 m/s.
                game.Do("hold " + key + " 15");
                // 15 frames at 8 m/s give 2 m, which implies one frame advances 1/60 s.
                Assert.True(Vector3.Distance(before + direction * 2f, soul.Position) < 0.01f, key);
            }
            // Space and LeftCtrl move the camera only; the body neither jumps nor crouches.
            Assert.False(player.isJumping || player.isCrouching);
            game.Do("hold LeftShift 30");
            Assert.True(soul.Speed > 15f);

            // 400 frames at 8 m/s would cover about 53 m, but the leash stops the camera 30 m from
            // the ship centre.
            game.Do("orbit off", "hold W 400");
            Assert.Equal(30f, Vector3.Distance(soul.Position, game.Plugin.ShipCenter), 2);

            game.Key("Escape");
            Assert.False(game.Plugin.SoulActive);
            // Escape leaves soul mode without also opening the quick menu.
            Assert.False(player.quickMenuManager.isMenuOpen);
            Assert.True(player.gameplayCamera.enabled && player.visorCamera.enabled && player.thisPlayerModelArms.enabled);
            Assert.Same(player.gameplayCamera, StartOfRound.Instance.activeCamera);
            Assert.Contains("SOUL LINK CLOSED // 已返回身体", game.Screen);
        }

        [Fact]
        public void SoulMode_EndsOnF6_AndIsForcedBackWhenTheBodyLeavesOrDies()
        {
            using var game = new GameSession();
            PlayerControllerB player = game.Player;

            game.Key("F6");
            // A second F6 toggles the mode off.
            game.Key("F6");
            Assert.False(game.Plugin.SoulActive);
            Assert.True(player.gameplayCamera.enabled);
            Assert.Contains("SOUL LINK CLOSED // 已返回身体", game.Screen);

            game.Do("orbit off");
            game.Key("F6");
            // Moving the body 40 m away ends soul mode. While it stays there, F6 is refused.
            game.Do("player 40 0 0");
            Assert.False(game.Plugin.SoulActive);
            Assert.Contains("已离开飞船范围：灵魂模式强制终止", game.Screen);
            Assert.True(player.gameplayCamera.enabled);
            Assert.Same(player.gameplayCamera, StartOfRound.Instance.activeCamera);
            game.Key("F6");
            Assert.False(game.Plugin.SoulActive);
            Assert.Contains("当前不在飞船范围内，无法进入灵魂模式。", game.Screen);

            game.Do("player 0 0 0");
            game.Key("F6");
            Assert.True(game.Plugin.SoulActive);
            // Death also forces the view back to the body.
            game.Do("die");
            Assert.False(game.Plugin.SoulActive);
            Assert.Contains("信号丢失：已强制返回身体", game.Screen);
            Assert.True(player.gameplayCamera.enabled);
        }

        [Fact]
        public void SoulClicks_SelectAnItemAndSetItsAnchor_CancelOrCaptureTheHeldItem()
        {
            using var game = new GameSession();
            SoulMode soul = game.Plugin.Soul;
            GrabbableObject flashlight = game.Item("Flashlight");
            game.Player.DiscardHeldObject();

            game.Plugin.FocusItem(game.Item("Shovel"));
            // A click is only accepted after FocusItem has settled for 30 frames. The refused
            // early click is tested in the next method.
            game.Do("wait 30", "lmb");
            Assert.Same(game.Item("Shovel"), soul.SelectedItem);
            Assert.Contains("已选中: 铲子；左键设置坐标，右键取消。", game.Screen);
            // Pitching far down aims at the floor, since pitch stops at 85 degrees.
            game.Do("look 0 -1500");
            Vector3 floor = FloorAtCrosshair(soul);
            game.Do("lmb");
            LayoutAnchor anchor = Assert.Single(game.Plugin.Anchors.Anchors);
            Assert.Equal("Shovel", anchor.Key);
            Assert.True(Vector3.Distance(floor, anchor.LocalPosition) < 0.01f);
            Assert.Null(soul.SelectedItem);

            // Looking back up re-aims at the shovel. The left click reselects it and the right
            // click cancels.
            game.Do("look 0 1500", "lmb", "rmb");
            Assert.Null(soul.SelectedItem);
            Assert.Contains("已取消选择。", game.Screen);
            // Looking far up leaves nothing under the crosshair.
            game.Do("look 0 6000", "lmb");
            Assert.Contains("准星没有对准物品。", game.Screen);

            // With the flashlight held, a floor click stores an anchor for the held item even
            // though nothing is selected.
            game.Do("give Flashlight", "look 0 -7500");
            floor = FloorAtCrosshair(soul);
            game.Do("lmb");
            Assert.True(Vector3.Distance(floor, game.Plugin.Anchors.FindFirst("Flashlight").LocalPosition) < 0.01f);
            // The input guard kept the click from switching the flashlight on.
            Assert.False(flashlight.isBeingUsed);
        }

        [Fact]
        public void SoulClicks_EarlyFloorAndOffShipClicksAreRefused()
        {
            using var game = new GameSession();
            SoulMode soul = game.Plugin.Soul;
            GrabbableObject shovel = game.Item("Shovel");
            game.Player.DiscardHeldObject();

            game.Plugin.FocusItem(shovel);
            // This click comes before the 30-frame wait and selects nothing.
            game.Do("lmb");
            Assert.Null(soul.SelectedItem);
            game.Do("wait 30", "look 0 -1500", "lmb");
            // A floor click with no selection is refused.
            Assert.Contains("准星中间不是船内可抓取物品。", game.Screen);

            // The shovel is selected first. The second click then aims far upward, at a point
            // outside the ship.
            game.Do("look 0 1500", "lmb", "look 0 6000", "lmb");
            Assert.Contains("坐标点不在飞船范围内。", game.Screen);
            // The refused click keeps the selection and adds no anchor.
            Assert.Same(shovel, soul.SelectedItem);
            Assert.Empty(game.Plugin.Anchors.Anchors);
            game.Do("give Shovel");
            // Picking up the selected item clears the selection.
            Assert.Null(soul.SelectedItem);
        }

        [Fact]
        public void SoulCamera_ClampsSpeedSensitivityAndPitch()
        {
            using var game = new GameSession("[Soul]\nSpeed = 0.2\nSensitivity = 5\n");
            SoulMode soul = game.Plugin.Soul;

            game.Key("F6");
            Vector3 start = soul.Position;
            game.Do("hold W 60");
            // The configured 0.2 m/s is raised to 1 m/s, so 60 frames cover 1 m.
            Assert.Equal(1f, Vector3.Distance(start, soul.Position), 2);
            // Sensitivity 1 at most: 100 units turn 12 degrees, not 60.
            game.Do("look 100 0");
            Assert.Equal(102f, soul.Camera.transform.eulerAngles.y, 1);
            // 120 degrees down is held at 85, so the view does not flip over.
            game.Do("look 0 -1000");
            Assert.Equal(-Mathf.Sin(85f * Mathf.Deg2Rad), soul.Camera.transform.forward.y, 3);
        }

        /// <summary>Ship-local point where the soul camera's view ray meets the floor (world y 0),
        /// lifted 0.02 m off it as a crosshair point is.</summary>
        private static Vector3 FloorAtCrosshair(SoulMode soul)
        {
            Vector3 eye = soul.Camera.transform.position, direction = soul.Camera.transform.forward;
            // The ray parameter -eye.y / direction.y reaches world y 0. It is only positive when
            // the camera looks downward, as it does at both call sites.
            return ShipScene.Ship.InverseTransformPoint(eye + direction * (-eye.y / direction.y)) + Vector3.up * 0.02f;
        }
    }
}
