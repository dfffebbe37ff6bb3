namespace quarato.XNA.Debug
{
    /// <summary>
    /// Marks the title-safe area while laying out screens; the game keeps none.
    /// </summary>
    public class SafeAreaOverlay
    {
    }
}
