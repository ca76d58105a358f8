/*
 * Keeps a set of tiles that the player marks by holding the right mouse button and dragging while
 * holding a tool of type T. Each change of cursor tile replaces the selection with the rectangle
 * from the press tile to the cursor, filtered by the condition delegate, and draws the outline.
 * Each mark is shown as an aim keyed by group name and "X,Y". Marks belong to one location and are
 * cleared when the player leaves it, or when the tool switches away from T unless keep-mark is on.
 * Tiles that stop meeting the condition are dropped each tick.
 */
using Microsoft.Xna.Framework;
using StardewModdingAPI.Events;
using StardewValley.Tools;
using System;
using System.Collections.Generic;
using TelteLor;
using StardewValley;
using System.Linq;
using EventPatcher = TelteLor.EventPatcher;
using StardewModdingAPI;

public class ToggleTiles<T> where T : Tool
{
    private string groupName;
    private GameLocation _toggleLocation;
    private Func<Vector2, GameLocation, bool> _condition;
    /// <summary>
    /// Gates drag selection only; SetTile works regardless of it.
    /// </summary>
    private Func<bool> _inputEnable;
    public Action<Vector2> onTileToggled;
    public Action<Vector2> onTileUnToggled;
    public Func<bool> _switchToolKeepMark;

    public Color markColor { get; private set; }

    /// <summary>
    /// Add and Remove check Contains first, so no tile appears twice.
    /// </summary>
    private List<Vector2> _toggleTiles = new();

    /// <summary>
    /// Last cursor tile processed during a drag; Vector2.Zero means none.
    /// </summary>
    private Vector2 _performToggleTile = Vector2.Zero;

    private bool _isRightButtonHolding = false;

    /// <summary>
    /// Corner tile fixed at the right-button press; the drag rectangle runs from here to the
    /// cursor.
    /// </summary>
    public Vector2 _startTile;

    /// <summary>
    /// Snapshot of the marks taken at press time and compared on release.
    /// </summary>
    private List<Vector2> _prevToggleTiles = new();

    public ToggleTiles(string groupName
        , Func<Vector2, GameLocation, bool> condition
        , Func<bool> inputEnable
        , Func<bool> switchToolKeepMark)
    {
        this.groupName = groupName;
        _condition = condition;
        _inputEnable = inputEnable;
        _switchToolKeepMark = switchToolKeepMark;
        markColor = Color.White;
    }

    public ToggleTiles<T> SetColor(Color color)
    {
        this.markColor = color;
        return this;
    }

    public void SetupEvent(IModEvents modEvents)
    {
        modEvents.Input.ButtonPressed += OnButtonPressed;
        modEvents.Input.ButtonReleased += OnButtonReleased;
        modEvents.Input.CursorMoved += OnCursorMoved;
        modEvents.GameLoop.UpdateTicked += OnUpdateTicked;

        EventPatcher.onAfterToolIndexChange += OnToolIndexChange;
    }

    public bool Contains(Vector2 tile)
    {
        return _toggleTiles.Contains(tile);
    }

    /// <summary>
    /// Removes every aim in the group and raises onTileUnToggled for each tile before emptying the
    /// list.
    /// </summary>
    public void Clear()
    {
        SpriteRenderer.ClearAim(groupName);

        foreach (Vector2 tile in _toggleTiles)
        {
            if (this.onTileUnToggled != null)
            {
                this.onTileUnToggled(tile);
            }
        }

        _toggleTiles.Clear();
    }

    /// <summary>
    /// Records the start tile and a snapshot, then updates at once so a click without movement
    /// selects that single tile.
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

