using Microsoft.Xna.Framework;
using StardewValley;

namespace TelteLor;

internal static class StardewUtility
{
    /// <summary>
    /// The tile the farmer's tool acts on; the game gives it in pixels, 64 to a tile.
    /// </summary>
    public static Vector2 GetFarmerToolLocation(Farmer farmer)
    {
        Vector2 location = farmer.GetToolLocation();
        return new Vector2((int)(location.X / Game1.tileSize), (int)(location.Y / Game1.tileSize));
    }

    public static Vector2 GetMouseTile()
    {
        return Game1.currentCursorTile;
    }
}
