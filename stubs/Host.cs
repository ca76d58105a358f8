// Stand-in for the SMAPI host loop: loads a mod folder as SMAPI does (manifest.json, EntryDll, the Mod
// subclass, its helper, Entry, GameLaunched) and drives the game stand-in: saves, ticks, input, warps and
// locale. Sounds, messages and log lines go to Output. There is no renderer: RenderedWorld is never raised.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GenericModConfigMenu;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using StardewModdingAPI;
using StardewModdingAPI.Events;
using StardewValley;

namespace StardewStandIn
{
    public sealed class Host : IModEvents, IGameLoopEvents, IInputEvents, IContentEvents, IDisplayEvents
    {
        public const string GmcmId = "spacechase0.GenericModConfigMenu";
        public static Action<string> Output = Console.WriteLine;
        internal static readonly HashSet<SButton> Down = new(), JustPressed = new();
        internal static readonly JsonSerializerSettings Json = new() { Formatting = Formatting.Indented, Converters = { new StringEnumConverter() } };

        /// <summary>The APIs of the other installed mods, by unique ID.</summary>
        internal readonly Dictionary<string, object> Apis = new();
        internal string Locale = "";
        public ConfigMenuApi Gmcm { get; }

        public event EventHandler<GameLaunchedEventArgs> GameLaunched;
        public event EventHandler<SaveLoadedEventArgs> SaveLoaded;
        public event EventHandler<SavedEventArgs> Saved;
        public event EventHandler<UpdateTickedEventArgs> UpdateTicked;
        public event EventHandler<ButtonPressedEventArgs> ButtonPressed;
        public event EventHandler<ButtonReleasedEventArgs> ButtonReleased;
        public event EventHandler<CursorMovedEventArgs> CursorMoved;
        public event EventHandler<LocaleChangedEventArgs> LocaleChanged;
#pragma warning disable CS0067 // no renderer
        public event EventHandler<RenderedWorldEventArgs> RenderedWorld;
#pragma warning restore CS0067
        public IGameLoopEvents GameLoop => this;
        public IInputEvents Input => this;
        public IContentEvents Content => this;
        public IDisplayEvents Display => this;

        public Host(bool withGmcm)
        {
            if (withGmcm)
            {
                Apis[GmcmId] = Gmcm = new ConfigMenuApi();
            }
        }

        public Mod LoadMod(string folder)
        {
            var manifest = JsonConvert.DeserializeObject<ManifestFile>(File.ReadAllText(Path.Combine(folder, "manifest.json")));
            Assembly assembly = Assembly.LoadFrom(Path.Combine(Path.GetFullPath(folder), manifest.EntryDll));
            var mod = (Mod)Activator.CreateInstance(assembly.GetTypes().Single(t => t.IsSubclassOf(typeof(Mod))), true);
            mod.ModManifest = manifest;
            mod.Monitor = new Monitor(manifest.Name);
            mod.Helper = new ModHelper(this, folder);
            mod.Entry(mod.Helper);
            // GameLaunched follows this one mod's Entry at once; SMAPI raises it after every mod's
            // Entry has run.
            GameLaunched?.Invoke(null, new());
            return mod;
        }

        /// <summary>Starts a save on a new farm with a new player in its middle.</summary>
        public void LoadSave(string name, int width, int height)
        {
            Game1.player = new Farmer { Name = name };
            Warp(new GameLocation("Farm", width, height));
            Context.IsWorldReady = true;
            SaveLoaded?.Invoke(null, new());
        }

        /// <summary>The game warps within an update, so that update's UpdateTicked comes before the next move.</summary>
        public void Warp(GameLocation location)
        {
            Game1.player.currentLocation = location;
            Game1.player.Position = new Vector2(location.width / 2, location.height / 2) * 64;
            UpdateTicked?.Invoke(null, new());
        }

        /// <summary>Each tick (about 16 ms) runs the due delayed actions, moves a walking player and raises UpdateTicked.</summary>
        public void Tick(int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                // Delayed actions advance 16 ms a tick, so 60 ticks count 960 ms, where the game's
                // 60 ticks make a full second.
                DelayedAction.Update(16);
                if (Game1.player.movementDirections.Count > 0)
                {
                    Game1.player.MovePosition(new GameTime(), Game1.viewport, Game1.player.currentLocation);
                }
                UpdateTicked?.Invoke(null, new());
            }
        }

        /// <summary>Walks whole tiles: 0 up, 1 right, 2 down, 3 left.</summary>
        public void Walk(int direction, int tiles)
        {
            Game1.player.FacingDirection = direction;
            Game1.player.movementDirections.Add(direction);
            Tick(tiles * 64 / Farmer.WalkSpeed);
            Game1.player.movementDirections.Clear();
        }

