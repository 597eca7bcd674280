using System.Collections.Generic;
using System.Reflection;
using GameNetcodeStuff;
using HarmonyLib;

namespace ShipSortNexus
{
    /// <summary>
    /// The console and soul mode use left click, the wheel, Space, Ctrl and Escape themselves, so
    /// the game's handlers for those inputs must not also act while either is up. The handlers are
    /// private and take the input context, so they are found by name only.
    /// </summary>
    [HarmonyPatch]
    internal static class InputGuardPatch
    {
        private static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(PlayerControllerB), "ActivateItem_performed");
            yield return AccessTools.Method(typeof(PlayerControllerB), "ScrollMouse_performed");
            yield return AccessTools.Method(typeof(PlayerControllerB), "Jump_performed");
            yield return AccessTools.Method(typeof(PlayerControllerB), "Crouch_performed");
            yield return AccessTools.Method(typeof(QuickMenuManager), "OpenQuickMenu");
        }

        private static bool Prefix() => !NexusPlugin.BlockGameplayInput;
    }

    /// <summary>
    /// ShipSort empties the player's hands before it sorts; skipping that keeps the held item in
    /// hand while this plugin runs a sort.
    /// </summary>
    [HarmonyPatch(typeof(PlayerControllerB), "DropAllHeldItems")]
    internal static class HeldItemPatch
    {
        private static bool Prefix() => !NexusPlugin.PreserveHeldDuringSort;
    }
}
