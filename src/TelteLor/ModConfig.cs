/*
 * Holds the mod's default settings. The field names serve as the keys in the config file. The
 * fields are public, so the settings-menu lambdas and Helper.ReadConfig can set them directly.
 */
using StardewModdingAPI;
using System.Diagnostics.CodeAnalysis;
namespace TelteLor;
[SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility", Justification = "Reviewed.")]
public sealed class ModConfig
{
   
    public bool enable = true;
  
    public bool autoSwitch = false;

    public bool useCustomRange = false;
 
    public int range = 2;
    public bool markDirt = true;
    public bool switchToolKeepMark = false;

    public bool effectOnArtifactSpot = true;
    public bool effectOnGinger = true;
    public bool effectOnMineDirt = false;
    public bool useCustomEfficiency = false;
    public int efficiency = 1;
    public int retainStamina = 10;
    public bool staminaNotification = true;

    // controller compatibility
    public SButton toggleHotkey = SButton.None;
    public SButton markNearestTileKey = SButton.None;
    public int MarkNearestTileRange = 2;
}
