/*
 * Extension helpers: random picks from a list through one shared Random, the square of tiles
 * around a centre, the farmer's standing and tool tiles, and a search of the twelve toolbar slots
 * by tool type.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using StardewValley;

namespace TelteLor.Expansion;

public static class Extensions
{
    private static readonly Random _random = new();

    public static T GetRandomOne<T>(this List<T> list)
    {
        // On an empty list Next(0) gives 0, and the index then throws ArgumentOutOfRangeException.
        return list[_random.Next(list.Count)];
    }

    public static T GetRandomOneAndRemove<T>(this List<T> list)
    {
        // The same empty-list case applies; otherwise the list shrinks by one.
        int index = _random.Next(list.Count);
        T item = list[index];
        list.RemoveAt(index);
        return item;
    }

    /// <summary>
    /// The square of tiles within range of the centre, the centre included: range 1 gives 3×3.
    /// </summary>
    public static List<Vector2> GetTilesByRange(this Vector2 center, int range)
    {
        List<Vector2> tiles = new();
        // Gives (2 × range + 1)² tiles, column by column: range 2 gives 25. A negative range gives
        // an empty list.
        for (int x = -range; x <= range; x++)
        {
            for (int y = -range; y <= range; y++)
            {
                tiles.Add(center + new Vector2(x, y));
            }
        }
        return tiles;
    }

    public static Vector2 GetFarmerTile(this Farmer farmer)
    {
        return farmer.Tile;
    }

    public static Vector2 GetCharterTile(this Farmer farmer)
    {
        return farmer.GetFarmerTile();
    }

    public static Vector2 GetFarmerToolLocation(this Farmer farmer)
    {
        return StardewUtility.GetFarmerToolLocation(farmer);
    }

    /// <summary>
    /// The first T in the 12 toolbar slots and its slot, or null and -1.
    /// </summary>
    public static T GetFirstToolFormToolBar<T>(this Farmer farmer, out int index) where T : Tool
    {
        // Slots are checked from 0, so with hoes in slots 3 and 7 this returns slot 3.
        for (index = 0; index < 12; index++)
        {
            if (farmer.Items[index] is T tool)
            {
                return tool;
            }
        }
        index = -1;
        return null;
    }
}
