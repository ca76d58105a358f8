using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using StardewModdingAPI;
using StardewStandIn;
using StardewValley;
using StardewValley.TerrainFeatures;
using StardewValley.Tools;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoHoe.Tests;

/// <summary>
/// The mod, loaded once per test process (its Harmony patches and static events are process-wide)
/// through the host loop with GMCM, from a fresh copy of the example's mod folder.
/// </summary>
static class Game
{
    public static readonly string ExampleDir = typeof(Game).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "ExampleDir").Value;
    public static readonly List<string> Output = new();
    public static readonly string ModFolder = CopyMod();
    public static readonly Host Host = new(true);
    public static readonly Mod Mod = Host.LoadMod(ModFolder);

    public static GameLocation Location => Game1.player.currentLocation;

    /// <summary>The player's tile plus an offset.</summary>
    public static Vector2 P(int x, int y) => Game1.player.Tile + new Vector2(x, y);

    public static string CopyMod()
    {
        Host.Output = Output.Add;
        string folder = Path.Combine(Path.GetTempPath(), "AutoHoe.Tests." + Guid.NewGuid().ToString("N"));
        string source = Path.Combine(ExampleDir, "Mods", "AutoHoe");
        foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith("config.json") && !f.Contains("Saves")))
        {
            string target = Path.Combine(folder, Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        return folder;
    }

    /// <summary>
    /// A new save on an 11×11 farm with the default settings, the player in the middle holding a hoe of
    /// this level in slot 0 (nothing when null), and no output yet.
    /// </summary>
    public static void NewSave(int? hoeLevel = 0, string name = "Test")
    {
        Host.Gmcm.Reset();
        Game1.activeClickableMenu = null;
        Host.LoadSave(name, 11, 11);
        Game1.player.Items[0] = hoeLevel == null ? null : new Hoe { UpgradeLevel = hoeLevel.Value };
        Game1.player.CurrentToolIndex = 0;
        Host.Tick();
        Output.Clear();
    }

    public static void Config(string name, object value)
    {
        object config = Mod.GetType().GetField("config").GetValue(Mod);
        config.GetType().GetField(name).SetValue(config, value);
    }

    public static void Spot(Vector2 tile, string id = "590") => Location.Objects[tile] = new StardewValley.Object(id, 1);

    public static bool IsSpot(Vector2 tile) => Location.Objects.ContainsKey(tile);

    public static bool IsDug(Vector2 tile) => Location.terrainFeatures.GetValueOrDefault(tile) is HoeDirt { crop: null };

    /// <summary>Walks right and waits for the delayed digs.</summary>
    public static void WalkRight(int tiles = 1)
    {
        Host.Walk(1, tiles);
        Host.Tick(3);
    }
}
