/*
 * Entry point of the mod. It sets up the static helpers, reads the config, subscribes the event
 * handlers and keeps a per-save ModSave that is read from and written to a JSON file named after
 * the current save. Processing gets a delegate to GetSave instead of the object itself. That way,
 * after a new save is loaded and saveData is replaced, Processing reaches the new object.
 */
using HarmonyLib;
using StardewModdingAPI;
using StardewModdingAPI.Events;
using StardewModdingAPI.Utilities;
using StardewValley;
using StardewValley.Tools;

namespace TelteLor;

sealed class Mod : StardewModdingAPI.Mod
{

    public ModConfig config;
    ModSave saveData;
    EventPatcher patcher;
    Processing processing;
    public static Mod instance;
    // mod compatibility
    public const string GMCMUniqueId = "spacechase0.GenericModConfigMenu";
    /// <summary>
    /// Holding LeftControl and pressing F3 dumps debug information about objects and clumps.
    /// </summary>
    KeybindList debugInfoKey { get; set; } = KeybindList.Parse("LeftControl + F3");

    public override void Entry(IModHelper helper)
    {
        instance = this;

        FileUtility.Setup(helper);
        Time.Setup(helper.Events);
        // output
        Debug.onLogInvoke = (string s, LogLevel l) =>
        {
            Monitor.Log(s, l);
        };

        patcher = new EventPatcher(ModManifest.UniqueID);

        // i18n
        Trs.Setup(() => { return helper.Translation; });

        config = Helper.ReadConfig<ModConfig>();

        // event
        helper.Events.Input.ButtonPressed += OnButtonPressed;
        helper.Events.GameLoop.Saved += OnSaved;
        helper.Events.GameLoop.SaveLoaded += OnSaveLoaded;
        helper.Events.Content.LocaleChanged += Trs.OnLocalChange;

        helper.Events.Display.RenderedWorld += SpriteRenderer.OnRenderedWorld;

        helper.Events.Display.RenderedWorld += Time.RenderedWorldUpdate;
        helper.Events.GameLoop.UpdateTicked += Time.TickedUpdate;

        processing = new Processing(() => { return GetSave(); }, config);
        processing.SetupEvent(helper.Events);

        // mod compatibility
        helper.Events.GameLoop.GameLaunched += (sender, e) =>
        {
            // The config menu is only wired up when that mod is installed. Otherwise the settings
            // live only in the config file.
            if (Helper.ModRegistry.IsLoaded(GMCMUniqueId))
            {
                var api = Helper.ModRegistry.GetApi<IGenericModConfigMenuApi>(GMCMUniqueId);
                GMCMHandle.Handle(api, this);
            }
        };
    }

    void OnButtonPressed(object sender, ButtonPressedEventArgs e)
    {
        // This check returns early on the title screen, before the debug calls below can read
        // world state.
        if (!Context.IsWorldReady)
        {
            return;
        }

        if (debugInfoKey.JustPressed())
        {
            Debug.GetObjectInfo();
            Debug.GetClumpInfo();
        }
    }

    void OnSaved(object sender, SavedEventArgs e)
    {
        // Writes to "Saves/" plus the save name plus ".json", so each save keeps its own file.
        Helper.Data.WriteJsonFile(SaveFileName(), saveData);
    }

    void OnSaveLoaded(object sender, SaveLoadedEventArgs e)
    {
        var data = Helper.Data.ReadJsonFile<ModSave>(SaveFileName());
        if (data != null)
        {
            saveData = data;
        }
        else
        {
            // A save without a file starts empty, with every key at 0, and keeps nothing of the
            // save loaded before it.
            saveData = new ModSave();

        }

    }

    ModSave GetSave()
    {
        // Creates an empty record lazily in case Processing asks for it before any save has
        // loaded.
        if (saveData == null)
        {
            saveData = new ModSave();


        }
        return saveData;
    }

    string SaveFileName()
    {
        return "Saves/" + Game1.GetSaveGameName(true) + ".json";
    }
}
