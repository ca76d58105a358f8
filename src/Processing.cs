/*
 * Digs tiles automatically with the player's hoe as the farmer moves. Each move event picks
 * candidate tiles around the farmer: artifact or seed spots, diggable mine dirt, a ginger forage
 * crop, or tiles marked through a ToggleTiles<Hoe> selection. It queues them in _actionTiles and
 * fires one hoe swing, and the use-tool hook then strikes the queued tiles with a separate static
 * Hoe, capped by efficiency and a stamina floor. When no hoe is held, the code can switch to the
 * first toolbar hoe, with a cooldown that damage events restart. Tiles already dug are remembered
 * per location and forgotten when the location changes.
 */
using StardewValley.Tools;
using TelteLor;
using System;
using System.Collections.Generic;
using xTile.Dimensions;
using TelteLor.Expansion;
using StardewModdingAPI.Events;
using Microsoft.Xna.Framework;
using StardewValley.TerrainFeatures;
using StardewModdingAPI;
using EventPatcher = TelteLor.EventPatcher;
using Mod = TelteLor.Mod;
using HarmonyLib;
using StardewValley.Locations;
using StardewValley;

public class Processing
{
    private Func<ModSave> saveData;
    /// <summary>
    /// Read through the mod instance on each access, so config edits take effect without rebuilding
    /// this object; the config passed to the constructor is not stored.
    /// </summary>
    private ModConfig _config => Mod.instance.config;

    /// <summary>
    /// One hoe shared by every instance, created on the first DoHoe and reused; its upgrade level
    /// and last user are overwritten before each batch of strikes.
    /// </summary>
    private static Hoe _fakeHoe;

    /// <summary>
    /// Holds the tiles the player marked while holding a hoe; TryGetTiles treats every marked tile
    /// as a candidate.
    /// </summary>
    private ToggleTiles<Hoe> _toggleTiles;

    private GameLocation _currentLocation;

    /// <summary>
    /// Maximum tiles struck per swing, the tool-location tile included. Without the custom setting
    /// it is upgrade level + 1, so a level-2 hoe hits up to 3 tiles.
    /// </summary>
    private int GetEfficiency(Hoe hoe)
    {
        if (_config.useCustomEfficiency)
        {
            return _config.efficiency;
        }
        return hoe.UpgradeLevel + 1;
    }

    /// <summary>
    /// Search range passed to TryGetTiles: 2 for upgrade levels 0 to 2 and 3 from level 3 up,
    /// unless the config overrides it.
    /// </summary>
    private int GetRange(Hoe hoe)
    {
        if (_config.useCustomRange)
        {
            return _config.range;
        }
        return hoe.UpgradeLevel < 3 ? 2 : 3;
    }

    /// <summary>
    /// Filled by a move just before it swings the hoe and emptied when the swing's use-tool hook
    /// runs, so a move's tiles go to its own swing.
    /// </summary>
    private List<Vector2> _actionTiles = new();

    /// <summary>
    /// Keeps the low-stamina message to one showing per low spell; it is reset once a move finds
    /// stamina above the floor.
    /// </summary>
    private bool _staminaNotificationBeenDisplayed = false;

    /// <summary>
    /// Time.time of the last auto-switch or damage event; AutoSwitch waits until Time.time is at
    /// least 1 past it.
    /// </summary>
    private float _startSwitchCDTime = 0;

    /// <summary>
    /// Tiles dug or queued to be dug in the current location; IsDirtInMine skips them, and
    /// OnUpdateTicked empties the list when the location changes.
    /// </summary>
    private List<Vector2> _currentMapDigged = new();

    /// <summary>
    /// 上个调用过的帧,为了防止一帧调用两次。
    /// </summary>
    private int _lastInvokeFrame = 0;

    /// <summary>
    /// Marking uses IsTileCanMark as its filter, and drag selection is enabled by the markDirt
    /// option.
    /// </summary>
    public Processing(Func<ModSave> getData, ModConfig config)
    {
        saveData = getData;

        _toggleTiles = new("Hoe", IsTileCanMark, () => _config.markDirt, () => _config.switchToolKeepMark);
        _toggleTiles.SetColor(new Color(0.15f, 0.8f, 0.2f, 0.9f));
    }

