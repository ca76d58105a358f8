/*
 * Builds the mod's settings page in the config menu and ties each control to a field of mod.config
 * through getter and setter lambdas. The lambdas read mod.config each time they run, so when reset
 * swaps in a new config object, every later getter and setter uses that new object. Labels and
 * tooltips are passed as functions that call Trs.Get, so the text is looked up again whenever the
 * menu asks for it. Controls appear in the order of the calls, each one under the nearest section
 * title added before it.
 */
using StardewModdingAPI;

namespace TelteLor;

internal static class GMCMHandle
{
    public static void Handle(
        IGenericModConfigMenuApi api,
        Mod mod
        )
    {
        // Registration comes before every Add call, so the options below attach to this manifest's
        // page. Because titleScreenOnly is false, the page can also be opened during play.
        api.Register(
            mod: mod.ModManifest,
            reset: () => mod.config = new ModConfig(),
            save: () => mod.Helper.WriteConfig(mod.config),
            titleScreenOnly: false
            );

        api.AddSectionTitle(
            mod: mod.ModManifest,
            text: () => Trs.Get("GMCM.SectionTitle.AutoHoe")
            );
        api.AddBoolOption(
            mod: mod.ModManifest,
            getValue: () => mod.config.enable,
            setValue: value => mod.config.enable = value,
            name: () => Trs.Get("GMCM.Enable"),
            tooltip: () => Trs.Get("GMCM.Enable.Desc")
            );

        // Keybind options store a single SButton. The default of SButton.None leaves the hotkey
        // unbound.
        api.AddKeybind(
            mod: mod.ModManifest,
            getValue: () => mod.config.toggleHotkey,
            setValue: value => mod.config.toggleHotkey = value,
            name: () => Trs.Get("GMCM.ToggleHotkey"),
            tooltip: () => Trs.Get("GMCM.ToggleHotkey.Desc")
            );

        api.AddSectionTitle(
           mod: mod.ModManifest,
          text: () => Trs.Get("GMCM.SectionTitle.Detect")
           );
        api.AddBoolOption(
            mod: mod.ModManifest,
            getValue: () => mod.config.autoSwitch,
            setValue: value => mod.config.autoSwitch = value,
            name: () => Trs.Get("GMCM.AutoSwitch"),
            tooltip: () => Trs.Get("GMCM.AutoSwitch.Desc")
            );

        api.AddBoolOption(
            mod: mod.ModManifest,
            getValue: () => mod.config.markDirt,
            setValue: value => mod.config.markDirt = value,
            name: () => Trs.Get("GMCM.MarkDirt"),
            tooltip: () => Trs.Get("GMCM.MarkDirt.Desc")
            );

        api.AddBoolOption(
            mod: mod.ModManifest,
            getValue: () => mod.config.switchToolKeepMark,
            setValue: value => mod.config.switchToolKeepMark = value,
            name: () => Trs.Get("GMCM.KeepMark"),
            tooltip: () => Trs.Get("GMCM.KeepMark.Desc")
            );



        api.AddBoolOption(
            mod: mod.ModManifest,
            getValue: () => mod.config.effectOnArtifactSpot,
            setValue: value => mod.config.effectOnArtifactSpot = value,
            name: () => Trs.Get("GMCM.ArtifactSpot"),
            tooltip: () => Trs.Get("GMCM.ArtifactSpot.Desc")
            );

        api.AddBoolOption(
            mod: mod.ModManifest,
            getValue: () => mod.config.effectOnGinger,
            setValue: value => mod.config.effectOnGinger = value,
            name: () => Trs.Get("GMCM.Ginger"),
            tooltip: () => Trs.Get("GMCM.Ginger.Desc")
            );

        api.AddBoolOption(
            mod: mod.ModManifest,
            getValue: () => mod.config.effectOnMineDirt,
            setValue: value => mod.config.effectOnMineDirt = value,
            name: () => Trs.Get("GMCM.MineDirt"),
            tooltip: () => Trs.Get("GMCM.MineDirt.Desc")
            );


        // The menu limits this control to the range 0 to 99. A value typed into the config file by
        // hand is not checked by this code.
        api.AddNumberOption(
            mod: mod.ModManifest,
            getValue: () => mod.config.retainStamina,
            setValue: value => mod.config.retainStamina = value,
            name: () => Trs.Get("GMCM.RetainStamina"),
            tooltip: () => Trs.Get("GMCM.RetainStamina.Desc"),
            min: 0,
            max: 99
            );

        api.AddBoolOption(
            mod: mod.ModManifest,
            getValue: () => mod.config.staminaNotification,
            setValue: value => mod.config.staminaNotification = value,
            name: () => Trs.Get("GMCM.StaminaNotification"),
            tooltip: () => Trs.Get("GMCM.StaminaNotification.Desc")
            );


        api.AddSectionTitle(
         mod: mod.ModManifest,
        text: () => Trs.Get("GMCM.SectionTitle.Modification")
         );
        // Modification
        api.AddBoolOption(
            mod: mod.ModManifest,
            getValue: () => mod.config.useCustomRange,
            setValue: value => mod.config.useCustomRange = value,
            name: () => Trs.Get("GMCM.CustomRange"),
            tooltip: () => Trs.Get("GMCM.CustomRange.Desc")
            );
        // The range control accepts values from 1 to 4. It sits beside the useCustomRange toggle,
        // which is a separate field.
        api.AddNumberOption(
            mod: mod.ModManifest,
            getValue: () => mod.config.range,
            setValue: value => mod.config.range = value,
            name: () => Trs.Get("GMCM.Range"),
            tooltip: () => Trs.Get("GMCM.Range.Desc"),
            min: 1,
            max: 4
            );

        api.AddBoolOption(
            mod: mod.ModManifest,
            getValue: () => mod.config.useCustomEfficiency,
            setValue: value => mod.config.useCustomEfficiency = value,
            name: () => Trs.Get("GMCM.CustomEfficiency"),
            tooltip: () => Trs.Get("GMCM.CustomEfficiency.Desc")
            );
        // The efficiency control accepts values from 1 to 10 and is paired with the
        // useCustomEfficiency toggle above it.
        api.AddNumberOption(
            mod: mod.ModManifest,
            getValue: () => mod.config.efficiency,
            setValue: value => mod.config.efficiency = value,
            name: () => Trs.Get("GMCM.Efficiency"),
            tooltip: () => Trs.Get("GMCM.Efficiency.Desc"),
            min: 1,
            max: 10
            );

        api.AddSectionTitle(
      mod: mod.ModManifest,
     text: () => Trs.Get("GMCM.SectionTitle.ControllerCompatibility")
      );
        // controller Setting
        api.AddKeybind(
            mod: mod.ModManifest,
            getValue: () => mod.config.markNearestTileKey,
            setValue: value => mod.config.markNearestTileKey = value,
            name: () => Trs.Get("GMCM.MarkHotkey"),
            tooltip: () => Trs.Get("GMCM.MarkHotkey.Desc")
            );
        // This is the only option without a tooltip, so the menu shows just its name.
        api.AddNumberOption(
            mod: mod.ModManifest,
            getValue: () => mod.config.MarkNearestTileRange,
            setValue: value => mod.config.MarkNearestTileRange = value,
            name: () => Trs.Get("GMCM.MarkHotkey.Range"),
            min: 1,
            max: 10
            );
    }
}
