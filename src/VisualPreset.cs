namespace LumaLab
{
    /// <summary>
    /// Core stores the preset as an int in 0..2 and casts it to this.
    /// </summary>
    internal enum VisualPreset
    {
        Performance = 0,
        Realism = 1,
        Cinematic = 2
    }
}