    /// <summary>
    /// Meant to be called once; calling it again would attach every handler a second time.
    /// </summary>
    public void SetupEvent(IModEvents modEvents)
    {
        modEvents.GameLoop.UpdateTicked += OnUpdateTicked;
        EventPatcher.onFarmerMove += OnFarmerMove;
        EventPatcher.onUseTool += OnUseTool;
        EventPatcher.onAfterMonsterDamage += OnEnemyTakeDamage;
        EventPatcher.onAfterFarmerTakeDamage += OnFarmerTakeDamage;
        modEvents.Input.ButtonPressed += OnButtonPressed;
        _toggleTiles.SetupEvent(modEvents);
    }

    /// <summary>
    /// Bails out unless the world is ready, the mod is on, no menu is open and the farmer is free
    /// to act, and runs at most once per ticked frame.
    /// </summary>
    private void OnFarmerMove(EventArgsFarmerRun e)
    {
        if (!Context.IsWorldReady)
        {
            return;
        }

        if (!_config.enable)
        {
            return;
        }

        if (Game1.activeClickableMenu != null)
        {
            return;
        }

        Farmer farmer = Game1.player;
        if (farmer.currentLocation == null)
        {
            return;
        }

        if (!farmer.canMove || farmer.UsingTool || farmer.isRidingHorse())
        {
            return;
        }

        if (Time.tickedFrameCount == _lastInvokeFrame)
        {
            return;
        }

        _lastInvokeFrame = Time.tickedFrameCount;

        // Stamina is checked before the tool branch so auto-switching and digging share the same
        // floor.
        bool staminaEnough = IsStaminaEnough();

        if (farmer.CurrentTool == null || farmer.CurrentTool is not Hoe)
        {
            if (_config.autoSwitch)
            {
                AutoSwitch(staminaEnough);
            }
        }
        else
        {
            if (!staminaEnough)
            {
                if (_config.staminaNotification)
                {
                    if (_staminaNotificationBeenDisplayed == false)
                    {
                        Game1.showGlobalMessage(Trs.Get("Notification.LowStamina"));
                        _staminaNotificationBeenDisplayed = true;
                    }
                }
            }
            else
            {
                _staminaNotificationBeenDisplayed = false;
                Hoe hoe = farmer.CurrentTool as Hoe;

                // Digs only when at least one candidate lies within one tile of the player; the
                // swing faces a random one of those near tiles.
                if (TryGetTiles(GetRange(hoe), out var tiles, out var near))
                {
                    // near holds tile coordinates; multiplying by tileSize gives the pixel
                    // position that the facing and lastClick use.
                    Vector2 position = near.GetRandomOne() * Game1.tileSize;

                    farmer.FacingDirection = farmer.getGeneralDirectionTowards(position, 0, false, true);
                    farmer.lastClick = position;
                    // Queued before the swing, so the OnUseTool run during that swing digs this
                    // move's tiles.
                    _actionTiles.AddRange(tiles);

                    // The swing starts with tool power 0, so it is not charged, and EndUsingTool
                    // follows BeginUsingTool at once.
                    farmer.toolPower.Value = 0;
                    farmer.BeginUsingTool();
                    farmer.EndUsingTool();
                }
            }
        }
    }

    /// <summary>
    /// Ignores swings with nothing queued, so ordinary hoe use by the player is left to the game
    /// alone.
    /// </summary>
    private void OnUseTool(Farmer farmer)
    {
        if (!_config.enable)
        {
            return;
        }

        if (farmer.CurrentTool == null || farmer.CurrentTool is not Hoe)
        {
            return;
        }

        if (_actionTiles.Count == 0)
        {
            return;
        }

        DoHoe(_actionTiles);
        // Cleared after digging so the next swing does not strike these tiles again.
        _actionTiles.Clear();
    }

