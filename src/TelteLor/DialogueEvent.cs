namespace TelteLor;

/// <summary>
/// Per-tick hook for dialogues, called while the player can move. This mod queues none, so there is
/// nothing to show.
/// </summary>
internal static class DialogueEvent
{
    public static void Update()
    {
    }
}
