// The program's start: the host's part that Unity, BepInEx and the game play in the real game.
// It builds the ship scene, loads the ShipSort stand-in and the plugin through the chainloader,
// then runs the engine loop at 60 frames a second on the commands it reads from standard input.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using BepInEx;
using BepInEx.Bootstrap;
using ShipSortNexus;
using UnityEngine;
using UnityEngine.InputSystem;

public static class Host
{
    /// <summary>
    /// Wall time since the process started; Run compares it with the frame count to pace frames at
    /// 60 a second.
    /// </summary>
    private static readonly Stopwatch Clock = Stopwatch.StartNew();
    /// <summary>
    /// Frames run so far across all Boot calls. Only Run increments it and Boot does not reset it,
    /// so pacing always measures from the start of the process.
    /// </summary>
    private static long _frames;

    /// <summary>Off in the tests, which run frames as fast as they can.</summary>
    public static bool RealTime { get; set; }

    public static void Main()
    {
        // Only the interactive start paces frames; tests call Boot and Execute directly and leave
        // RealTime off.
        RealTime = true;
        Boot(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config"));
        string line;
        // End of input gives null and leaves the loop, so the quit after the loop still shuts the
        // engine down when the input just stops.
        while ((line = Console.ReadLine()) != null)
        {
            // Execute returns false only after "quit", which has already called EngineLoop.Quit,
            // so Main returns without a second quit.
            if (!Execute(line, Console.Out))
            {
                return;
            }
        }
        Execute("quit", Console.Out);
    }

    /// <summary>A fresh engine with the ship in orbit, the player holding a Flashlight and six
    /// items on the floor, then the plugins as BepInEx loads them.</summary>
    public static void Boot(string configPath)
    {
        // The engine is reset before anything is built. The config path is set before the
        // chainloader runs because each plugin's base constructor opens its .cfg file under
        // Paths.ConfigPath.
        EngineLoop.Reset();
        Paths.ConfigPath = configPath;
        ShipScene.Build();
        // The Flashlight is spawned and handed to the player at once; the other six spawns stay
        // where they are placed.
        ShipScene.Give(ShipScene.SpawnItem("Flashlight", false, false, 0, new Vector3(0f, 0f, 0.5f)));
        ShipScene.SpawnItem("Shovel", false, false, 0, new Vector3(2f, 0f, 1f));
        ShipScene.SpawnItem("Walkie-talkie", false, false, 0, new Vector3(2.5f, 0f, -1f));
        ShipScene.SpawnItem("Shotgun", true, true, 30, new Vector3(-2f, 0f, 1.5f));
        ShipScene.SpawnItem("Large axle", true, true, 48, new Vector3(-3f, 0f, -2f));
        ShipScene.SpawnItem("Plastic fish", true, false, 31, new Vector3(3.5f, 0f, 2f));
        ShipScene.SpawnItem("Gold bar", true, false, 102, new Vector3(-1f, 0f, -2.5f));
        // Both assemblies go to one call so the chainloader can order the plugins by their
        // dependency attributes.
        Chainloader.LoadPlugins(new[] { typeof(LethalShipSort.LethalShipSort).Assembly, typeof(NexusPlugin).Assembly });
    }

    /// <summary>Runs one command; false after quit.</summary>
    public static bool Execute(string line, TextWriter output)
    {
        // Words are split on spaces with empty entries dropped, so extra spaces are harmless.
        // Arguments are then indexed without a count check, so a command short of arguments throws
        // out of Execute.
        string[] a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0)
        {
            return true;
        }
        // Everything after the command word, with inner spaces kept, so multi-word names match.
        // Example: "give  Large axle " gives rest "Large axle".
        string rest = line.Trim().Substring(a[0].Length).Trim();
        switch (a[0])
        {
            case "key": Keyboard.current.Hold(ParseKey(a[1]), 1); Run(1); break;
            case "hold": Keyboard.current.Hold(ParseKey(a[1]), Int(a[2])); Run(Int(a[2])); break;
            case "look": Mouse.current.Move(Num(a[1]), Num(a[2])); Run(1); break;
            case "lmb": Mouse.current.Click(true); Run(1); break;
            case "rmb": Mouse.current.Click(false); Run(1); break;
            case "click":
                // The cast to a nullable struct makes FirstOrDefault return null when no label
                // matches, instead of a default ShownLabel with a null text.
                ShownLabel? label = EngineLoop.Labels.Where(l => l.Text == rest).Cast<ShownLabel?>().FirstOrDefault();
                if (label == null)
                {
                    output.WriteLine("no control labelled " + rest);
                    break;
                }
                // The click lands on the centre of the label's rect as the last repaint recorded
                // it, so a label must have been shown before it can be clicked.
                EngineLoop.Click(label.Value.Rect.center.x, label.Value.Rect.center.y);
                Run(1);
                break;
            case "clickat": EngineLoop.Click(Num(a[1]), Num(a[2])); Run(1); break;
            case "drag": EngineLoop.Drag(Num(a[1]), Num(a[2]), Num(a[3]), Num(a[4])); Run(1); break;
            case "wheel": EngineLoop.Wheel(Num(a[1]), Num(a[2]), Num(a[3])); Run(1); break;
            case "wait": Run(Int(a[1])); break;
            // Lists what the last frame showed without running another frame.
            case "screen":
                foreach (ShownLabel l in EngineLoop.Labels)
                {
                    output.WriteLine("  " + l.Rect + " " + l.Text);
                }
                break;
            case "items":
                // Only active items are listed; positions are in ship-local space and yaw is
                // rounded to whole degrees.
                foreach (GrabbableObject item in UnityEngine.Object.FindObjectsByType<GrabbableObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
                {
                    Vector3 local = ShipScene.Ship.InverseTransformPoint(item.transform.position);
                    output.WriteLine("  " + item.itemProperties.itemName + " @ " + local + " yaw " + item.transform.eulerAngles.y.ToString("0", CultureInfo.InvariantCulture) + (item.playerHeldBy != null ? " held by " + item.playerHeldBy.name : string.Empty));
                }
                break;
            case "player":
                // The coordinates are ship-local; a fifth word sets yaw relative to the ship, and
                // without it the rotation is kept.
                ShipScene.Player.transform.position = ShipScene.Ship.TransformPoint(new Vector3(Num(a[1]), Num(a[2]), Num(a[3])));
                if (a.Length > 4)
                {
                    ShipScene.Player.transform.rotation = ShipScene.Ship.rotation * Quaternion.Euler(0f, Num(a[4]), 0f);
                }
                Run(1);
                break;
            case "give":
                // The first active item whose name matches exactly, case included, is handed over.
                GrabbableObject found = UnityEngine.Object.FindObjectsByType<GrabbableObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).FirstOrDefault(i => i.itemProperties.itemName == rest);
                if (found == null)
                {
                    output.WriteLine("no item named " + rest);
                    break;
                }
                ShipScene.Give(found);
                Run(1);
                break;
            // Any word but "on" turns orbit off.
            case "orbit": ShipScene.SetOrbit(a[1] == "on"); Run(1); break;
            case "die": ShipScene.Player.isPlayerDead = true; Run(1); break;
            case "scene": EngineLoop.LoadScene("SampleSceneRelay"); Run(1); break;
            // Quit runs no frame and ends the command loop.
            case "quit": EngineLoop.Quit(); return false;
            default: output.WriteLine("unknown command: " + a[0]); break;
        }
        return true;
    }

    private static void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            EngineLoop.Frame();
            _frames++;
            if (RealTime)
            {
                // Frame n is due n*1000/60 ms after start. Example: frame 120 is due at 2000 ms,
                // so with 1990 ms elapsed the loop sleeps 10 ms. When the loop is behind it does
                // not sleep, which lets slow frames catch up.
                long due = (long)(_frames * 1000 / 60.0) - Clock.ElapsedMilliseconds;
                if (due > 0)
                {
                    Thread.Sleep((int)due);
                }
            }
        }
    }

    /// <summary>
    /// Key names are matched ignoring case; an unknown name throws.
    /// </summary>
    private static Key ParseKey(string name) => Enum.Parse<Key>(name, true);
    /// <summary>
    /// Invariant culture keeps "0.5" a decimal on any system locale.
    /// </summary>
    private static int Int(string s) => int.Parse(s, CultureInfo.InvariantCulture);
    private static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);
}