        public void Press(SButton button)
        {
            Down.Add(button);
            JustPressed.Add(button);
            ButtonPressed?.Invoke(null, new() { Button = button });
            // JustPressed holds only while the ButtonPressed handlers run, whereas in SMAPI a
            // press counts as just pressed for the whole tick.
            JustPressed.Clear();
        }

        public void Release(SButton button)
        {
            Down.Remove(button);
            ButtonReleased?.Invoke(null, new() { Button = button });
        }

        public void MoveCursor(Vector2 tile)
        {
            Game1.currentCursorTile = tile;
            CursorMoved?.Invoke(null, new());
        }

        public void Save() => Saved?.Invoke(null, new());

        public void SetLocale(string locale)
        {
            Locale = locale;
            LocaleChanged?.Invoke(null, new());
        }
    }

    sealed class ManifestFile : IManifest
    {
        public string Name { get; set; }
        public string UniqueID { get; set; }
        public string EntryDll { get; set; }
    }

    sealed class Monitor : IMonitor
    {
        readonly string name;
        public Monitor(string name) => this.name = name;
        public void Log(string message, LogLevel level = LogLevel.Trace) => Host.Output($"[{name}] {level.ToString().ToUpper()} {message}");
    }

    /// <summary>One mod's helper. Paths are under its folder; translations come from i18n/&lt;locale&gt;.json, then i18n/default.json.</summary>
    sealed class ModHelper : IModHelper, IDataHelper, ITranslationHelper, IModRegistry, IReflectionHelper
    {
        readonly Host host;
        readonly string folder;

        public ModHelper(Host host, string folder)
        {
            this.host = host;
            this.folder = folder;
        }

        public IModEvents Events => host;
        public IDataHelper Data => this;
        public ITranslationHelper Translation => this;
        public IModRegistry ModRegistry => this;
        public IReflectionHelper Reflection => this;
        public string Locale => host.Locale;

        public TConfig ReadConfig<TConfig>() where TConfig : class, new()
        {
            TConfig config = ReadJsonFile<TConfig>("config.json") ?? new TConfig();
            WriteConfig(config);
            return config;
        }

        public void WriteConfig<TConfig>(TConfig config) where TConfig : class, new() => WriteJsonFile("config.json", config);

        public TModel ReadJsonFile<TModel>(string path) where TModel : class
        {
            string file = Path.Combine(folder, path);
            return File.Exists(file) ? JsonConvert.DeserializeObject<TModel>(File.ReadAllText(file), Host.Json) : null;
        }

        public void WriteJsonFile<TModel>(string path, TModel data) where TModel : class
        {
            string file = Path.Combine(folder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonConvert.SerializeObject(data, Host.Json));
        }

        public Translation Get(string key)
        {
            string text = null;
            // Reads the JSON files again on every call, where SMAPI loads them with the mod.
            foreach (string locale in new[] { Locale, "default" })
            {
                if (text == null && ReadJsonFile<Dictionary<string, string>>($"i18n/{locale}.json") is { } texts)
                {
                    texts.TryGetValue(key, out text);
                }
            }
            return new Translation(key, text);
        }

        public bool IsLoaded(string uniqueID) => host.Apis.ContainsKey(uniqueID);

        /// <summary>Hands the installed mod's API out as the caller's own interface type.</summary>
        public TInterface GetApi<TInterface>(string uniqueID) where TInterface : class
        {
            if (!host.Apis.TryGetValue(uniqueID, out object api))
            {
                return null;
            }
            TInterface proxy = DispatchProxy.Create<TInterface, ApiProxy>();
            ((ApiProxy)(object)proxy).Target = api;
            return proxy;
        }

        public IReflectedField<TValue> GetField<TValue>(object obj, string name, bool required = true)
        {
            for (Type type = obj.GetType(); type != null; type = type.BaseType)
            {
                if (type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is { } field)
                {
                    return new ReflectedField<TValue>(obj, field);
                }
            }
            return required ? throw new InvalidOperationException($"No field {name} on {obj.GetType()}.") : null;
        }
    }

    sealed class ReflectedField<TValue> : IReflectedField<TValue>
    {
        readonly object obj;
        readonly FieldInfo field;

        public ReflectedField(object obj, FieldInfo field)
        {
            this.obj = obj;
            this.field = field;
        }

        public TValue GetValue() => (TValue)field.GetValue(obj);
        public void SetValue(TValue value) => field.SetValue(obj, value);
    }

    /// <summary>Calls the method of the same name on the target.</summary>
    public class ApiProxy : DispatchProxy
    {
        internal object Target;

        /// <summary>
        /// Matches the target method by name alone, so an overloaded name throws
        /// AmbiguousMatchException. SMAPI's proxies map each method by its full signature.
        /// </summary>
        protected override object Invoke(MethodInfo targetMethod, object[] args) => Target.GetType().GetMethod(targetMethod.Name).Invoke(Target, args);
    }
}