    /// <summary>
    /// Both hotkeys are checked independently, so one button bound to both does both.
    /// </summary>
    private void OnButtonPressed(object sender, ButtonPressedEventArgs e)
    {
        if (!Context.IsWorldReady)
        {
            return;
        }

        if (Game1.activeClickableMenu != null)
        {
            return;
        }

        if (e.Button == _config.toggleHotkey)
        {
            _config.enable = !_config.enable;
            // The localized template's {value} placeholder is replaced with the localized enabled
            // or disabled word.
            Game1.showGlobalMessage(Trs.Get("GMCM.ToggleHotkey.Press").Replace("{value}", Trs.Get(_config.enable ? "GMCM.ToggleHotkey.Enable" : "GMCM.ToggleHotkey.Disable")));
        }

        if (e.Button == _config.markNearestTileKey)
        {
            MarkNearestTiles();
        }
    }

    /// <summary>
    /// Flips the mark on every markable tile around the character tile, so marked tiles become
    /// unmarked and unmarked ones marked. A range of 1 or less uses just the character tile;
    /// otherwise GetTilesByRange gets range - 1. One sound plays if any tile flipped and another if
    /// none could.
    /// </summary>
    private void MarkNearestTiles()
    {
        Farmer farmer = Game1.player;

        if (farmer.CurrentTool == null || farmer.CurrentTool is not Hoe)
        {
            return;
        }

        GameLocation location = farmer.currentLocation;
        Vector2 center = Game1.player.GetCharterTile();

        int count = 0;
         
        var tiles = _config.MarkNearestTileRange <= 1 ? new List<Vector2> { center } : center.GetTilesByRange(_config.MarkNearestTileRange - 1);

        foreach (Vector2 tile in tiles)
        {
            if (IsTileCanMark(tile, location))
            {
                bool isMark = !_toggleTiles.Contains(tile);
                _toggleTiles.SetTile(tile, isMark);
                count++;
            }
        }

        if (count > 0)
        {
            Game1.playSound("glug");
        }
        else
        {
            Game1.playSound("cancel");
        }
    }

    /// <summary>
    /// Stamina as a percentage of maximum must be strictly above retainStamina; for example 54 of
    /// 270 gives 20, which fails when retainStamina is 20.
    /// </summary>
    private bool IsStaminaEnough()
    {
        float stamina = (Game1.player.Stamina / Game1.player.MaxStamina) * 100;
        return stamina > _config.retainStamina;
    }

    /// <summary>
    /// Selects the first toolbar hoe when there is stamina, at least 1 unit of Time.time has passed
    /// since the last switch or damage, and a candidate lies near. A switch restarts the cooldown,
    /// so another switch waits at least 1 more.
    /// </summary>
    private void AutoSwitch(bool isStaminaEnough)
    {
        if (!isStaminaEnough)
        {
            return;
        }

        if (Time.time - _startSwitchCDTime < 1)
        {
            return;
        }

        // 获取锄头
        Hoe hoe = Game1.player.GetFirstToolFormToolBar<Hoe>(out var index);

        if (hoe == null)
        {
            return;
        }

        if (TryGetTiles(GetRange(hoe), out var tiles, out var near))
        {
            Game1.player.CurrentToolIndex = index;
            _startSwitchCDTime = Time.time;
        }
    }

