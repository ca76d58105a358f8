/*
 * Tests the settings: the order and ranges of the GMCM page, saving and loading config.json, the
 * save data kept for each save, the ModSave totals, the locale texts, and the debug key. One case
 * runs the example program as a separate process without GMCM, so that the config file alone
 * carries the settings from one run to the next. The other cases use the shared host and mod
 * folder from Game.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using StardewModdingAPI;
using StardewValley;
using StardewValley.TerrainFeatures;
using Xunit;
using static AutoHoe.Tests.Game;

namespace AutoHoe.Tests;

public class SettingsTests
{
    [Fact]
    public void GmcmPageHoldsEveryOptionInOrderAndItsValuesDriveTheMod()
    {
        NewSave();
        var page = Host.Gmcm.Entries;
        // Every kind names one page entry in order, so adding, removing or moving an option breaks
        // this line.
        Assert.Equal("section bool keybind section bool bool bool bool bool bool number bool section bool number bool number section keybind number",
            string.Join(" ", page.Select(e => e.Kind)));
        // The min and max of each of the four number entries in page order: 0–99, 1–4, 1–10 and
        // 1–10.
        Assert.Equal(new int?[] { 0, 99, 1, 4, 1, 10, 1, 10 }, page.Where(e => e.Kind == "number").SelectMany(e => new[] { e.Min, e.Max }));
        Assert.Equal("Artifact and seed spots", page[7].Name());
        // A missing tooltip is allowed: the null check makes the second test false.
        Assert.DoesNotContain(page, e => e.Name().StartsWith("(no translation") || e.Tooltip?.Invoke().StartsWith("(no translation") == true);

        int artifactSpot = 7;
        page[artifactSpot].Set("false");
        // Saving writes config.json in the mod folder, which CopyMod never copies, so the file
        // found here comes from this save.
        Host.Gmcm.Save();
        Assert.Contains("\"effectOnArtifactSpot\": false", File.ReadAllText(Path.Combine(ModFolder, "config.json")));
        Assert.False(HoesASpot());

        Host.Gmcm.Reset();
        Assert.Equal(true, page[artifactSpot].Get());
        Assert.True(HoesASpot());
        // A value set without Save takes effect at once.
        page[artifactSpot].Set("false");
        Assert.False(HoesASpot());
    }

    /// <summary>
    /// The save is loaded without NewSave, so GMCM is not reset and the settings from the caller
    /// stay in force.
    /// </summary>
    static bool HoesASpot()
    {
        Host.LoadSave("Test", 11, 11);
        Game1.player.Items[0] = new StardewValley.Tools.Hoe();
        Vector2 spot = P(1, 1);
        Spot(spot);
        WalkRight();
        return IsDug(spot);
    }

    [Fact]
    public void ConfigJsonIsWrittenWithDefaultsAndReadAtTheNextLoadWithoutGmcm()
    {
        string folder = CopyMod();
        // A script sent to the example's standard input, one command per line.
        const string walk = "gmcm\nload Bob 11 11\nput spot 6 6\nhoe 0 0\nwalk right 1\n";

        // The fresh folder has no config.json, so this first run has to write the defaults.
        string first = RunExample(folder, walk);
        string config = Path.Combine(folder, "config.json");
        Assert.Contains("GMCM is not installed", first);
        Assert.Contains("[sound] hoeHit", first);
        Assert.Contains("\"effectOnArtifactSpot\": true", File.ReadAllText(config));

        // Only the artifact-spot switch is turned off in the file, so the second run must read it
        // back without GMCM.
        File.WriteAllText(config, File.ReadAllText(config).Replace("\"effectOnArtifactSpot\": true", "\"effectOnArtifactSpot\": false"));
        Assert.DoesNotContain("[sound] hoeHit", RunExample(folder, walk));
    }

    static string RunExample(string folder, string input)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = ExampleDir };
        foreach (string arg in new[] { "AutoHoe.Example.dll", "--no-gmcm", folder })
        {
            start.ArgumentList.Add(arg);
        }
        using var process = Process.Start(start);
        process.StandardInput.Write(input);
        // Closing the input lets the program reach the end of the script; reading all output
        // before WaitForExit keeps a full output pipe from blocking the child.
        process.StandardInput.Close();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    [Fact]
    public void EachSaveKeepsItsOwnDataFile()
    {
        string saves = Path.Combine(ModFolder, "Saves");
        Directory.CreateDirectory(saves);
        // Seeds this save's data file with a total of 5, which has to come through the load and
        // the save unchanged.
        File.WriteAllText(Path.Combine(saves, "Kept.json"), "{\"dataList\":[{\"key\":\"dug\",\"point\":5}]}");

        NewSave(name: "Kept");
        Host.Save();
        NewSave(name: "Other");
        Host.Save();

        Assert.Contains("\"point\": 5", File.ReadAllText(Path.Combine(saves, "Kept.json")));
        Assert.DoesNotContain("dug", File.ReadAllText(Path.Combine(saves, "Other.json")));
    }

    [Fact]
    public void ModSaveFloorsTotalsAtZeroAndReadsUnknownKeysAsZeroWithoutAddingThem()
    {
        // ModSave is made through reflection from the mod's assembly and used through dynamic.
        dynamic save = Activator.CreateInstance(Game.Mod.GetType().Assembly.GetType("TelteLor.ModSave"));

        save.ApplyChange("dug", 3);
        // 3 − 5 would be −2; the total stops at 0.
        save.ApplyChange("dug", -5);
        save.ApplyChange("hoed", 2);
        save.ApplyChange("hoed", 4);

        Assert.Equal(0, save.GetValue("dug"));
        Assert.Equal(6, save.GetValue("hoed"));
        Assert.Equal(0, save.GetValue("unknown"));
        // Only dug and hoed are stored: reading the unknown key did not add an entry.
        Assert.Equal(2, save.dataList.Count);
    }

    [Fact]
    public void TextsFollowTheLocaleAndFallBackToDefault()
    {
        // The locale file holds only the Enable name, so the tooltip has to fall back to the
        // default text.
        File.WriteAllText(Path.Combine(ModFolder, "i18n", "xx.json"), "{\"GMCM.Enable\": \"Xx enable\"}");
        var enable = Host.Gmcm.Entries[1];
        try
        {
            Host.SetLocale("xx");
            Assert.Equal("Xx enable", enable.Name());
            Assert.Equal("Hoe targets next to you while you walk with a hoe.", enable.Tooltip());

            Host.SetLocale("yy");
            Assert.Equal("Enable", enable.Name());
        }
        finally
        {
            // Game is shared by the whole test process, so the default locale is restored even
            // when an assertion fails.
            Host.SetLocale("");
        }
    }

    [Fact]
    public void DebugKeyLogsTheObjectAndTheClumpOnTheToolTile()
    {
        NewSave();
        // 1 faces right, so the tool tile is P(1,0), which holds the spot and lies inside the 2×2
        // clump placed at P(1,-1).
        Game1.player.FacingDirection = 1;
        Spot(P(1, 0));
        Location.resourceClumps.Add(new ResourceClump(672, 2, 2, P(1, -1)));

        Host.Press(SButton.F3);
        Host.Release(SButton.F3);
        Host.Press(SButton.LeftControl);
        Host.Press(SButton.F3);
        Host.Release(SButton.F3);
        Host.Release(SButton.LeftControl);

        // One bare press of F3 and one with LeftControl held must together log exactly these three
        // lines.
        Assert.Equal(new[] { "[AutoHoe] WARN Artifact Spot", "[AutoHoe] WARN StardewValley.Object", "[AutoHoe] WARN 672" }, Output);
    }
}
