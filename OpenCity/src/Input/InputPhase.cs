namespace OpenCity.Input
{
    /// <summary>
    /// Phase of a pointer in the current frame; Void when nothing is held.
    /// </summary>
    public enum InputPhase
    {
        Void,
        Began,
        Moved,
        Stationary,
        Ended
    }
}
