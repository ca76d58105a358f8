// The example start: it does the host's part, as SMAPI and the game would, and no more. It loads the mod from
// its folder through the stand-in host (stubs/), then reads commands, one a line, from standard input.
// Usage: AutoHoe.Example [--no-gmcm] [mod folder]
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using StardewModdingAPI;
using StardewStandIn;
using StardewValley;
using StardewValley.Locations;
using StardewValley.Monsters;
using StardewValley.TerrainFeatures;
using StardewValley.Tools;

// Printed by help. Every number in these commands goes through int.Parse, so a word that is not a
// whole number ends in the FormatException handler below instead of running the command.
const string Help = @"commands:
  load <name> <width> <height>      start a save on a farm of that size, the player in its middle
  put <spot|seedspot|ginger|clump> <x> <y>
  mine <area> <width> <height>      warp to a mine of that area (77377 is the quarry mine)
  hoe <slot> <level> | empty <slot> | select <slot>     toolbar slots 0-11
  stamina <value>                   of 270
  walk <up|right|down|left> <tiles> | wait <ticks>      60 ticks a second
  press <button> | release <button> | cursor <x> <y>    e.g. press MouseRight, press LeftControl
  hit | hurt                        the player hits a monster | takes damage
  gmcm | gmcm set <entry> <value> | gmcm save | gmcm reset
  save | locale <code> | map [radius] | help";

// The flag may stand anywhere. The first other argument is the mod folder and any after it are
// ignored; with none, the folder is Mods/AutoHoe beside the executable.
bool withGmcm = !args.Contains("--no-gmcm");
string folder = args.FirstOrDefault(a => a != "--no-gmcm") ?? Path.Combine(AppContext.BaseDirectory, "Mods", "AutoHoe");
// The host is built first because its constructor registers the GMCM API, which the mod may look
// up in Entry or GameLaunched. LoadMod raises both.
var host = new Host(withGmcm);
host.LoadMod(folder);
Console.WriteLine($"Mod loaded from {folder} {(withGmcm ? "with" : "without")} GMCM. Type help for the commands.");

string[] directions = { "up", "right", "down", "left" };
string line;
// Stops at end of input, so a file piped in runs as a script and the program exits after its last
// line.
while ((line = Console.ReadLine()) != null)
{
    string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (w.Length == 0)
    {
        continue;
    }
    // The echo shows which command the following output lines belong to when input is piped.
    Console.WriteLine("> " + line);
    try
    {
        Run(w);
    }
    catch (FormatException)
    {
        Console.WriteLine("bad number or value: " + line);
    }
    catch (Exception e) when (e is IndexOutOfRangeException or ArgumentException or OverflowException)
    {
        Console.WriteLine($"bad input ({e.Message}): type help");
    }
}

void Run(string[] w)
{
    int N(int i) => int.Parse(w[i]);
    // Before load the player has no location, so only commands that leave the world alone are let
    // through.
    if (!Context.IsWorldReady && w[0] is not ("load" or "gmcm" or "locale" or "help"))
    {
        Console.WriteLine("no save yet: load <name> <width> <height>");
        return;
    }
    // Read before the switch, so for load it is still the old player. The load case reads
    // Game1.player again after LoadSave has replaced it.
    var player = Game1.player;
    switch (w[0])
    {
        case "load": host.LoadSave(w[1], N(2), N(3)); Console.WriteLine($"save {w[1]} loaded, player at {Game1.player.Tile}"); break;
        case "put": Put(w[1], new Vector2(N(2), N(3))); break;
        case "mine": host.Warp(new MineShaft(N(1), N(2), N(3))); break;
        case "hoe": player.Items[N(1)] = new Hoe { UpgradeLevel = N(2) }; break;
        case "empty": player.Items[N(1)] = null; break;
        // The range is checked here because the setter accepts any value, and a slot outside 0-11
        // would later make CurrentTool index past Items.
        case "select": player.CurrentToolIndex = N(1) is var slot and >= 0 and < 12 ? slot : throw new ArgumentException("no slot " + w[1]); break;
        case "stamina": player.Stamina = N(1); break;
        // The word's index in directions is the direction number that Walk expects. Walk runs
        // tiles × 64 / 8 ticks, so "walk left 3" is 24 ticks.
        case "walk": host.Walk(Array.IndexOf(directions, w[1]) is var d and >= 0 ? d : throw new ArgumentException("no direction " + w[1]), N(2)); break;
        case "wait": host.Tick(N(1)); break;
        // Button names are matched ignoring case, so "press mouseright" works too.
        case "press": host.Press(Enum.Parse<SButton>(w[1], true)); break;
        case "release": host.Release(Enum.Parse<SButton>(w[1], true)); break;
        case "cursor": host.MoveCursor(new Vector2(N(1), N(2))); break;
        // A new monster each time, hit by the player, so the patched takeDamage reports this
        // player as the one who hit.
        case "hit": new Monster().takeDamage(10, 0, 0, false, 0, player); break;
        // Health falls by 10 and stops at 0.
        case "hurt": player.takeDamage(10, false, null); break;
        case "gmcm": Gmcm(w); break;
        case "save": host.Save(); break;
        case "locale": host.SetLocale(w[1]); break;
        // Without a radius the map is 9 by 9 tiles, radius 4 on each side of the player.
        case "map": Map(w.Length > 1 ? N(1) : 4); break;
        case "help": Console.WriteLine(Help); break;
        default: Console.WriteLine($"unknown command {w[0]}: type help"); break;
    }
}

