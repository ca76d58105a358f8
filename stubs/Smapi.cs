// Stand-in for SMAPI (StardewModdingAPI): a plain replacement of the members this mod calls, not SMAPI itself.
// The host loop in Host.cs implements the helper and raises the events.
using System;
using Microsoft.Xna.Framework.Graphics;
using StardewModdingAPI.Events;
using StardewStandIn;

namespace StardewModdingAPI
{
    public abstract class Mod
    {
        public IModHelper Helper { get; internal set; }
        public IMonitor Monitor { get; internal set; }
        public IManifest ModManifest { get; internal set; }
        public abstract void Entry(IModHelper helper);
    }

    public interface IModHelper
    {
        IModEvents Events { get; }
        IDataHelper Data { get; }
        ITranslationHelper Translation { get; }
        IModRegistry ModRegistry { get; }
        IReflectionHelper Reflection { get; }
        TConfig ReadConfig<TConfig>() where TConfig : class, new();
        void WriteConfig<TConfig>(TConfig config) where TConfig : class, new();
    }

    public interface IDataHelper
    {
        TModel ReadJsonFile<TModel>(string path) where TModel : class;
        void WriteJsonFile<TModel>(string path, TModel data) where TModel : class;
    }

    public interface ITranslationHelper
    {
        string Locale { get; }
        Translation Get(string key);
    }

    public sealed class Translation
    {
        readonly string key, text;
        internal Translation(string key, string text) { this.key = key; this.text = text; }
        public override string ToString() => text ?? $"(no translation:{key})";
        public static implicit operator string(Translation translation) => translation.ToString();
    }

    public interface IModRegistry
    {
        bool IsLoaded(string uniqueID);
        TInterface GetApi<TInterface>(string uniqueID) where TInterface : class;
    }

    public interface IManifest
    {
        string Name { get; }
        string UniqueID { get; }
        string EntryDll { get; }
    }

    public interface IReflectionHelper
    {
        IReflectedField<TValue> GetField<TValue>(object obj, string name, bool required = true);
    }

    public interface IReflectedField<TValue>
    {
        TValue GetValue();
        void SetValue(TValue value);
    }

    public interface IMonitor
    {
        void Log(string message, LogLevel level = LogLevel.Trace);
    }

    public enum LogLevel { Trace, Debug, Info, Warn, Error, Alert }

    /// <summary>
    /// Holds only the buttons listed here, numbered in order from zero; SMAPI's SButton has many
    /// more, with keyboard keys numbered as in XNA's Keys.
    /// </summary>
    public enum SButton
    {
        None, MouseLeft, MouseRight, LeftControl, LeftShift, F1, F2, F3, F4, F5, F6,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        ControllerA, ControllerB, ControllerX, ControllerY
    }

    public static class Context
    {
        public static bool IsWorldReady { get; internal set; }
    }
}

namespace StardewModdingAPI.Utilities
{
    using System.Linq;

    public sealed class KeybindList
    {
        SButton[][] keybinds;

        /// <summary>Reads "A + B, C": comma-separated alternatives, each a '+' combination.</summary>
        public static KeybindList Parse(string input) => new()
        {
            keybinds = input.Split(',').Select(k => k.Split('+').Select(b => Enum.Parse<SButton>(b.Trim())).ToArray()).ToArray()
        };

        /// <summary>All buttons of a combination are held and one of them was pressed in this tick.</summary>
        public bool JustPressed() => keybinds.Any(k => k.All(Host.Down.Contains) && k.Any(Host.JustPressed.Contains));
    }
}

namespace StardewModdingAPI.Events
{
    public interface IModEvents
    {
        IGameLoopEvents GameLoop { get; }
        IInputEvents Input { get; }
        IContentEvents Content { get; }
        IDisplayEvents Display { get; }
    }

    public interface IGameLoopEvents
    {
        event EventHandler<GameLaunchedEventArgs> GameLaunched;
        event EventHandler<SaveLoadedEventArgs> SaveLoaded;
        event EventHandler<SavedEventArgs> Saved;
        event EventHandler<UpdateTickedEventArgs> UpdateTicked;
    }

    public interface IInputEvents
    {
        event EventHandler<ButtonPressedEventArgs> ButtonPressed;
        event EventHandler<ButtonReleasedEventArgs> ButtonReleased;
        event EventHandler<CursorMovedEventArgs> CursorMoved;
    }

    public interface IContentEvents
    {
        event EventHandler<LocaleChangedEventArgs> LocaleChanged;
    }

    public interface IDisplayEvents
    {
        event EventHandler<RenderedWorldEventArgs> RenderedWorld;
    }

    public class GameLaunchedEventArgs : EventArgs { }
    public class SaveLoadedEventArgs : EventArgs { }
    public class SavedEventArgs : EventArgs { }
    public class UpdateTickedEventArgs : EventArgs { }
    public class CursorMovedEventArgs : EventArgs { }
    public class LocaleChangedEventArgs : EventArgs { }

    public class ButtonPressedEventArgs : EventArgs
    {
        public SButton Button { get; init; }
    }

    public class ButtonReleasedEventArgs : EventArgs
    {
        public SButton Button { get; init; }
    }

    public class RenderedWorldEventArgs : EventArgs
    {
        public SpriteBatch SpriteBatch { get; init; }
    }
}