    /// <summary>
    /// Range 1 uses only the tile in front of the tool, larger ranges take GetTilesByRange(range -
    /// 1) around the farmer's own tile, and range 0 or less yields nothing and returns false.
    /// Duplicate tiles are skipped. near is the subset within one tile of the player, and tiles
    /// still holds farther candidates that DoHoe may strike.
    /// </summary>
    private bool TryGetTiles(int range, out List<Vector2> tiles, out List<Vector2> near)
    {
        GameLocation location = Game1.player.currentLocation;
        List<Vector2> tilesForRange = new List<Vector2>();

        tiles = new List<Vector2>();
        near = new List<Vector2>();

        Vector2 center = Game1.player.GetFarmerToolLocation();

        if (range == 1)
        {
            tilesForRange.Add(center);
        }

        if (range > 1)
        {
            tilesForRange.AddRange(Game1.player.GetFarmerTile().GetTilesByRange(range - 1));
        }

        for (int i = 0; i < tilesForRange.Count; i++)
        {
            Vector2 tile = tilesForRange[i];

            if (tiles.Contains(tile))
            {
                continue;
            }

            if (IsArtifactSpotOrSeedSpot(tile, location) || IsDirtInMine(tile, location) || IsGinger(tile, location) || _toggleTiles.Contains(tile))
            {
                tiles.Add(tile);
                if (Utility.withinRadiusOfPlayer((int)tile.X * Game1.tileSize, (int)tile.Y * Game1.tileSize, 1, Game1.player))
                {
                    near.Add(tile);
                }
            }
        }

        return near.Count > 0;
    }

