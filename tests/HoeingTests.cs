/*
 * Tests what the mod digs or hoes as the player walks: artifact and seed spots, ginger, mine dirt,
 * the extra digs of a swing, and the cases where it holds back. Each case starts with NewSave,
 * sets mod fields by name through Config, and places targets relative to the player with P and
 * Spot. It then walks with WalkRight and checks the tiles or the shared Output. The mod and Output
 * live for the whole test process, so loops that run several cases rely on NewSave to undo the
 * settings and output of the case before.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using StardewValley;
using StardewValley.Locations;
using StardewValley.Menus;
using StardewValley.Monsters;
using StardewValley.TerrainFeatures;
using StardewValley.Tools;
using Xunit;
using static AutoHoe.Tests.Game;

namespace AutoHoe.Tests;

public class HoeingTests
{
    [Fact]
    public void WalkingPastAnArtifactSpotWithAHoeDigsIt()
    {
        NewSave();
        Vector2 spot = P(1, 1);
        Spot(spot);

        WalkRight();

        Assert.False(IsSpot(spot));
        Assert.True(IsDug(spot));
    }

    /// <summary>
    /// A spot below the player, who then walks right, and one two tiles right and down that never
    /// comes next to the player: only the extra digs of the swing at the first spot can reach it.
    /// </summary>
    static Vector2 SpotBelowAndOneFar()
    {
        // The spot is right below the start tile, so it sits next to the player before the first
        // step and can draw the swing.
        Spot(P(0, 1));
        Vector2 far = P(2, 2);
        Spot(far);
        return far;
    }

    [Theory]
    [InlineData(3, false, 0, true)]  // level 3: range 3, efficiency 4
    [InlineData(0, false, 0, false)] // level 0: range 2 never finds it
    [InlineData(0, true, 0, false)]  // level 0 with range 3: efficiency 1 leaves it
    [InlineData(0, true, 3, true)]   // custom efficiency 3
    public void ExtraDigsReachTargetsInRangeUpToTheEfficiency(int level, bool customRange, int customEfficiency, bool farSpotDug)
    {
        NewSave(level);
        Config("useCustomRange", customRange);
        Config("range", 3);
        // A custom efficiency of 0 means the default one is used, so the first two rows keep the
        // switch off.
        Config("useCustomEfficiency", customEfficiency > 0);
        Config("efficiency", customEfficiency);
        Vector2 far = SpotBelowAndOneFar();

        WalkRight(2);

        Assert.Equal(farSpotDug, IsDug(far));
    }

    [Fact]
    public void RangeOneHoesTheFacedTileAlone()
    {
        NewSave();
        Config("useCustomRange", true);
        Config("range", 1);
        // With range 1, after one step the faced tile ahead is P(2,0) from the start, while P(0,1)
        // is next to the start tile but never faced.
        Vector2 ahead = P(2, 0), beside = P(0, 1);
        Spot(ahead);
        Spot(beside);

        WalkRight(2);

        Assert.True(IsDug(ahead));
        Assert.True(IsSpot(beside));
    }

    [Fact]
    public void SeedSpotsAndGingerAreDugAndTheirSwitchesTurnThemOff()
    {
        // Both switches are set together, so each pass checks both targets: dug when on, left
        // alone when off.
        foreach (bool on in new[] { true, false })
        {
            NewSave();
            Config("effectOnArtifactSpot", on);
            Config("effectOnGinger", on);
            Vector2 seedSpot = P(1, -1), ginger = P(1, 1);
            Spot(seedSpot, "SeedSpot");
            // A dirt tile with a forage crop of id 2 stands for the ginger; IsDug only holds once
            // its crop is gone, so a dug ginger leaves bare HoeDirt.
            Location.terrainFeatures[ginger] = new HoeDirt { crop = new Crop { whichForageCrop = { Value = "2" } } };

            WalkRight();

            Assert.Equal(on, IsDug(seedSpot));
            Assert.Equal(on, IsDug(ginger));
        }
    }

    [Fact]
    public void CaveDirtIsHoedInMinesWhenOnButNeverInArea77377()
    {
        // Each case gives the mine level, the switch and whether any hoed dirt is expected; level
        // 77377 expects none even with the switch on.
        foreach (var (area, on, dug) in new[] { (40, true, true), (40, false, false), (77377, true, false) })
        {
            NewSave();
            Config("effectOnMineDirt", on);
            Host.Warp(new MineShaft(area, 11, 11));

            WalkRight();

            // Any HoeDirt in the mine counts, because the hoed tiles are cave dirt that the test
            // does not place.
            Assert.Equal(dug, Location.terrainFeatures.Values.Any(f => f is HoeDirt));
        }

        // Tiles found in the last mine are not hoed in this one: only the spot is.
        Host.Warp(new MineShaft(40, 11, 11));
        WalkRight();
        Host.Warp(new MineShaft(77377, 11, 11));
        Spot(P(1, 1));
        WalkRight();
        Assert.Single(Location.terrainFeatures);
    }

    [Fact]
    public void NothingIsHoedWithAMenuOpenWhenDisabledRidingOrUsingATool()
    {
        // Each stop is applied after the spot is placed and before the walk, so the mod has to
        // check its condition at the moment it would swing.
        foreach (Action stop in new Action[]
        {
            () => Game1.activeClickableMenu = new IClickableMenu(),
            () => Config("enable", false),
            () => Game1.player.riding = true,
            () => Game1.player.UsingTool = true,
        })
        {
            NewSave();
            Vector2 spot = P(1, 1);
            Spot(spot);
            stop();

            WalkRight();

            Assert.True(IsSpot(spot));
        }
    }

    [Fact]
    public void NoSwingAtTheStaminaReserveAndTheMessageShowsOnceUntilStaminaRises()
    {
        NewSave();
        Game1.player.Stamina = 27; // 10% of 270, the default reserve
        Vector2 spot = P(1, 1);
        Spot(spot);

        WalkRight();
        Assert.True(IsSpot(spot));
        // A second walk at the same stamina must not repeat the message, so Single checks that it
        // was logged exactly once.
        WalkRight();
        Assert.Single(Output, "[message] Auto hoe paused: stamina is at the reserve.");

        Game1.player.Stamina = 270;
        // The player has moved two tiles, so P(1,1) is a new tile next to the new position.
        Spot(P(1, 1));
        WalkRight();
        Game1.player.Stamina = 27;
        WalkRight();
        // Raising the stamina and dropping it back to the reserve lets the message show a second
        // time.
        Assert.Equal(2, Output.Count(line => line.StartsWith("[message]")));
    }

    [Fact]
    public void ExtraDigsStopBelowTheStaminaReserve()
    {
        // The swing leaves 26.5 of 270, below the 10% reserve: its extra digs do not run.
        NewSave(3);
        // 28.5 is above the reserve of 27, so the swing at the spot below still runs.
        Game1.player.Stamina = 28.5f;
        Vector2 far = SpotBelowAndOneFar();

        WalkRight(2);

        Assert.Equal(26.5f, Game1.player.Stamina);
        Assert.True(IsSpot(far));
    }

    [Fact]
    public void AutoSwitchSelectsTheFirstHoeOnTheToolbarNextToATarget()
    {
        NewSave(null);
        Config("autoSwitch", true);
        // Slot 0 is empty and two hoes sit in slots 3 and 5, so selecting slot 3 shows that the
        // first hoe wins.
        Game1.player.Items[3] = new Hoe();
        Game1.player.Items[5] = new Hoe();
        Vector2 spot = P(1, 1);
        Spot(spot);
        // Sixty ticks let any wait left from loading the save run out before the walk.
        Host.Tick(60);

        WalkRight();

        Assert.Equal(3, Game1.player.CurrentToolIndex);
        Assert.True(IsDug(spot));
    }

    [Fact]
    public void AutoSwitchWaitsASecondAfterASwitchOrAFightOfThePlayers()
    {
        // Each case gives an action and whether it should keep the mod from switching to the hoe;
        // a monster hurting a farmer other than the player should not.
        foreach (var (what, blocks) in new (Action, bool)[]
        {
            (() => new Monster().takeDamage(5, 0, 0, false, 0, Game1.player), true),
            (() => Game1.player.takeDamage(5, false, new Monster()), true),
            (() => new Monster().takeDamage(5, 0, 0, false, 0, new Farmer()), false),
            (() => { Host.Walk(1, 1); Game1.player.CurrentToolIndex = 0; }, true),
        })
        {
            NewSave(null);
            Config("autoSwitch", true);
            Game1.player.Items[1] = new Hoe();
            Host.Tick(60);
            // In the walking case the player moves one tile, so the second Spot puts a target next
            // to the new position; in the other cases it refills the same tile.
            Spot(P(1, 1));
            what();
            Spot(P(1, 1));

            WalkRight();

            // Slot 0 is empty after NewSave(null), so index 0 means no switch took place and 1
            // means the hoe in slot 1 was selected.
            Assert.Equal(blocks ? 0 : 1, Game1.player.CurrentToolIndex);
        }
    }

    [Fact]
    public void ToggleHotkeyFlipsEnableAndSaysSo()
    {
        NewSave();
        Config("toggleHotkey", StardewModdingAPI.SButton.F5);
        Vector2 spot = P(1, 1);
        Spot(spot);

        // enable starts on, so the first press turns it off and the spot is left; the second press
        // turns it back on.
        Host.Press(StardewModdingAPI.SButton.F5);
        WalkRight();
        Assert.True(IsSpot(spot));

        Host.Press(StardewModdingAPI.SButton.F5);
        Vector2 next = P(1, 1);
        Spot(next);
        WalkRight();
        Assert.True(IsDug(next));
        Assert.Equal(new[] { "[message] Auto hoe disabled", "[message] Auto hoe enabled" }, Output.Where(l => l.StartsWith("[message]")));
    }
}
