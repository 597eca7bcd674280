/*
 * Exercises the orbital console end to end through GameSession: keys and "wait" commands step the
 * game, clicks find on-screen labels by text, and the asserts read back the drawn text, the cfg
 * and anchors files, and item positions in ship-local space. Rows rebuilds the Items list from
 * EngineLoop.Labels by taking each label that sits just above a "  ·  TOOL" or "  ·  SCRAP" key
 * line. ClickRow turns an item name into the occurrence index of a repeated row button. Each test
 * opens its own session with a using declaration, so no state carries from one test to the next.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GameNetcodeStuff;
using UnityEngine;
using Xunit;

namespace ShipSortNexus.Tests
{
    public class ConsoleTests
    {
        /// <summary>
        /// Tab-separated anchor row in the column order key, display, type, X, Y, Z, rotation,
        /// follow-first flag and capture time; the Settings test loads it and reuses its tail for
        /// other keys through Replace.
        /// </summary>
        private const string ShovelRow = "Shovel\t铲子\tGrabbableObject\t1\t0\t2\t90\tTrue\t2026-01-01T00:00:00.0000000Z\n";
        /// <summary>
        /// Ship-local put-down spot for the player as a session starts, at the origin: 0.28 ahead
        /// along z and 0.035 up.
        /// </summary>
        private static readonly Vector3 Feet = new Vector3(0f, 0.035f, 0.28f);

        [Fact]
        public void Console_TabsOpenTheirScreens_LanguageCyclesAndIsStored()
        {
            using var game = new GameSession();
            game.Key("F8");
            game.Do("wait 5");
            // Visits every tab and ends on 总览, so the language button clicked next is on screen.
            foreach (var (tab, code) in new[] { ("布局", "02 / LAYOUT"), ("灵魂", "03 / SOUL"), ("物资", "04 / ITEMS"), ("设置", "05 / SETTINGS"), ("总览", "01 / OVERVIEW") })
            {
                game.Click(tab);
                Assert.Contains(code, game.Screen);
            }

            // Each click moves the language one step, 中文 to English to 日本語 and back to 中文,
            // relabels the screen at once and writes the new choice to the cfg file straight away.
            game.Click("界面语言: 中文");
            Assert.Contains("Overview", game.Screen);
            Assert.Contains("Held → Feet", game.Screen);
            Assert.Contains("Language = English", File.ReadAllText(game.CfgFile));

            game.Click("Language: English");
            Assert.Contains("概要", game.Screen);
            Assert.Contains("所持品→足元", game.Screen);
            Assert.Contains("Language = 日本語", File.ReadAllText(game.CfgFile));

            game.Click("言語: 日本語");
            Assert.Contains("总览", game.Screen);
            Assert.Contains("手持物品 → 脚下", game.Screen);
            Assert.Contains("Language = 中文", File.ReadAllText(game.CfgFile));
        }

        [Fact]
        public void Overview_HeldToFeet_PutsItDownInFront_AndIsDisabledWithEmptyHands()
        {
            using var game = new GameSession();
            // Turned and off the centre, so a ship-local/world mix-up or a wrong heading shows.
            game.Do("player 1 0 -1 90");
            game.Key("F8");
            game.Do("wait 5");
            game.Click("手持物品 → 脚下");

            GrabbableObject flashlight = game.Item("Flashlight");
            AssertNear(new Vector3(1.28f, 0.035f, -1f), game.Local("Flashlight"));
            Assert.False(flashlight.isHeld);
            Assert.Null(game.Player.currentlyHeldObjectServer);
            Assert.All(game.Player.ItemSlots, Assert.Null);
            Assert.Contains("已将 手电筒 放到脚下。", game.Screen);

            // A pocketed item with an empty hand still counts as held, and is the one put down.
            game.Do("give Shovel");
            // With slot 1 selected and no held object, the Shovel is reachable only through
            // ItemSlots, so the button has to look there.
            game.Player.currentItemSlot = 1;
            game.Player.currentlyHeldObjectServer = null;
            game.Click("手持物品 → 脚下");
            AssertNear(new Vector3(1.28f, 0.035f, -1f), game.Local("Shovel"));
            Assert.All(game.Player.ItemSlots, Assert.Null);

            // Past the toast, a click on the disabled button must neither act nor speak.
            game.Do("wait 280", "player 0 0 0 0");
            game.Click("手持物品 → 脚下");
            AssertNear(new Vector3(1.28f, 0.035f, -1f), game.Local("Flashlight"));
            Assert.Equal(string.Empty, game.Plugin.Toast);
            Assert.DoesNotContain("请先手持一件物品。", game.Log.ToString());
        }

        [Fact]
        public void Items_FiltersNearestFirst_Names_Locate_ToFeet_AndRefusesAnotherPlayersItem()
        {
            using var game = new GameSession();
            // It appears under 废料 below and lies 1.5 m from the player at the origin, which puts
            // it second in the nearest-first list.
            GrabbableObject orb = ShipScene.SpawnItem("Mystery orb", true, false, 5, new Vector3(0f, 0f, -1.5f));
            // Another player holds the Gold bar where it lies (the stand-in's Grab is the local
            // player's only).
            PlayerControllerB other = new GameObject("Player2").AddComponent<PlayerControllerB>();
            GrabbableObject gold = game.Item("Gold bar");
            gold.isHeld = true;
            gold.heldByPlayerOnServer = true;
            gold.playerHeldBy = other;
            other.ItemSlots[0] = gold;
            other.currentlyHeldObjectServer = gold;
            game.Key("F8");
            game.Do("wait 40");
            game.Click("物资");

            List<string> all = Rows();
            // Seven ship items plus the orb; the two middle rows are left unchecked.
            Assert.Equal(8, all.Count);
            Assert.Equal(new[] { "手电筒", "Mystery orb", "铲子", "霰弹枪" }, all.Take(4));
            Assert.Equal(new[] { "大车轴", "塑料鱼" }, all.Skip(6));
            // Each filter keeps the nearest-first order of the full list, and 手持 lists only the
            // local player's held item, not the Gold bar held by the other player.
            game.Click("工具");
            Assert.Equal(new[] { "手电筒", "铲子", "霰弹枪", "对讲机" }, Rows());
            game.Click("手持");
            Assert.Equal(new[] { "手电筒" }, Rows());
            game.Click("废料");
            Assert.Equal(new[] { "Mystery orb", "金条", "大车轴", "塑料鱼" }, Rows());

            Vector3 goldAt = game.Local("Gold bar");
            // The filter is still 废料, so ClickRow counts only the 脚下 buttons of scrap rows; the
            // refusal must leave both position and holder unchanged.
            ClickRow(game, "金条", "脚下");
            Assert.Contains("该物品正被其他玩家持有。", game.Screen);
            AssertNear(goldAt, game.Local("Gold bar"));
            Assert.Same(other, gold.playerHeldBy);

            ClickRow(game, "塑料鱼", "脚下");
            AssertNear(Feet, game.Local("Plastic fish"));
            Assert.Equal("塑料鱼", Rows()[0]);

            // A pocketed item goes to the feet; the one in hand stays there.
            game.Do("give Shovel");
            // Clears the 废料 filter so the Flashlight row is listed again.
            game.Click("全部");
            ClickRow(game, "手电筒", "脚下");
            AssertNear(Feet, game.Local("Flashlight"));
            Assert.Same(game.Item("Shovel"), game.Player.currentlyHeldObjectServer);

            // 定位 closes the console and enters soul mode; after two frames the soul camera's
            // forward ray must hit the orb's collider within 100 m.
            ClickRow(game, "Mystery orb", "定位");
            game.Do("wait 2");
            Assert.True(game.Plugin.SoulActive);
            Assert.False(game.Plugin.MenuOpen);
            Transform eye = game.Plugin.Soul.Camera.transform;
            Assert.True(Physics.Raycast(new Ray(eye.position, eye.forward), out RaycastHit hit, 100f, ~0, QueryTriggerInteraction.Ignore));
            Assert.Same(orb, hit.collider.GetComponentInParent<GrabbableObject>());
        }

        [Fact]
        public void Settings_SlidersSetTheValueAtTheMouse_SaveReloadAndResetSpeed()
        {
            using var game = new GameSession(anchors: ShovelRow);
            game.Key("F8");
            game.Do("wait 5");
            game.Click("设置");

            // Track: SF(220) right of its label, the page's width less SF(420), on the label's line.
            Rect speed = Label("移动速度");
            Rect sensitivity = Label("鼠标灵敏度");
            float left = speed.x + NexusUI.SF(220f);
            float width = Label("ABOUT / 关于").width - NexusUI.SF(420f);
            // A click a quarter of the way along the speed track sets 6.5 m/s, shown with one
            // decimal.
            At(game, "clickat", left + width * 0.25f, speed.center.y);
            Assert.Equal(6.5f, game.Plugin.SoulSpeedConfig.Value, 2);
            Assert.Contains("6.5 m/s", game.Screen);
            // A drag that ends past the track pins the value to the top of the range.
            At(game, "drag", left + 4f, sensitivity.center.y, left + width + 150f, sensitivity.center.y);
            Assert.Equal(0.35f, game.Plugin.SoulSensitivityConfig.Value, 3);
            // The drag started on the sensitivity track, so speed keeps its value.
            Assert.Equal(6.5f, game.Plugin.SoulSpeedConfig.Value, 2);

            game.Click("恢复默认速度");
            // The one reset button returns both speed (8) and sensitivity (0.11) to their
            // defaults.
            Assert.Equal(8f, game.Plugin.SoulSpeedConfig.Value);
            Assert.Equal(0.11f, game.Plugin.SoulSensitivityConfig.Value);
            Assert.Contains("8.0 m/s", game.Screen);

            // Deleting the file first shows that the save button writes it, not an earlier save.
            File.Delete(game.AnchorsFile);
            game.Click("保存锚点");
            Assert.StartsWith("Shovel\t", File.ReadAllText(game.AnchorsFile));

            // Two rows built from ShovelRow with only key and display swapped; reloading replaces
            // the in-memory anchors in file order.
            File.WriteAllText(game.AnchorsFile, ShovelRow.Replace("Shovel\t铲子", "Walkie-talkie\t对讲机") + ShovelRow.Replace("Shovel\t铲子", "Gold bar\t金条"));
            game.Click("重新载入锚点");
            game.Do("wait 1");
            Assert.Equal(new[] { "Walkie-talkie", "Gold bar" }, game.Plugin.Anchors.Anchors.Select(a => a.Key));
            Assert.Contains("ANCHOR 02", game.Screen);
            Assert.Contains("已重新载入锚点。", game.Screen);
        }

        /// <summary>The Items screen's item names, top to bottom: each is followed by its key line.</summary>
        private static List<string> Rows()
        {
            IReadOnlyList<ShownLabel> labels = EngineLoop.Labels;
            // Stops one short of the end because each label is judged by the one after it.
            return Enumerable.Range(0, labels.Count - 1)
                .Where(i => labels[i + 1].Text.Contains("  ·  TOOL") || labels[i + 1].Text.Contains("  ·  SCRAP"))
                .Select(i => labels[i].Text).ToList();
        }

        /// <summary>
        /// The row's index picks which occurrence of the button to click; this lines up because
        /// every listed row draws one such button in the same top-to-bottom order.
        /// </summary>
        private static void ClickRow(GameSession game, string item, string button) => game.Click(button, Rows().IndexOf(item));

        private static Rect Label(string text) => EngineLoop.Labels.First(l => l.Text == text).Rect;

        private static void At(GameSession game, string command, params float[] xy)
        {
            // Invariant formatting keeps '.' as the decimal separator in the space-separated
            // command, whatever the current culture.
            game.Do(command + " " + string.Join(" ", xy.Select(v => v.ToString(CultureInfo.InvariantCulture))));
        }

        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            // 1 cm tolerance over all three axes; the message carries both vectors.
            Assert.True(Vector3.Distance(expected, actual) < 0.01f, "expected " + expected + ", was " + actual);
        }
    }
}