void Put(string what, Vector2 tile)
{
    var location = Game1.player.currentLocation;
    switch (what)
    {
        // Object prefixes "(O)", so this is drawn as A on the map; seedspot becomes "(O)SeedSpot"
        // and is drawn as S.
        case "spot": location.Objects[tile] = new StardewValley.Object("590", 1); break;
        case "seedspot": location.Objects[tile] = new StardewValley.Object("SeedSpot", 1); break;
        // Hoe dirt holding a crop is what the map draws as G.
        case "ginger": location.terrainFeatures[tile] = new HoeDirt { crop = new Crop { whichForageCrop = { Value = "2" } } }; break;
        // A 2 by 2 clump with tile as its top-left corner.
        case "clump": location.resourceClumps.Add(new ResourceClump(672, 2, 2, tile)); break;
        default: throw new ArgumentException("nothing called " + what);
    }
}

void Gmcm(string[] w)
{
    var menu = host.Gmcm;
    if (menu == null)
    {
        Console.WriteLine("GMCM is not installed");
        return;
    }
    // With no subcommand, or an unknown one, the entries are listed.
    switch (w.Length > 1 ? w[1] : "list")
    {
        // The index is the one shown by the listing. Set parses the text by the entry's kind, and
        // a number is clamped to its bounds.
        case "set": menu.Entries[int.Parse(w[2])].Set(w[3]); break;
        case "save": menu.Save(); break;
        case "reset": menu.Reset(); break;
        default:
            for (int i = 0; i < menu.Entries.Count; i++)
            {
                var e = menu.Entries[i];
                string bounds = e.Min != null ? $" [{e.Min}-{e.Max}]" : "";
                // Section titles print as headers without a number but still use up an index, so
                // the numbers skip them. An entry without a tooltip prints empty parentheses.
                Console.WriteLine(e.Kind == "section" ? $"-- {e.Name()} --" : $"{i,3}. {e.Name()} = {e.Get()}{bounds}  ({e.Tooltip?.Invoke()})");
            }
            break;
    }
}

// @ player, A artifact spot, S seed spot, G ginger, # hoe dirt, C resource clump, . ground
void Map(int radius)
{
    var player = Game1.player;
    var location = player.currentLocation;
    Console.WriteLine($"{location.Name}, player at {player.Tile}, stamina {player.Stamina}/{player.MaxStamina}, tool {player.CurrentTool?.Name ?? "none"} {player.CurrentTool?.UpgradeLevel} in slot {player.CurrentToolIndex}");
    // Covers 2 × radius + 1 rows and as many columns, with the player's tile at the centre.
    for (int y = (int)player.Tile.Y - radius; y <= player.Tile.Y + radius; y++)
    {
        string row = "";
        for (int x = (int)player.Tile.X - radius; x <= player.Tile.X + radius; x++)
        {
            Vector2 tile = new(x, y);
            location.Objects.TryGetValue(tile, out var obj);
            location.terrainFeatures.TryGetValue(tile, out var feature);
            // The first match wins, so the player's @ hides whatever lies under them and an
            // artifact spot hides dirt. Tiles beyond the map edges print as spaces.
            row += tile == player.Tile ? '@'
                : obj?.QualifiedItemId == "(O)590" ? 'A'
                : obj?.QualifiedItemId == "(O)SeedSpot" ? 'S'
                : feature is HoeDirt dirt ? (dirt.crop != null ? 'G' : '#')
                : location.resourceClumps.Any(c => c.occupiesTile(x, y)) ? 'C'
                : x < 0 || y < 0 || x >= location.width || y >= location.height ? ' ' : '.';
        }
        // The row number is padded to four places, so negative y values line up with the rest.
        Console.WriteLine($"{y,4} {row}");
    }
}
