using System.IO;
using Xunit;

namespace ShipSortNexus.Tests
{
    public class PluginTests
    {
        [Fact]
        public void Load_ReadsStoredConfigAndAnchors()
        {
            using var game = new GameSession("[Soul]\nSpeed = 12.5\n", "Shovel\t铲子\tGrabbableObject\t1\t0\t2\t90\tTrue\t2026-01-01T00:00:00.0000000Z\n");
            Assert.Equal(12.5f, game.Plugin.SoulSpeedConfig.Value);
            Assert.Single(game.Plugin.Anchors.Anchors);
            Assert.Contains("ShipSort Nexus v1.4.3 online. Press F8 for the orbital console.", game.Log.ToString());
            Assert.Contains("Speed = 12.5", File.ReadAllText(game.CfgFile));
        }
    }
}
