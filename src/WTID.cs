namespace Presto
{
    /// <summary>
    /// Wizard tab indexes.
    /// </summary>
    public enum WTID { TRACKS = 0, SLIDES = 1, PROGRESS = 2, DEFAULTS = 3 }
}
