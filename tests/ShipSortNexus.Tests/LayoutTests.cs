/*
 * Covers layout anchors from capture to application. Session tests press F9 to capture at the
 * player's feet, F10 or the 布局 buttons to apply, and check ship-local positions; store tests build
 * an AnchorStore directly, run its BuildLua chunk in MoonSharp and call the chunk's global place
 * function with an item table to read back x, y, z and rotation. Row writes anchor-file lines with
 * invariant formatting, and InGerman runs store tests under a decimal-comma culture in a fresh
 * temp folder, so culture-bound parsing or formatting would fail. Near compares whole vectors
 * within 1 cm; NearFloor compares only x and z within a given radius.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MoonSharp.Interpreter;
using UnityEngine;
using Xunit;

namespace ShipSortNexus.Tests
{
    public class LayoutTests
    {
        [Fact]
        public void Capture_AtFeet_FollowsSameTypeAndSurvivesRestart()
        {
            // Carries the anchors file text out of the first session, so the second session starts
            // from what the first one saved.
            string saved;
            using (var game = new GameSession())
            {
                game.Key("F9");
                // F9 alone captures the item in hand at the feet, here the Flashlight at (0,
                // 0.035, 0.28).
                Assert.Contains(game.Screen, l => l.StartsWith("已捕获锚点"));
                LayoutAnchor anchor = Assert.Single(game.Plugin.Anchors.Anchors);
                Assert.Equal("Flashlight", anchor.Key);
                Near(new Vector3(0f, 0.035f, 0.28f), anchor.LocalPosition);

                // Follow-same-type is on by default: each capture moves the one Flashlight anchor.
                game.Do("player 1 0 1");
                // F9, the overview's 捕获脚下锚点 and the 布局 screen's 捕获手持 → 脚下 are three capture routes
                // that all move the same anchor: at (1, 0, 1) it lands on (1, 0.035, 1.28), at
                // (-1, 0, -1) on (-1, 0.035, -0.72).
                game.Key("F8");
                game.Click("捕获脚下锚点");
                Near(new Vector3(1f, 0.035f, 1.28f), Assert.Single(game.Plugin.Anchors.Anchors).LocalPosition);
                game.Do("player -1 0 -1");
                game.Click("布局");
                game.Click("捕获手持 → 脚下");
                Near(new Vector3(-1f, 0.035f, -0.72f), Assert.Single(game.Plugin.Anchors.Anchors).LocalPosition);
                saved = File.ReadAllText(game.AnchorsFile);
            }

            using (var game = new GameSession(anchors: saved))
            {
                Near(new Vector3(-1f, 0.035f, -0.72f), Assert.Single(game.Plugin.Anchors.Anchors).LocalPosition);
            }
        }

        [Fact]
        public void Capture_FollowOff_ReusesNearAddsFarAndStopsAtLimit()
        {
            // With follow off, a capture near an existing anchor reuses it, a far one adds a new
            // anchor, and MaxAnchors = 2 refuses a third.
            using var game = new GameSession("[Layout]\nFollowSameTypeOnCapture = false\nMaxAnchors = 2\n");
            game.Key("F9");
            game.Do("player 0.05 0 0");
            game.Key("F9");
            // 5 cm away counts as near: the single anchor moves to the new feet spot instead of a
            // second being added.
            Near(new Vector3(0.05f, 0.035f, 0.28f), Assert.Single(game.Plugin.Anchors.Anchors).LocalPosition);

            game.Do("player 2 0 0");
            game.Key("F9");
            Assert.Equal(2, game.Plugin.Anchors.Anchors.Count);

            game.Do("player -2 0 0");
            game.Key("F9");
            // The refusal keeps the count and reports 锚点数量已达上限.
            Assert.Equal(2, game.Plugin.Anchors.Anchors.Count);
            Assert.Contains(game.Screen, l => l.StartsWith("锚点数量已达上限"));
        }

        [Fact]
        public void Apply_F10_MovesShipItemsByRulesAndKeepsHeldItem()
        {
            // One anchor for the Shovel's own type and one bulk row for one-handed scrap, so the
            // toast counts 2 points.
            using var game = new GameSession(anchors: Row("Shovel", 1f, 2f) + Row("__BULK_ONEHANDSCRAP__", -4f, 3f));
            game.Key("F10");

            Assert.Contains("已下发 2 个布局点。", game.Screen);
            // The Flashlight in hand stays in hand.
            Assert.Same(game.Item("Flashlight"), game.Player.currentlyHeldObjectServer);
            // Jitter is on by default with a 0.14 m spread.
            NearFloor(new Vector3(1f, 0f, 2f), game.Local("Shovel"), 0.141f);
            NearFloor(new Vector3(-4f, 0f, 3f), game.Local("Plastic fish"), 0.141f);
            NearFloor(new Vector3(-4f, 0f, 3f), game.Local("Gold bar"), 0.141f);
            // Two-hand scrap has no point of its own, the Shotgun is a tool: both stay.
            NearFloor(new Vector3(-3f, 0f, -2f), game.Local("Large axle"), 0.001f);
            NearFloor(new Vector3(-2f, 0f, 1.5f), game.Local("Shotgun"), 0.001f);
        }

        [Fact]
        public void Apply_Sequential_PlacesOneItemPerInterval()
        {
            // A point for every bulk category, so all six unheld items have a target.
            using var game = new GameSession(anchors: Row("__BULK_TOOL__", 4f, 3f) + Row("__BULK_ONEHANDSCRAP__", -4f, 3f) + Row("__BULK_TWOHANDSCRAP__", 0f, -3f));
            string[] items = { "Shovel", "Walkie-talkie", "Shotgun", "Large axle", "Plastic fish", "Gold bar" };
            Dictionary<string, Vector3> before = items.ToDictionary(n => n, game.Local);
            // Counts items more than 1 cm from where they started.
            int Moved() => items.Count(n => Vector3.Distance(before[n], game.Local(n)) > 0.01f);
            game.Key("F8");
            game.Click("布局");
            // This toggle sits 25 units left of its label.
            ClickToggle(game, "逐个放置", -25f);
            game.Click("应用布局");
            Assert.Contains("开始逐个放置 6 件物品。", game.Screen);

            // One placement per 0.14 s interval (about 9 frames).
            game.Do("wait 12");
            // 12 frames fit one interval but not two, so exactly one item has moved.
            Assert.Equal(1, Moved());
            game.Do("wait 80");
            // 80 more frames cover the remaining five intervals.
            Assert.Equal(6, Moved());
            Assert.Contains("逐个放置完成。", game.Screen);
            Assert.Same(game.Item("Flashlight"), game.Player.currentlyHeldObjectServer);
        }

        [Fact]
        public void Apply_ScriptError_ShowsFailureToast()
        {
            // A NaN coordinate parses from the file but becomes an undefined Lua name, so the
            // jittered placement does arithmetic on nil.
            using var game = new GameSession(anchors: Row("Shovel", float.NaN, 2f));
            game.Key("F8");
            // 应用全部锚点 on the overview starts the same layout, and the failure is reported as a
            // toast starting with 应用布局失败.
            game.Click("应用全部锚点");
            Assert.Contains(game.Screen, l => l.StartsWith("应用布局失败"));
        }

        [Fact]
        public void LayoutScript_PlacesByRulesAndJitters()
        {
            InGerman(folder =>
            {
                var store = new AnchorStore(folder, 16);
                store.Add(A("Shovel", 5f, 5f, 0));
                store.Add(A("Gold bar", 1f, 1f, 10));
                store.Add(A("Gold bar", 2.5f, 2f, 20));
                store.Add(A("Plastic fish", 3f, 3f, 30));
                LayoutAnchor leader = A("Plastic fish", -3f, -3f, 40);
                store.Add(leader);
                store.SetTypeLeader(leader, true);
                // Quote, backslash and newline in a key check that names are escaped inside the
                // generated chunk, since index 9 must still find this anchor.
                store.Add(A("Odd \"key\"\\\n", 0.5f, 0f, 50));
                store.SetGroup(BulkCategory.Tool, A("group", 4f, 4f, 45));
                store.SetGroup(BulkCategory.OneHandScrap, A("group", -4f, 4f, 180));

                // With false as the third argument the chunk returns exact points, so each result
                // can be compared as text.
                Script lua = Run(store.BuildLua(0.5f, 30f, false));
                Is("4 0 4 45", lua, "Shovel", false, false, 1);
                Is("4 0 4 45", lua, "Shotgun", true, true, 2);
                // Gold bar's two anchors alternate by index: 3 gives (1, 1), 4 gives (2.5, 2), 5
                // gives (1, 1) again.
                Is("1 0 1 10", lua, "Gold bar", true, false, 3);
                Is("2.5 0 2 20", lua, "Gold bar", true, false, 4);
                Is("1 0 1 10", lua, "Gold bar", true, false, 5);
                // The Plastic fish marked as leader takes its type; its other anchor at (3, 3) is
                // not used.
                Is("-3 0 -3 40", lua, "Plastic fish", true, false, 6);
                // Egg beater has no anchor of its own and falls to the one-hand scrap group (-4,
                // 4, 180).
                Is("-4 0 4 180", lua, "Egg beater", true, false, 7);
                // Two-handed with no two-hand group: place returns nil, which Place turns into an
                // empty array, joined as "".
                Is("", lua, "Large axle", true, true, 8);
                Is("0.5 0 0 50", lua, "Odd \"key\"\\\n", true, false, 9);

                // Jitter: within spread and turn, the same on every run, different per item.
                string chunk = store.BuildLua(0.3f, 20f, true);
                Script jittered = Run(chunk), again = Run(chunk);
                var spots = new List<float[]>();
                for (int i = 1; i <= 12; i++)
                {
                    float[] p = Place(jittered, "Egg beater", true, false, i);
                    // Distance from the group point (-4, 4) must be within the 0.3 spread, 0.3001
                    // allowing for float rounding; rotation within 180 ± 20.
                    Assert.True(Math.Sqrt((p[0] + 4f) * (p[0] + 4f) + (p[2] - 4f) * (p[2] - 4f)) <= 0.3001, "offset " + i);
                    Assert.InRange(p[3], 160f, 200f);
                    // A second run of the same chunk gives the same numbers for the same index.
                    Assert.Equal(p, Place(again, "Egg beater", true, false, i));
                    spots.Add(p);
                }
                // More than 6 distinct spots among 12 shows the offset varies from item to item.
                Assert.True(spots.Select(p => p[0] + "/" + p[2] + "/" + p[3]).Distinct().Count() > 6);
                // A sequential run passes the item's number, which wins over the index in the call.
                Assert.Equal(spots[4], Place(Run(store.BuildLua(0.3f, 20f, true, 5)), "Egg beater", true, false, 1));
            });
        }

        [Fact]
        public void AnchorList_LeaderLocateDeleteAndClearAll()
        {
            // Three anchor rows and one bulk row; the bulk row is kept as a group, not in Anchors,
            // so anchors holds three entries.
            using var game = new GameSession(anchors: Row("Shovel", 1f, 2f) + Row("Shovel", 2f, 2f) + Row("Gold bar", -1f, -2f) + Row("__BULK_TOOL__", 4f, 3f));
            List<LayoutAnchor> anchors = game.Plugin.Anchors.Anchors;
            game.Key("F8");
            game.Click("布局");
            // 首件 with an occurrence index marks that anchor as its key's leader; marking index 0
            // then clears index 1, so one Shovel leads at a time.
            game.Click("首件", 1);
            Assert.True(anchors[1].FollowFirst);
            game.Click("首件", 0);
            Assert.True(anchors[0].FollowFirst);
            Assert.False(anchors[1].FollowFirst);

            // Deletes the Gold bar anchor and writes the file at once: a fresh AnchorStore loading
            // the same folder sees the two Shovels with the first still leading.
            game.Click("删除", 2);
            var reloaded = new AnchorStore(Path.GetDirectoryName(game.AnchorsFile), 128);
            reloaded.Load();
            Assert.Equal(new[] { "Shovel", "Shovel" }, reloaded.Anchors.Select(a => a.Key));
            Assert.True(reloaded.Anchors[0].FollowFirst);

            // The three bulk rows come first, each with its own 定位.
            game.Click("定位", 3);
            LooksAt(game, anchors[0].LocalPosition + Vector3.up * 0.35f);

            game.Key("Escape");
            game.Key("F8");
            game.Click("布局");
            game.Click("清空全部");
            // The first click only arms the confirmation; nothing is removed yet.
            Assert.Contains("确认清空?", game.Screen);
            Assert.Equal(2, anchors.Count);
            game.Click("确认清空?");
            // Confirming removes anchors and bulk points alike and leaves the file empty.
            Assert.False(game.Plugin.Anchors.HasAnyLayout);
            Assert.Equal(string.Empty, File.ReadAllText(game.AnchorsFile).Trim());
        }

        [Fact]
        public void BulkPoints_AssignLocateClearAndFollowToggle()
        {
            using var game = new GameSession();
            game.Do("player 3 0 0");
            game.Key("F8");
            game.Click("布局");
            // 吸取 on the second bulk row sets the one-hand scrap point at the player's feet, (3,
            // 0.035, 0.28), and at once moves the one-hand scrap onto it within the jitter spread;
            // the two-handed axle stays.
            game.Click("吸取", 1);
            LayoutAnchor point = game.Plugin.Anchors.GetGroup(BulkCategory.OneHandScrap);
            Near(new Vector3(3f, 0.035f, 0.28f), point.LocalPosition);
            NearFloor(point.LocalPosition, game.Local("Plastic fish"), 0.141f);
            NearFloor(point.LocalPosition, game.Local("Gold bar"), 0.141f);
            NearFloor(new Vector3(-3f, 0f, -2f), game.Local("Large axle"), 0.001f);

            // The toggle is 265 units right of this label; one click turns follow-same-type off in
            // the config.
            ClickToggle(game, "捕获时同类跟随", 265f);
            Assert.False(game.Plugin.FollowSameTypeConfig.Value);

            game.Click("定位", 1);
            LooksAt(game, point.LocalPosition + Vector3.up * 0.35f);
            game.Key("Escape");
            game.Key("F8");
            game.Click("布局");
            // 清除 removes the point and rewrites the file without its bulk row.
            game.Click("清除", 1);
            Assert.Null(game.Plugin.Anchors.GetGroup(BulkCategory.OneHandScrap));
            Assert.DoesNotContain("__BULK_ONEHANDSCRAP__", File.ReadAllText(game.AnchorsFile));
        }

        [Fact]
        public void AnchorStore_SavesAndLoadsFileRules()
        {
            InGerman(temp =>
            {
                // This folder does not exist yet, so the first save has to create it.
                string folder = Path.Combine(temp, "nested");
                var store = new AnchorStore(folder, 2);
                var when = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
                // The tab inside Display must not split the row; it comes back as a space.
                Assert.True(store.Add(new LayoutAnchor { Key = "Shovel", Display = "铲\t子", Type = "GrabbableObject", X = 1.5f, Y = 0.25f, Z = -2.75f, Rotation = -30, FollowFirst = true, CapturedAt = when }));
                store.Add(A("Gold bar", 1f, 1f, 0));
                Assert.False(store.Add(A("Plastic fish", 2f, 2f, 0)));
                // Set after the limit of 2 is reached, the group is still kept and loaded.
                store.SetGroup(BulkCategory.TwoHandScrap, A("any key", -1.5f, 0.5f, 90));
                string file = Path.Combine(folder, "anchors.tsv");
                // A bad row, a row in the local culture, and one more anchor than the limit.
                File.WriteAllText(file, "not a row\n" + Row("Ammo", 1f, 1f).Replace("\t1\t", "\t1,0\t") + Row("Key", 0f, 0f) + File.ReadAllText(file));

                var loaded = new AnchorStore(folder, 2);
                loaded.Load();
                // Load skips the bad row and the comma-decimal Ammo row, keeps Key and then
                // Shovel, and stops at the limit, so the saved Gold bar is dropped.
                Assert.Equal(new[] { "Key", "Shovel" }, loaded.Anchors.Select(a => a.Key));
                LayoutAnchor shovel = loaded.Anchors[1];
                Assert.Equal("铲 子", shovel.Display);
                Assert.Equal(new Vector3(1.5f, 0.25f, -2.75f), shovel.LocalPosition);
                Assert.True(shovel.FollowFirst);
                Assert.Equal(when, shovel.CapturedAt.ToUniversalTime());
                Assert.Equal(-1.5f, loaded.GetGroup(BulkCategory.TwoHandScrap).X);
                // Two anchors plus the two-hand scrap point.
                Assert.Equal(3, loaded.LayoutPointCount);
            });
        }

        /// <summary>
        /// Columns: key, empty display, type, X, Y of 0, Z, rotation 90, follow flag off, capture
        /// time; invariant formatting writes '.' decimals and NaN as "NaN".
        /// </summary>
        private static string Row(string key, float x, float z) =>
            FormattableString.Invariant($"{key}\t\tGrabbableObject\t{x}\t0\t{z}\t90\tFalse\t2026-01-01T00:00:00Z\n");

        private static LayoutAnchor A(string key, float x, float z, int rotation) => new LayoutAnchor { Key = key, X = x, Z = z, Rotation = rotation };

        // A toggle has no label: it is clicked dx (unscaled) right of a nearby label's left edge.
        private static void ClickToggle(GameSession game, string label, float dx)
        {
            Rect rect = EngineLoop.Labels.First(l => l.Text == label).Rect;
            // NexusUI.SF scales the offset the same way the UI scales its layout, and invariant
            // formatting keeps the command independent of culture.
            game.Do(FormattableString.Invariant($"clickat {rect.x + NexusUI.SF(dx)} {rect.center.y}"));
        }

        private static Script Run(string chunk)
        {
            // A new Script per chunk, so globals from one run do not reach another.
            var lua = new Script();
            lua.DoString(chunk);
            return lua;
        }

        private static void Is(string expected, Script lua, string name, bool scrap, bool twoHanded, int index) =>
            Assert.Equal(expected, string.Join(" ", Place(lua, name, scrap, twoHanded, index).Select(v => v.ToString(CultureInfo.InvariantCulture))));

        private static float[] Place(Script lua, string name, bool scrap, bool twoHanded, int index)
        {
            var item = new Table(lua);
            item["name"] = name;
            item["scrap"] = scrap;
            item["twoHanded"] = twoHanded;
            item["value"] = 10;
            item["index"] = index;
            DynValue result = lua.Call(lua.Globals.Get("place"), item);
            // place may return nil when there is no point, a tuple, or a single value; all are
            // flattened to numbers.
            DynValue[] values = result.IsNil() ? new DynValue[0] : result.Type == DataType.Tuple ? result.Tuple : new[] { result };
            return values.Select(v => (float)v.Number).ToArray();
        }

        // A culture with a decimal comma, and a folder for the store.
        private static void InGerman(Action<string> test)
        {
            // Saved before switching so the finally block restores it even when the test fails;
            // the folder is removed only if the store created it.
            CultureInfo culture = CultureInfo.CurrentCulture;
            string folder = Path.Combine(Path.GetTempPath(), "nexus-layout-" + Guid.NewGuid().ToString("N"));
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                test(folder);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }

        private static void LooksAt(GameSession game, Vector3 local)
        {
            Assert.True(game.Plugin.SoulActive);
            Transform camera = game.Plugin.Soul.Camera.transform;
            Vector3 to = ShipScene.Ship.TransformPoint(local) - camera.position;
            // Compares directions only: a dot product above 0.999 allows about 2.6 degrees between
            // the view and the target.
            Assert.True(Vector3.Dot(camera.forward, to / to.magnitude) > 0.999f);
        }

        private static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.01f, expected + " vs " + actual);

        private static void NearFloor(Vector3 expected, Vector3 actual, float within)
        {
            float dx = actual.x - expected.x, dz = actual.z - expected.z;
            // Height is ignored; only horizontal distance counts.
            Assert.True(Math.Sqrt(dx * dx + dz * dz) <= within, expected + " vs " + actual);
        }
    }
}
