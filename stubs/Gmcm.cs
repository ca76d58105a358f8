// Stand-in for Generic Mod Config Menu (GMCM): records the page a mod registers and lets a caller list the
// entries, set a value, save and reset, where the real mod would draw the page. It is not GMCM.
using System;
using System.Collections.Generic;
using StardewModdingAPI;

namespace GenericModConfigMenu
{
    public sealed class ConfigMenuApi
    {
        public sealed class Entry
        {
            public string Kind;
            public Func<string> Name, Tooltip;
            public Func<object> Get;
            public Action<string> Set;
            public int? Min, Max;
        }

        public readonly List<Entry> Entries = new();
        Action reset, save;

        public void Register(IManifest mod, Action reset, Action save, bool titleScreenOnly = false)
        {
            this.reset = reset;
            this.save = save;
        }

        public void AddSectionTitle(IManifest mod, Func<string> text, Func<string> tooltip = null)
            => Entries.Add(new Entry { Kind = "section", Name = text, Tooltip = tooltip });

        public void AddBoolOption(IManifest mod, Func<bool> getValue, Action<bool> setValue, Func<string> name, Func<string> tooltip = null, string fieldId = null)
            => Entries.Add(new Entry { Kind = "bool", Name = name, Tooltip = tooltip, Get = () => getValue(), Set = v => setValue(bool.Parse(v)) });

        public void AddKeybind(IManifest mod, Func<SButton> getValue, Action<SButton> setValue, Func<string> name, Func<string> tooltip = null, string fieldId = null)
            => Entries.Add(new Entry { Kind = "keybind", Name = name, Tooltip = tooltip, Get = () => getValue(), Set = v => setValue(Enum.Parse<SButton>(v, true)) });

        /// <summary>A set value is kept within min and max, as the slider does.</summary>
        public void AddNumberOption(IManifest mod, Func<int> getValue, Action<int> setValue, Func<string> name, Func<string> tooltip = null, int? min = null, int? max = null, int? interval = null, Func<int, string> formatValue = null, string fieldId = null)
            => Entries.Add(new Entry { Kind = "number", Name = name, Tooltip = tooltip, Get = () => getValue(), Set = v => setValue(Math.Clamp(int.Parse(v), min ?? int.MinValue, max ?? int.MaxValue)), Min = min, Max = max });

        public void Save() => save();

        public void Reset() => reset();
    }
}
