// Stand-in for the ShipSort plugin (baer1.ShipSort, namespace LethalShipSort): the Lua sort runtime
// that empties the player's hands, runs a layout script with MoonSharp and moves each item to the
// ship-local point the script's place(item) returns.
using System.Collections.Generic;
using BepInEx;
using GameNetcodeStuff;
using MoonSharp.Interpreter;
using UnityEngine;

namespace LethalShipSort
{
    [BepInPlugin("baer1.ShipSort", "ShipSort", "5.0.0")]
    public class LethalShipSort : BaseUnityPlugin
    {
        public static LethalShipSort Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>The items a sort may move: spawned and in no one's hands.</summary>
        public static GrabbableObject[] FilterItems(GrabbableObject[] items, PlayerControllerB player)
        {
            var movable = new List<GrabbableObject>();
            foreach (GrabbableObject item in items)
            {
                if (item != null && item.IsSpawned && !item.isHeld && item.playerHeldBy == null)
                {
                    movable.Add(item);
                }
            }
            return movable.ToArray();
        }

        /// <summary>Runs the script and moves each item where its place(item) says. A script error
        /// is not caught: the caller gets MoonSharp's exception.</summary>
        public static void Sort(GrabbableObject[] items, PlayerControllerB player, SelectableLevel level, int days, bool cruiser, bool lightsOn, UnlockablesList unlockables, string lua, string scriptName, string[] args, uint skipped, bool flag)
        {
            // Items in hand are not sorted, so ShipSort puts them down first.
            player.DropAllHeldItems();

            var script = new Script();
            script.Globals["days"] = DynValue.NewNumber(days);
            script.Globals["cruiser"] = DynValue.NewBoolean(cruiser);
            script.Globals["lights"] = DynValue.NewBoolean(lightsOn);
            var luaArgs = new Table(script);
            foreach (string arg in args ?? new string[0])
            {
                luaArgs.Append(DynValue.NewString(arg));
            }
            script.Globals["args"] = luaArgs;
            script.DoString(lua, null, scriptName);

            Transform ship = GameObject.Find("/Environment/HangarShip").transform;
            DynValue place = script.Globals.Get("place");
            int moved = 0;
            uint left = 0;
            for (int i = 0; i < items.Length; i++)
            {
                GrabbableObject item = items[i];
                var info = new Table(script);
                info["name"] = SortAPI.ItemName(item);
                info["scrap"] = item.itemProperties.isScrap;
                info["twoHanded"] = item.itemProperties.twoHanded;
                info["value"] = item.scrapValue;
                info["index"] = i + 1;
                DynValue[] result = Values(script.Call(place, info));
                if (result.Length < 3 || result[0].Type != DataType.Number || result[1].Type != DataType.Number || result[2].Type != DataType.Number)
                {
                    left++;
                    continue;
                }
                var local = new Vector3((float)result[0].Number, (float)result[1].Number, (float)result[2].Number);
                player.PlaceGrabbableObject(ship, local, false, item);
                if (result.Length > 3 && result[3].Type == DataType.Number)
                {
                    item.transform.rotation = Quaternion.Euler(0f, (float)result[3].Number, 0f);
                }
                moved++;
            }

            if (Instance != null)
            {
                Instance.Logger.LogInfo("Sorted " + moved + " items, skipped " + (skipped + left) + ".");
            }
        }

        /// <summary>A Lua function's results as a list: none, one value or a tuple.</summary>
        private static DynValue[] Values(DynValue result)
        {
            if (result == null || result.IsNil())
            {
                return new DynValue[0];
            }
            return result.Type == DataType.Tuple ? result.Tuple : new[] { result };
        }
    }

    public static class SortAPI
    {
        public static string ItemName(GrabbableObject item)
        {
            return item.itemProperties.itemName;
        }
    }
}