        if (e.Button == SButton.MouseRight)
        {
            _isRightButtonHolding = true;

            Vector2 tile = StardewUtility.GetMouseTile();
            _startTile = tile;
            _prevToggleTiles.Clear();
            _prevToggleTiles.AddRange(_toggleTiles);

            UpdateToggleTile();
        }
    }

    private void OnButtonReleased(object sender, ButtonReleasedEventArgs e)
    {
        if (!Context.IsWorldReady)
        {
            return;
        }

        if (e.Button == SButton.MouseRight)
        {
            _isRightButtonHolding = false;

            // A click and release on the one tile that was the sole mark removes that mark, which
            // gives a single-click unmark. A click that did not rebuild the selection leaves it.
            if (_performToggleTile != Vector2.Zero && _toggleTiles.Count == 1 && _prevToggleTiles.Count == 1)
            {
                if (_toggleTiles[0] == _prevToggleTiles[0])
                {
                    Clear();
                }
            }

            _performToggleTile = Vector2.Zero;
        }
    }

    /// <summary>
    /// The location check runs before the condition loop, so tiles from an old location are cleared
    /// rather than tested. Decrementing i after a removal revisits the index the next tile shifted
    /// into.
    /// </summary>
    private void OnUpdateTicked(object sender, UpdateTickedEventArgs e)
    {
        if (_toggleLocation != Game1.player.currentLocation)
        {
            if (_toggleTiles.Count > 0)
            {
                Clear();
            }
        }

        for (int i = 0; i < _toggleTiles.Count; i++)
        {
            Vector2 tile = _toggleTiles[i];
            if (_condition != null && !_condition(tile, _toggleLocation))
            {
                RemoveToggleTile(tile);
                i--;
            }
        }
    }

    /// <summary>
    /// With keep-mark on, switching tools never clears; otherwise marks go when the new tool is not
    /// T.
    /// </summary>
    private void OnToolIndexChange(EventArgsToolIndexChange e)
    {
        if (_switchToolKeepMark())
        {
            return;
        }

        if (Game1.player.CurrentTool is not T)
        {
            Clear();
        }
    }

    /// <summary>
    /// Also rebinds the marks to the player's current location.
    /// </summary>
    public void SetTile(Vector2 tile, bool isMark)
    {
        this._toggleLocation = Game1.player.currentLocation;

        if (isMark)
        {
            AddToggleTile(tile);
        }
        else
        {
            RemoveToggleTile(tile);
        }
    }

    private void AddToggleTile(Vector2 tile)
    {
        if (!_toggleTiles.Contains(tile))
        {
            SpriteRenderer.SetAim(groupName, $"{tile.X},{tile.Y}", tile, this.markColor);
            _toggleTiles.Add(tile);

            if (this.onTileToggled != null)
            {
                this.onTileToggled(tile);
            }
        }
    }

    private void RemoveToggleTile(Vector2 tile)
    {
        if (_toggleTiles.Contains(tile))
        {
            SpriteRenderer.RemoveAim(groupName, $"{tile.X},{tile.Y}");
            _toggleTiles.Remove(tile);

            if (this.onTileUnToggled != null)
            {
                this.onTileUnToggled(tile);
            }
        }
    }

    public void OnCursorMoved(object sender, CursorMovedEventArgs e)
    {
        UpdateToggleTile();
    }

    /// <summary>
    /// Acts only when the cursor reaches a new tile while dragging: it clears all marks, then adds
    /// each rectangle tile that passes the condition and plays a sound if any was added. The
    /// selection is replaced, not added to, so dragging back shrinks it.
    /// </summary>
    private void UpdateToggleTile()
    {
        if (!_inputEnable())
        {
            return;
        }

        if (Game1.player.CurrentTool == null || Game1.player.CurrentTool is not T)
        {
            return;
        }

        if (!Game1.player.canMove)
        {
            return;
        }

        if (_isRightButtonHolding)
        {
            _toggleLocation = Game1.player.currentLocation;
            Vector2 tile = StardewUtility.GetMouseTile();

            if (_performToggleTile == tile)
            {
                return;
            }

            _performToggleTile = tile;

            List<Vector2> vector2s = GetRectTiles(this._startTile, tile);
            DrawOutline(this._startTile, tile);

            bool isPlaySound = false;

            Clear();
            foreach (Vector2 point in vector2s)
            {
                if (_condition != null && !_condition(point, _toggleLocation))
                {
                    continue;
                }

                AddToggleTile(point);
                isPlaySound = true;
            }

            if (isPlaySound)
            {
                Game1.playSound("glug");
            }
        }
    }

    /// <summary>
    /// Inclusive rectangle in either direction; start (5,5) to end (3,6) steps x 5, 4, 3 and y 5, 6
    /// for six tiles. Equal coordinates give a single row or column.
    /// </summary>
    private List<Vector2> GetRectTiles(Vector2 start, Vector2 end)
    {
        List<Vector2> vector2s = new();
        // 需要注意的是，因为遍历一定是对xy加1的，所以当 起始-结束 为递减时需要乘-1
        for (int i = (int)start.X; end.X > start.X ? i <= end.X : i >= end.X; i += end.X > start.X ? 1 : -1)
        {
            for (int j = (int)start.Y; end.Y > start.Y ? j <= end.Y : j >= end.Y; j += end.Y > start.Y ? 1 : -1)
            {
                vector2s.Add(new Vector2(i, j));
            }
        }

        return vector2s;
    }

    /// <summary>
    /// Clears the tiles SpriteRenderer draws, then draws only the tiles on the rectangle's edge.
    /// </summary>
    private void DrawOutline(Vector2 start, Vector2 end)
    {
        SpriteRenderer.ClearTiles();

        var vector2s = GetRectTiles(start, end);

        foreach (Vector2 point in vector2s)
        {
            if (point.X == start.X || point.X == end.X || point.Y == start.Y || point.Y == end.Y)
            {
                SpriteRenderer.DrawTile(point, 0.5f, 0.5f, 0);
            }
        }
    }
}
