/*
 * Installs Harmony postfixes on five game methods when constructed and turns each call into a call
 * of a public static delegate, so other code only subscribes to these fields. Postfixes run after
 * the original body, so a subscriber sees the farmer after the move, tool use, slot change or
 * damage. The delegates are shared by every instance and stay null until something subscribes;
 * each After method skips the call while they are null.
 */
using System;
using System.Reflection;
using HarmonyLib;
using StardewValley;
using StardewValley.Monsters;

namespace TelteLor;

/// <summary>
/// Patches game methods with Harmony postfixes and raises each call as a static event.
/// </summary>
internal class EventPatcher
{
    public static Action<EventArgsFarmerRun> onFarmerMove;
    public static Action<Farmer> onUseTool;
    public static Action<EventArgsToolIndexChange> onAfterToolIndexChange;
    public static Action<EventArgsMonsterDamage> onAfterMonsterDamage;
    public static Action<EventArgsFarmerTakeDamage> onAfterFarmerTakeDamage;

    private readonly Harmony _harmony;

    public EventPatcher(string id)
    {
        _harmony = new Harmony(id);
        Patch(AccessTools.Method(typeof(Farmer), nameof(Farmer.MovePosition)), nameof(AfterFarmerMove));
        Patch(AccessTools.Method(typeof(Farmer), nameof(Farmer.useTool)), nameof(AfterUseTool));
        Patch(AccessTools.PropertySetter(typeof(Farmer), nameof(Farmer.CurrentToolIndex)), nameof(AfterToolIndexChange));
        // Both takeDamage lookups name the parameter types, so AccessTools picks that exact
        // overload.
        Patch(AccessTools.Method(typeof(Monster), nameof(Monster.takeDamage), new[] { typeof(int), typeof(int), typeof(int), typeof(bool), typeof(double), typeof(Farmer) }), nameof(AfterMonsterDamage));
        Patch(AccessTools.Method(typeof(Farmer), nameof(Farmer.takeDamage), new[] { typeof(int), typeof(bool), typeof(Monster) }), nameof(AfterFarmerTakeDamage));
    }

    /// <summary>
    /// The postfix is named as a string and looked up on this class, so renaming an After method
    /// without changing its name here breaks that patch.
    /// </summary>
    private void Patch(MethodBase original, string postfix)
    {
        _harmony.Patch(original, postfix: new HarmonyMethod(typeof(EventPatcher), postfix));
    }

    /// <summary>
    /// Harmony fills __instance with the patched object, and fills a parameter such as who with the
    /// original method's argument of the same name.
    /// </summary>
    private static void AfterFarmerMove(Farmer __instance)
    {
        onFarmerMove?.Invoke(new EventArgsFarmerRun { farmer = __instance });
    }

    private static void AfterUseTool(Farmer who)
    {
        onUseTool?.Invoke(who);
    }

    /// <summary>
    /// Runs on every set, even one to the same slot.
    /// </summary>
    private static void AfterToolIndexChange(Farmer __instance)
    {
        onAfterToolIndexChange?.Invoke(new EventArgsToolIndexChange { farmer = __instance });
    }

    /// <summary>
    /// Here who is the hitter passed to Monster.takeDamage, not the monster.
    /// </summary>
    private static void AfterMonsterDamage(Farmer who)
    {
        onAfterMonsterDamage?.Invoke(new EventArgsMonsterDamage { farmer = who });
    }

    private static void AfterFarmerTakeDamage(Farmer __instance)
    {
        onAfterFarmerTakeDamage?.Invoke(new EventArgsFarmerTakeDamage { farmer = __instance });
    }
}

public class EventArgsFarmerRun
{
    public Farmer farmer;
}

public class EventArgsToolIndexChange
{
    public Farmer farmer;
}

/// <summary>
/// A monster took damage; farmer is the one who hit it.
/// </summary>
public class EventArgsMonsterDamage
{
    public Farmer farmer;
}

public class EventArgsFarmerTakeDamage
{
    public Farmer farmer;
}
