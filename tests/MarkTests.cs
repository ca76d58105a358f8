/*
 * Tests the marks a player sets by dragging the right mouse button or with the mark hotkey: which
 * tiles get marked, when marks are dropped, and that walking with a hoe digs the marked tiles.
 * Drag drives the host's cursor and button events in the order a real drag gives them.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using StardewModdingAPI;
using StardewValley;
using Xunit;
using static AutoHoe.Tests.Game;

namespace AutoHoe.Tests;

public class MarkTests
{
    /// <summary>
    /// The right button goes down on from, the cursor passes through each tile of to in order, and
    /// the button comes up on the last one, or on from when to is empty.
    /// </summary>
    static void Drag(Vector2 from, params Vector2[] to)
    {
        Host.MoveCursor(from);
        Host.Press(SButton.MouseRight);
        foreach (Vector2 tile in to)
        {
            Host.MoveCursor(tile);
        }
        Host.Release(SButton.MouseRight);
    }

    /// <summary>
    /// Both corners are included and a must not exceed b on either axis; for example (2,-1) to
    /// (3,1) gives 2 × 3 = 6 tiles.
    /// </summary>
    static Vector2[] Rect(Vector2 a, Vector2 b)
        => (from x in Enumerable.Range((int)a.X, (int)(b.X - a.X) + 1) from y in Enumerable.Range((int)a.Y, (int)(b.Y - a.Y) + 1) select new Vector2(x, y)).ToArray();

    [Fact]
    public void DraggingMarksTheRectangleUnderTheCursorAndWalkingDigsIt()
    {
        NewSave();
        Vector2[] marked = Rect(P(2, -1), P(3, 1)), dropped = Rect(P(2, -2), P(4, 2)).Except(marked).ToArray();

        // Only the press tile P(3,1) and the release tile P(2,-1) set the rectangle; the wider
        // tiles the cursor passes through are checked to stay unmarked.
        Drag(P(3, 1), P(2, -2), P(4, 2), P(2, -1));
        Assert.Contains("[sound] glug", Output);
        WalkRight(3);

        Assert.All(marked, tile => Assert.True(IsDug(tile)));
        Assert.All(dropped, tile => Assert.False(IsDug(tile)));
        // Dug tiles lose their marks: no more swings.
        Output.Clear();
        WalkRight();
        Assert.DoesNotContain("[sound] hoeHit", Output);
    }

    [Fact]
    public void PressAndReleaseOnTheSoleMarkUnmarksIt()
    {
        NewSave();
        Vector2 tile = P(2, 0);

        Drag(tile);
        // The second drag on the same lone tile clears the mark set by the first.
        Drag(tile);
        WalkRight(2);

        Assert.False(IsDug(tile));
    }

    [Fact]
    public void MarksDropOnAnotherMapAndOnSwitchingAwayFromTheHoeUnlessKept()
    {
        foreach (var (keep, dug) in new[] { (false, false), (true, true) })
        {
            NewSave();
            Config("switchToolKeepMark", keep);
            Vector2 tile = P(2, 0);
            Drag(tile);

            // Selecting slot 1 and then slot 0 again moves away from the hoe and back.
            Game1.player.CurrentToolIndex = 1;
            Game1.player.CurrentToolIndex = 0;
            WalkRight(2);

            Assert.Equal(dug, IsDug(tile));
        }

        NewSave();
        GameLocation farm = Location;
        Vector2 marked = P(2, 0);
        Drag(marked);
        Host.Warp(new GameLocation("Town", 11, 11));
        Host.Tick();
        Host.Warp(farm);
        WalkRight(2);
        Assert.False(IsDug(marked));
    }

    [Fact]
    public void MarkHotkeyFlipsTheMarkableTilesAroundThePlayer()
    {
        foreach (int presses in new[] { 2, 1 })
        {
            NewSave();
            Config("markNearestTileKey", SButton.G);
            Config("MarkNearestTileRange", 1);
            Vector2 own = P(0, 0);

            // Each press flips the mark and plays one glug, so two presses leave the player's tile
            // unmarked and one press gets it dug.
            for (int i = 0; i < presses; i++)
            {
                Host.Press(SButton.G);
            }
            WalkRight();

            Assert.Equal(presses == 1, IsDug(own));
            Assert.Equal(presses, Output.Count(l => l == "[sound] glug"));
        }

        Host.Walk(3, 1); // back on the tile dug after one press: nothing left to mark
        Host.Press(SButton.G);
        Assert.Equal("[sound] cancel", Output.Last());
    }
}
