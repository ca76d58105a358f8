using StardewModdingAPI;

namespace TelteLor;

/// <summary>
/// Keeps the mod helper for file access from code that has no reference to the mod.
/// </summary>
internal static class FileUtility
{
    public static IModHelper helper;

    public static void Setup(IModHelper modHelper)
    {
        helper = modHelper;
    }
}