    /// <summary>
    /// True only when the option is on and the tile holds an object with one of the two qualified
    /// item IDs compared below.
    /// </summary>
    private bool IsArtifactSpotOrSeedSpot(Vector2 tile, GameLocation location)
    {
        if (!_config.effectOnArtifactSpot)
        {
            return false;
        }

        if (location.Objects.TryGetValue(tile, out var obj))
        {
            if (obj.QualifiedItemId == "(O)590")
            {
                return true;
            }

            if (obj.QualifiedItemId == "(O)SeedSpot")
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when the option is on and the tile's hoe dirt carries a crop whose forage-crop ID is
    /// "2"; dirt without a crop or any other terrain feature gives false.
    /// </summary>
    private bool IsGinger(Vector2 tile, GameLocation location)
    {
        if (!_config.effectOnGinger)
        {
            return false;
        }
        if (location.terrainFeatures.TryGetValue(tile, out var term))
        {
            if (term is HoeDirt dirt)
            {
                if (dirt.crop == null)
                {
                    return false;
                }
                return dirt.crop.whichForageCrop.Value == "2";
            }
        }

        return false;
    }

    /// <summary>
    /// Mine dirt qualifies when it was not dug here yet, the option is on, the Back layer marks it
    /// Diggable, the location is a mine shaft, nothing occupies the tile and the mine area is not
    /// 77377. The dug-list check comes first, so repeated scans drop dug tiles early.
    /// </summary>
    private bool IsDirtInMine(Vector2 tile, GameLocation location)
    {
        if (_currentMapDigged.Contains(tile))
        {
            return false;
        }

        if (!_config.effectOnMineDirt)
        {
            return false;
        }

        if (location.doesTileHaveProperty((int)tile.X, (int)tile.Y, "Diggable", "Back") == null)
        {
            return false;
        }
        
        if (location is MineShaft mineShaft &&
            !location.IsTileOccupiedBy(tile, CollisionMask.All, CollisionMask.None, true) &&
           mineShaft.getMineArea() != 77377
            )
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Needs markDirt and a Diggable Back tile. Mine shafts then accept unoccupied tiles outside
    /// area 77377, and other locations accept passable tiles free of everything but characters and
    /// farmers; tiles failing those rules still qualify as spots or ginger. ToggleTiles re-checks
    /// this each tick, so turning markDirt off drops every mark.
    /// </summary>
    private bool IsTileCanMark(Vector2 tile, GameLocation location)
    {
        if (!_config.markDirt)
        {
            return false;
        }

        if (location.doesTileHaveProperty((int)tile.X, (int)tile.Y, "Diggable", "Back") == null)
        {
            return false;
        }

        // 矿井规则

        if (location is MineShaft mineShaft &&
           !location.IsTileOccupiedBy(tile, CollisionMask.All, CollisionMask.None, true))
        {
            if (mineShaft.getMineArea() != 77377)
            {
                return true;
            }
        }
        // 普通地图规则
        else if (!location.IsTileOccupiedBy(tile, CollisionMask.All ^ CollisionMask.Characters ^ CollisionMask.Farmers) &&
                 location.isTilePassable(new Location((int)tile.X, (int)tile.Y), Game1.viewport))
        {
            return true;
        }

        if (IsArtifactSpotOrSeedSpot(tile, location) || IsGinger(tile, location))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Strikes the queued tiles with the static fake hoe rather than the held one. The rest are
    /// struck in random order until the efficiency count is reached, stamina falls below
    /// retainStamina, or the list runs out.
    /// </summary>
    private void DoHoe(List<Vector2> tiles)
    {
        if (_fakeHoe == null)
        {
            _fakeHoe = new Hoe();
        }

        int count = 0;

        Vector2 center = Game1.player.GetFarmerToolLocation();

        bool divide = false;

        // The fake hoe copies the held tool's upgrade level and, through SMAPI reflection, gets
        // the player as last user before striking.
        _fakeHoe.UpgradeLevel = Game1.player.CurrentTool.UpgradeLevel;


        Hoe playerHoe = Game1.player.CurrentTool as Hoe;
        Mod.instance.Helper.Reflection.GetField<Farmer>(_fakeHoe, "lastUser").SetValue(Game1.player);

        GameLocation location = Game1.player.currentLocation;
        List<Vector2> tilesCopy = new List<Vector2>();

        for (int i = 0; i < tiles.Count; i++)
        {
            Vector2 tile = tiles[i];
            // The tool-location tile counts toward efficiency and is recorded as dug, but is not
            // struck here.
            if (tile != center)
            {
                tilesCopy.Add(tile);
            }
            else
            {
                count++;
                _currentMapDigged.Add(tile);
            }
        }

        if (count > 0)
        {
            divide = false;
        }

        while (tilesCopy.Count > 0)
        {
            if (count >= GetEfficiency(playerHoe))
            {
                return;
            }

            if (divide)
            {
                _fakeHoe.IsEfficient = true;
                divide = false;
            }
            else
            {
                _fakeHoe.IsEfficient = false;
                float stamina = (Game1.player.Stamina / Game1.player.MaxStamina) * 100;
                if (stamina < _config.retainStamina)
                {
                    return;
                }
            }

            Vector2 tile = tilesCopy.GetRandomOneAndRemove();

            // Each strike is delayed by 10 per tile still left, so with three tiles the picks get
            // delays 20, 10 and 0 and later picks land first. The lambda captures this loop's tile
            // and the location read at the start.
            DelayedAction.functionAfterDelay(() =>
            {
                _fakeHoe.DoFunction(location, (int)tile.X * Game1.tileSize, (int)tile.Y * Game1.tileSize, 1, Game1.player);
            }, tilesCopy.Count * 10);

            count++;
            // Recorded at queue time, before the delayed strike runs, so the next scan already
            // skips it.
            _currentMapDigged.Add(tile);
        }
    }
    /// <summary>
    /// Taking damage restarts the auto-switch cooldown.
    /// </summary>
    private void OnFarmerTakeDamage(EventArgsFarmerTakeDamage e)
    {
        _startSwitchCDTime = Time.time;
    }

    /// <summary>
    /// Only hits made by the local player restart the cooldown.
    /// </summary>
    private void OnEnemyTakeDamage(EventArgsMonsterDamage e)
    {
        if (e.farmer == Game1.player)
        {
            _startSwitchCDTime = Time.time;
        }
    }

    /// <summary>
    /// Location changes reset the dug list only while the mod is on and no menu is open, so a
    /// change made while disabled is noticed on the first enabled tick. DialogueEvent.Update runs
    /// only when the player can move.
    /// </summary>
    private void OnUpdateTicked(object sender, UpdateTickedEventArgs e)
    {
        if (!_config.enable)
        {
            return;
        }

        if (Game1.activeClickableMenu != null)
        {
            return;
        }

        if (Game1.player.currentLocation != _currentLocation)
        {
            _currentLocation = Game1.player.currentLocation;
            _currentMapDigged.Clear();
        }

        if (!Game1.player.CanMove)
        {
            return;
        }

        DialogueEvent.Update();
    }
}
