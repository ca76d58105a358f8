using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using StardewModdingAPI.Events;
using StardewValley;

namespace TelteLor;

/// <summary>
/// Draws tile marks over the world. Aims are lasting marks in named groups, kept until removed;
/// tiles are short-lived highlights that vanish by themselves once their time is up.
/// </summary>
internal static class SpriteRenderer
{
    private static readonly Dictionary<string, Dictionary<string, (Vector2 tile, Color color)>> _aims = new();

    private static readonly List<(Vector2 tile, float alpha, float until, int inset)> _tiles = new();

    public static void SetAim(string group, string key, Vector2 tile, Color color)
    {
        if (!_aims.TryGetValue(group, out var aims))
        {
            aims = new();
            _aims[group] = aims;
        }
        aims[key] = (tile, color);
    }

    public static void RemoveAim(string group, string key)
    {
        if (_aims.TryGetValue(group, out var aims))
        {
            aims.Remove(key);
        }
    }

    public static void ClearAim(string group)
    {
        _aims.Remove(group);
    }

    /// <summary>
    /// Highlights a tile in white at this opacity for this many seconds, drawn this many pixels in
    /// from the tile's edges.
    /// </summary>
    public static void DrawTile(Vector2 tile, float alpha, float seconds, int inset)
    {
        _tiles.Add((tile, alpha, Time.time + seconds, inset));
    }

    public static void ClearTiles()
    {
        _tiles.Clear();
    }

    public static void OnRenderedWorld(object sender, RenderedWorldEventArgs e)
    {
        foreach (var aims in _aims.Values)
        {
            foreach (var (tile, color) in aims.Values)
            {
                Draw(e.SpriteBatch, tile, color, 0);
            }
        }

        _tiles.RemoveAll(t => t.until < Time.time);
        foreach (var (tile, alpha, _, inset) in _tiles)
        {
            Draw(e.SpriteBatch, tile, Color.White * alpha, inset);
        }
    }

    private static void Draw(SpriteBatch spriteBatch, Vector2 tile, Color color, int inset)
    {
        int x = (int)tile.X * Game1.tileSize - Game1.viewport.X + inset;
        int y = (int)tile.Y * Game1.tileSize - Game1.viewport.Y + inset;
        spriteBatch.Draw(Game1.staminaRect, new Rectangle(x, y, Game1.tileSize - 2 * inset, Game1.tileSize - 2 * inset), color);
    }
}
