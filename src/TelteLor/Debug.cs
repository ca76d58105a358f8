/*
 * Static logging helpers and two inspection routines. The log calls forward the message's ToString
 * and a level to the onLogInvoke delegate, and do nothing when none is attached. The inspection
 * routines highlight the tile in front of the player's tool, log what they find there as warnings
 * and return it, or null.
 */
using System;
using Microsoft.Xna.Framework;
using StardewModdingAPI;
using StardewValley;
using StardewValley.TerrainFeatures;

namespace TelteLor
{
    internal static class Debug
    {
        /// <summary>
        /// Set by the host to route messages to its logger; until it is set, every log call is
        /// dropped.
        /// </summary>
        public static Action<string, LogLevel> onLogInvoke;

        public static void Log(object message, LogLevel logLevel = LogLevel.Debug)
        {
            onLogInvoke?.Invoke(message.ToString(), logLevel);
        }

        public static void LogWarring(object message)
        {
            onLogInvoke?.Invoke(message.ToString(), LogLevel.Warn);
        }

        public static void LogError(object message)
        {
            onLogInvoke?.Invoke(message.ToString(), LogLevel.Error);
        }

        /// <summary>
        /// Returns the object on the tool tile after logging its name and type, or null when there
        /// is no location or no object there.
        /// </summary>
        public static StardewValley.Object GetObjectInfo()
        {
            var location = Game1.player.currentLocation;
            if (location == null)
            {
                return null;
            }
            Vector2 tile = StardewUtility.GetFarmerToolLocation(Game1.player);
            SpriteRenderer.DrawTile(tile, 1f, 1f, 0);
            if (location.Objects.ContainsKey(tile))
            {
                Debug.LogWarring(location.Objects[tile].Name);
                Debug.LogWarring(location.Objects[tile].GetType());
                return location.Objects[tile];
            }

            return null;
        }

        /// <summary>
        /// Returns the first resource clump covering the tool tile after logging its parent sheet
        /// index, or null.
        /// </summary>
        public static ResourceClump GetClumpInfo()
        {

            var location = Game1.player.currentLocation;
            if (location == null)
            {
                return null;
            }

            Vector2 tile = StardewUtility.GetFarmerToolLocation(Game1.player);
            SpriteRenderer.DrawTile(tile, 1f, 1f, 0);

            foreach (ResourceClump clump in location.resourceClumps)
            {
                if (clump.occupiesTile((int)tile.X, (int)tile.Y))
                {
                    Debug.LogWarring(clump.parentSheetIndex.Value);
                    return clump;
                }
            }

            return null;
        }
    }
}
