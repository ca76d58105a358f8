// Stand-in for Stardew Valley, Netcode and xTile: a plain replacement of the members this mod calls, with
// just enough effect for its jobs to run. It is not the game and has no renderer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Netcode;
using StardewStandIn;
using StardewValley.Menus;
using StardewValley.Monsters;
using StardewValley.TerrainFeatures;

namespace Netcode
{
    public sealed class NetInt { public int Value { get; set; } }
    public sealed class NetString { public string Value { get; set; } }
}

namespace xTile.Dimensions
{
    public struct Location
    {
        public int X, Y;
        public Location(int x, int y) { X = x; Y = y; }
    }

    public struct Rectangle
    {
        public int X, Y, Width, Height;
        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
    }
}

namespace StardewValley
{
    public class Game1
    {
        public const int tileSize = 64;
        public static Farmer player = new();
        public static IClickableMenu activeClickableMenu;
        public static xTile.Dimensions.Rectangle viewport = new(0, 0, 1280, 720);
        public static Vector2 currentCursorTile;
        public static Texture2D staminaRect;

        /// <summary>
        /// Only writes the cue name to Output, where the game plays the sound.
        /// </summary>
        public static void playSound(string cueName, int? pitch = null) => Host.Output("[sound] " + cueName);
        public static void showGlobalMessage(string message) => Host.Output("[message] " + message);
        public static string GetSaveGameName(bool set_value = true) => player.Name;
    }

    [Flags]
    public enum CollisionMask
    {
        None = 0, Buildings = 1, Characters = 2, Farmers = 4, Flooring = 8, Furniture = 16, Objects = 32,
        TerrainFeatures = 64, LocationSpecific = 128, All = 255
    }

    public class Farmer
    {
        /// <summary>Pixels walked per tick; a tile is 64 pixels.</summary>
        public const int WalkSpeed = 8;
        public string Name;
        public GameLocation currentLocation;
        public Vector2 Position;
        public Vector2 lastClick;
        public int FacingDirection;
        public readonly List<int> movementDirections = new();
        public bool canMove = true;
        public bool UsingTool;
        public bool riding;
        public float Stamina = 270;
        public int MaxStamina = 270;
        public int health = 100;
        public readonly NetInt toolPower = new();
        public readonly List<Item> Items = new(new Item[12]);
        int currentToolIndex;

        public bool CanMove => canMove;
        public Vector2 Tile => new((int)((Position.X + 32) / 64), (int)((Position.Y + 32) / 64));
        public Tool CurrentTool => Items[CurrentToolIndex] as Tool;
        public bool isRidingHorse() => riding;

        public int CurrentToolIndex
        {
            get => currentToolIndex;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => currentToolIndex = value;
        }

        public void BeginUsingTool() => UsingTool = true;

        public void EndUsingTool()
        {
            useTool(this);
            UsingTool = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void useTool(Farmer who)
        {
            Vector2 at = who.GetToolLocation();
            who.CurrentTool?.DoFunction(who.currentLocation, (int)at.X, (int)at.Y, who.toolPower.Value + 1, who);
        }

        /// <summary>Pixel centre of the tool tile: the clicked tile when it is within one tile, else the faced tile.</summary>
        public Vector2 GetToolLocation(bool ignoreClick = false)
        {
            Vector2 tile = new((int)(lastClick.X / 64), (int)(lastClick.Y / 64));
            if (ignoreClick || Math.Abs(tile.X - Tile.X) > 1 || Math.Abs(tile.Y - Tile.Y) > 1)
            {
                tile = Tile + Step(FacingDirection);
            }
            return tile * 64 + new Vector2(32);
        }

        public int getGeneralDirectionTowards(Vector2 target, int yBias = 0, bool opposite = false, bool useTileCalculations = true)
        {
            float dx = (int)(target.X / 64) - Tile.X, dy = (int)(target.Y / 64) - Tile.Y;
            int direction = Math.Abs(dx) > Math.Abs(dy) ? (dx > 0 ? 1 : 3) : (dy > 0 ? 2 : 0);
            return opposite ? (direction + 2) % 4 : direction;
        }

        /// <summary>Walks along movementDirections (0 up, 1 right, 2 down, 3 left), kept inside the map.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MovePosition(GameTime time, xTile.Dimensions.Rectangle viewport, GameLocation currentLocation)
        {
            foreach (int direction in movementDirections)
            {
                Position += Step(direction) * WalkSpeed;
            }
            // Only the map edges stop the walk, so clumps and objects are walked through, where
            // the game blocks them.
            Position = Vector2.Clamp(Position, Vector2.Zero, new Vector2(currentLocation.width - 1, currentLocation.height - 1) * 64);
        }

        /// <summary>
        /// Takes exactly the damage given and ignores overrideParry and damager, with none of the
        /// game's defense or invincibility after a hit.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void takeDamage(int damage, bool overrideParry, Monster damager) => health = Math.Max(0, health - damage);

        static Vector2 Step(int direction) => direction switch { 0 => -Vector2.UnitY, 1 => Vector2.UnitX, 2 => Vector2.UnitY, _ => -Vector2.UnitX };
    }

    public class GameLocation
    {
        public string Name;
        public int width, height;
        public readonly Dictionary<Vector2, Object> Objects = new();
        public readonly Dictionary<Vector2, TerrainFeature> terrainFeatures = new();
        public readonly List<ResourceClump> resourceClumps = new();

        public GameLocation(string name, int width, int height)
        {
            Name = name;
            this.width = width;
            this.height = height;
        }

        bool InMap(int x, int y) => x >= 0 && y >= 0 && x < width && y < height;

