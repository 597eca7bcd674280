using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameNetcodeStuff;
using UnityEngine;
using Xunit;

// The engine, the plugin and Harmony's patches are process-wide, so one game runs at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShipSortNexus.Tests
{
    /// <summary>
    /// One game as the host starts it (a fresh engine, the ship scene, ShipSort and the plugin
    /// loaded by the chainloader), driven by the host's own commands, with its config in a folder
    /// of its own and its log captured.
    /// </summary>
    public sealed class GameSession : IDisposable
    {
        private readonly TextWriter _console = Console.Out;

        public GameSession(string cfg = null, string anchors = null)
        {
            ConfigPath = Path.Combine(Path.GetTempPath(), "nexus-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.GetDirectoryName(AnchorsFile));
            if (cfg != null) File.WriteAllText(CfgFile, cfg);
            if (anchors != null) File.WriteAllText(AnchorsFile, anchors);
            Console.SetOut(Log);
            Host.Boot(ConfigPath);
            // Past the plugin's 0.28 s hotkey window that starts at time 0.
            Do("wait 20");
        }

        public string ConfigPath { get; }
        public string CfgFile => Path.Combine(ConfigPath, "cydaro.ShipSortNexus.cfg");
        public string AnchorsFile => Path.Combine(ConfigPath, "ShipSortNexus", "anchors.tsv");
        public StringWriter Log { get; } = new StringWriter();
        public NexusPlugin Plugin => NexusPlugin.Instance;
        public PlayerControllerB Player => ShipScene.Player;
        public IEnumerable<string> Screen => EngineLoop.Labels.Select(l => l.Text);

        public void Do(params string[] commands)
        {
            foreach (string command in commands)
            {
                Host.Execute(command, Log);
            }
        }

        /// <summary>A hotkey press after the plugin's window since the last press of that key.</summary>
        public void Key(string key) => Do("wait 18", "key " + key);

        /// <summary>Clicks the nth control whose label reads text on the last frame.</summary>
        public void Click(string text, int nth = 0)
        {
            ShownLabel label = EngineLoop.Labels.Where(l => l.Text == text).ElementAt(nth);
            Do("clickat " + label.Rect.center.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + label.Rect.center.y.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public GrabbableObject Item(string name) => UnityEngine.Object.FindObjectsByType<GrabbableObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).First(i => i.itemProperties.itemName == name);
        public Vector3 Local(string name) => ShipScene.Ship.InverseTransformPoint(Item(name).transform.position);

        public void Dispose()
        {
            if (NexusPlugin.Instance != null)
            {
                Do("quit");
            }
            Console.SetOut(_console);
            Directory.Delete(ConfigPath, true);
            Assert.Empty(EngineLoop.Errors);
        }
    }
}
