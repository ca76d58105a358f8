using StardewModdingAPI.Events;

namespace TelteLor;

/// <summary>
/// Frame counters and a clock in seconds. The clock advances with update ticks (60 a second), so it
/// runs the same with or without drawing.
/// </summary>
internal static class Time
{
    public static int tickedFrameCount;
    public static int renderedFrameCount;
    public static float time;

    public static void Setup(IModEvents modEvents)
    {
        tickedFrameCount = 0;
        renderedFrameCount = 0;
        time = 0;
    }

    public static void TickedUpdate(object sender, UpdateTickedEventArgs e)
    {
        tickedFrameCount++;
        time += 1f / 60;
    }

    public static void RenderedWorldUpdate(object sender, RenderedWorldEventArgs e)
    {
        renderedFrameCount++;
    }
}