        /// <summary>Every tile of the map is diggable ground: "T" for Diggable on Back, else null.</summary>
        public string doesTileHaveProperty(int xTile, int yTile, string propertyName, string layerName)
            => propertyName == "Diggable" && layerName == "Back" && InMap(xTile, yTile) ? "T" : null;

        public bool isTilePassable(xTile.Dimensions.Location tileLocation, xTile.Dimensions.Rectangle viewport)
            => InMap(tileLocation.X, tileLocation.Y) && !resourceClumps.Any(c => c.occupiesTile(tileLocation.X, tileLocation.Y));

        public bool IsTileOccupiedBy(Vector2 tile, CollisionMask collisionMask = CollisionMask.All, CollisionMask ignorePassables = CollisionMask.None, bool useFarmerTile = false)
            => (collisionMask.HasFlag(CollisionMask.Objects) && Objects.ContainsKey(tile))
            || (collisionMask.HasFlag(CollisionMask.TerrainFeatures) && (terrainFeatures.ContainsKey(tile) || resourceClumps.Any(c => c.occupiesTile((int)tile.X, (int)tile.Y))))
            || (collisionMask.HasFlag(CollisionMask.Farmers) && Game1.player.currentLocation == this && Game1.player.Tile == tile);
    }

    public class Item
    {
        public string Name;
        public string QualifiedItemId;
    }

    public class Object : Item
    {
        public Object(string itemId, int initialStack)
        {
            QualifiedItemId = "(O)" + itemId;
            Name = itemId == "590" ? "Artifact Spot" : itemId == "SeedSpot" ? "Seed Spot" : itemId;
        }
    }

    public class Tool : Item
    {
        public int UpgradeLevel;
        public bool IsEfficient;
        Farmer lastUser;

        public virtual void DoFunction(GameLocation location, int x, int y, int power, Farmer who) => lastUser = who;
    }

    public class Crop
    {
        public readonly NetString whichForageCrop = new();
    }

    public static class Utility
    {
        public static bool withinRadiusOfPlayer(int x, int y, int tileRadius, Farmer f)
            => Math.Abs(x / 64 - (int)f.Tile.X) <= tileRadius && Math.Abs(y / 64 - (int)f.Tile.Y) <= tileRadius;
    }

    /// <summary>Actions run by the host tick once their delay in milliseconds has passed.</summary>
    public class DelayedAction
    {
        static readonly List<DelayedAction> pending = new();
        Action action;
        int timer;

        public static DelayedAction functionAfterDelay(Action func, int delay)
        {
            var delayed = new DelayedAction { action = func, timer = delay };
            pending.Add(delayed);
            return delayed;
        }

        internal static void Update(int milliseconds)
        {
            foreach (var delayed in pending.ToList())
            {
                if ((delayed.timer -= milliseconds) <= 0)
                {
                    pending.Remove(delayed);
                    delayed.action();
                }
            }
        }
    }
}

namespace StardewValley.Tools
{
    public class Hoe : Tool
    {
        public Hoe()
        {
            Name = "Hoe";
            QualifiedItemId = "(T)Hoe";
        }

        /// <summary>Digs the tile at (x/64, y/64): takes up an artifact or seed spot, digs up ginger, or makes
        /// hoe dirt on free diggable ground. Costs 2 stamina unless efficient.</summary>
        public override void DoFunction(GameLocation location, int x, int y, int power, Farmer who)
        {
            base.DoFunction(location, x, y, power, who);
            if (!IsEfficient)
            {
                // Always costs 2 stamina, and power is not used. In the game the cost grows with
                // power and a charged hoe digs several tiles.
                who.Stamina -= 2;
            }
            Game1.playSound("hoeHit");
            Vector2 tile = new(x / 64, y / 64);
            if (location.Objects.TryGetValue(tile, out var spot) && spot.QualifiedItemId is "(O)590" or "(O)SeedSpot")
            {
                location.Objects.Remove(tile);
            }
            if (location.terrainFeatures.TryGetValue(tile, out var feature) && feature is HoeDirt { crop: not null } dirt)
            {
                dirt.crop = null;
            }
            else if (location.doesTileHaveProperty(x / 64, y / 64, "Diggable", "Back") != null && !location.IsTileOccupiedBy(tile, CollisionMask.All ^ CollisionMask.Farmers))
            {
                location.terrainFeatures[tile] = new HoeDirt();
            }
        }
    }
}

namespace StardewValley.TerrainFeatures
{
    public class TerrainFeature { }

    public class HoeDirt : TerrainFeature
    {
        public Crop crop;
    }

    public class ResourceClump : TerrainFeature
    {
        public readonly NetInt parentSheetIndex = new();
        public int width, height;
        public Vector2 Tile;

        public ResourceClump(int parentSheetIndex, int width, int height, Vector2 tile)
        {
            this.parentSheetIndex.Value = parentSheetIndex;
            this.width = width;
            this.height = height;
            Tile = tile;
        }

        public bool occupiesTile(int x, int y) => x >= Tile.X && x < Tile.X + width && y >= Tile.Y && y < Tile.Y + height;
    }
}

namespace StardewValley.Locations
{
    public class MineShaft : GameLocation
    {
        readonly int mineArea;

        public MineShaft(int mineArea, int width, int height) : base("UndergroundMine" + mineArea, width, height) => this.mineArea = mineArea;

        public int getMineArea(int level = -1) => mineArea;
    }
}

namespace StardewValley.Monsters
{
    public class Monster
    {
        public int Health = 100;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int takeDamage(int damage, int xTrajectory, int yTrajectory, bool isBomb, double addedPrecision, Farmer who)
        {
            // Subtracts the full damage and ignores the other arguments, unlike the game's
            // monsters, which reduce it by their resilience.
            Health -= damage;
            return damage;
        }
    }
}

namespace StardewValley.Menus
{
    public class IClickableMenu { }
}
