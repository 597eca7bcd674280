/*
 * Checks the plugin's lifecycle around the player: loading stored config and anchors, holding back
 * move, look and interact while the console or soul mode is up and handing back the game's own
 * earlier flags afterwards, closing when the player can no longer use the console, the Escape
 * order, the configurable menu key, quitting, and toast timing. Nav and SoulHud are texts drawn
 * only while the console or the soul HUD is up, so their presence tells which one is open.
 */
using System.IO;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace ShipSortNexus.Tests
{
    public class PluginTests
    {
        private const string Nav = "// NAVIGATION";
        private const string SoulHud = "SOUL // 灵魂模式";

        private static void AssertInputFlags(PlayerControllerB player, bool move, bool look, bool interact)
        {
            // Tuples compare as a whole, so a failure shows all three flags at once.
            Assert.Equal((move, look, interact), (player.disableMoveInput, player.disableLookInput, player.disableInteract));
        }

        [Fact]
        public void Load_ReadsStoredConfigAndAnchorsAndPatchesTheGame()
        {
            // A stored speed and language plus one anchor row; the cfg keeps the stored speed
            // rather than a default.
            using var game = new GameSession("[Soul]\nSpeed = 12.5\n[Interface]\nLanguage = English\n", "Shovel\t铲子\tGrabbableObject\t1\t0\t2\t90\tTrue\t2026-01-01T00:00:00.0000000Z\n");
            Assert.Equal(12.5f, game.Plugin.SoulSpeedConfig.Value);
            Assert.Contains("Speed = 12.5", File.ReadAllText(game.CfgFile));
            Assert.Contains("ShipSort Nexus v1.4.3 online. Press F8 for the orbital console.", game.Log.ToString());
            Assert.NotNull(GameObject.Find("ShipSortNexus_Runtime").GetComponent<NexusRuntime>());

            game.Key("F8");
            Assert.Contains("Overview", game.Screen);
            Assert.Contains("Language: English", game.Screen);
            Assert.Contains("ANCHOR 01", game.Screen);
            // Space and Ctrl are guarded too (the soul camera flies on them).
            game.Do("key Space", "key LeftCtrl");
            Assert.False(game.Player.isJumping);
            Assert.False(game.Player.isCrouching);
        }

        [Fact]
        public void Load_LanguageOutsideTheListFallsBackToChinese()
        {
            using var game = new GameSession("[Interface]\nLanguage = Klingon\n");
            game.Key("F8");
            // An unknown language falls back to 中文, and the fallback is written back to the cfg.
            Assert.Contains("总览", game.Screen);
            Assert.Contains("界面语言: 中文", game.Screen);
            Assert.Contains("Language = 中文", File.ReadAllText(game.CfgFile));
        }

        [Fact]
        public void Console_HoldsBackGameInputWhileOpenAndRestoresItOnClose()
        {
            using var game = new GameSession();
            PlayerControllerB player = game.Player;
            GrabbableObject flashlight = game.Item("Flashlight");
            // The game's own value: it must come back as it was, not be cleared.
            player.disableLookInput = true;

            game.Key("F8");
            Assert.Contains("Console opened.", game.Log.ToString());
            // While the console is open, all three flags are forced on.
            AssertInputFlags(player, true, true, true);
            game.Click("物资");
            // Neither the tab click nor the wheel reaches the game: the Flashlight stays unused
            // and the hotbar slot stays 0.
            game.Do("wheel 1000 600 1");
            Assert.Contains("SCAN 7 OBJECTS", game.Screen);
            Assert.False(flashlight.isBeingUsed);
            Assert.Equal(0, player.currentItemSlot);

            game.Key("Escape");
            Assert.Contains("Console closed.", game.Log.ToString());
            Assert.DoesNotContain(Nav, game.Screen);
            Assert.False(player.quickMenuManager.isMenuOpen);
            // Look stays on because it was on before opening; move and interact go back off.
            AssertInputFlags(player, false, true, false);

            // With the console closed the same inputs reach the game again, and Escape now opens
            // the game's quick menu.
            game.Do("lmb", "wheel 1000 600 1");
            Assert.True(flashlight.isBeingUsed);
            Assert.Equal(1, player.currentItemSlot);
            game.Key("Escape");
            Assert.True(player.quickMenuManager.isMenuOpen);
        }

        [Fact]
        public void Console_ClosesWhenThePlayerCanNoLongerUseIt()
        {
            using var game = new GameSession();
            game.Key("F8");
            // Typing in chat closes the console within one frame and releases every input, and F8
            // cannot reopen it while typing.
            game.Player.isTypingChat = true;
            game.Do("wait 1");
            Assert.DoesNotContain(Nav, game.Screen);
            AssertInputFlags(game.Player, false, false, false);
            game.Key("F8");
            Assert.DoesNotContain(Nav, game.Screen);

            game.Player.isTypingChat = false;
            game.Key("F8");
            Assert.Contains(Nav, game.Screen);
            // Death closes it the same way.
            game.Do("die");
            Assert.DoesNotContain(Nav, game.Screen);
            AssertInputFlags(game.Player, false, false, false);

            // A new scene takes the player away: nothing may stay up or blocked.
            game.Player.isPlayerDead = false;
            game.Key("F6");
            game.Key("F8");
            // A scene change with soul mode and the console both up leaves at most the toast on
            // screen and gameplay input unblocked.
            game.Do("scene");
            Assert.DoesNotContain(game.Screen, t => t != game.Plugin.Toast);
            Assert.False(NexusPlugin.BlockGameplayInput);
        }

        [Fact]
        public void Escape_ClosesTheConsoleOverSoulModeThenLeavesSoulMode()
        {
            using var game = new GameSession();
            game.Key("F6");
            game.Key("F8");
            Assert.Contains(Nav, game.Screen);

            // The first Escape closes only the console; soul mode keeps input blocked.
            game.Key("Escape");
            Assert.DoesNotContain(Nav, game.Screen);
            Assert.Contains(SoulHud, game.Screen);
            AssertInputFlags(game.Player, true, true, true);

            // The second Escape leaves soul mode and does not open the quick menu.
            game.Key("Escape");
            Assert.DoesNotContain(SoulHud, game.Screen);
            Assert.False(game.Player.quickMenuManager.isMenuOpen);
            // Saved once on the first blocked frame, so the forced values are not what comes back.
            AssertInputFlags(game.Player, false, false, false);
        }

        [Fact]
        public void Hotkeys_MenuKeyComesFromTheConfigAndAppliesAtOnce()
        {
            using var game = new GameSession("[Keys]\nMenu = F7\n");
            // The startup line names the configured key.
            Assert.Contains("Press F7 for the orbital console.", game.Log.ToString());
            game.Key("F8");
            Assert.DoesNotContain(Nav, game.Screen);
            game.Key("F7");
            Assert.Contains(Nav, game.Screen);

            // A changed key applies without a reload: F7 no longer toggles, and Insert closes the
            // open console.
            game.Plugin.MenuKeyConfig.Value = "Insert";
            game.Key("F7");
            Assert.Contains(Nav, game.Screen);
            game.Key("Insert");
            Assert.DoesNotContain(Nav, game.Screen);
        }

        [Fact]
        public void Hotkeys_UnknownKeyNameFallsBackToF8()
        {
            using var game = new GameSession("[Keys]\nMenu = Banana\n");
            game.Key("F8");
            Assert.Contains(Nav, game.Screen);
        }

        [Fact]
        public void Quit_ClosesSoulModeSavesAnchorsRestoresInputAndUnpatches()
        {
            using var game = new GameSession();
            PlayerControllerB player = game.Player;
            // The game's own move flag before anything opens; quitting must hand it back.
            player.disableMoveInput = true;
            game.Key("F9");
            // Capturing saved the file already; only the quit can write it again.
            File.Delete(game.AnchorsFile);
            game.Key("F6");
            game.Key("F8");

            // Quitting with soul mode and the console up clears the plugin instance, removes its
            // Harmony patches, writes the anchors file again, restores the gameplay camera as
            // active and enabled, and returns the input flags to what the game had.
            game.Do("quit");
            Assert.Null(NexusPlugin.Instance);
            Assert.False(Harmony.HasAnyPatches(NexusPlugin.Guid));
            Assert.Contains("Flashlight", File.ReadAllText(game.AnchorsFile));
            Assert.Contains("ShipSort Nexus unloaded", game.Log.ToString());
            Assert.True(player.gameplayCamera.enabled);
            Assert.Same(player.gameplayCamera, StartOfRound.Instance.activeCamera);
            AssertInputFlags(player, true, false, false);

            // With the patches gone Space makes the player jump, and the soul camera object is
            // destroyed.
            game.Do("key Space");
            Assert.True(player.isJumping);
            Assert.Null(GameObject.Find("ShipSortNexus_SoulCamera"));
        }

        [Fact]
        public void Toast_ShowsOverConsoleAndSoulHudForFourAndAHalfSeconds()
        {
            const string toast = "已将 手电筒 放到脚下。";
            using var game = new GameSession();
            game.Key("F8");
            game.Click("手持物品 → 脚下");
            Assert.Contains(toast, game.Screen);
            Assert.Contains(toast, game.Log.ToString());
            // 258 frames later the toast still shows; 24 more and it is gone while the console
            // stays, bracketing the 4.5 s lifetime.
            game.Do("wait 258");
            Assert.Contains(toast, game.Screen);
            game.Do("wait 24");
            Assert.DoesNotContain(toast, game.Screen);
            Assert.Contains(Nav, game.Screen);

            game.Key("F8");
            // Entering soul mode shows the soul HUD with its own link toast.
            game.Key("F6");
            Assert.Contains(SoulHud, game.Screen);
            Assert.Contains("SOUL LINK ESTABLISHED // 灵魂模式已接入", game.Screen);
        }
    }
}
