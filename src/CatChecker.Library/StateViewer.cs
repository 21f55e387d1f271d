namespace CatChecker.Library.StateViewer
{
    /// <summary>
    /// Ergebnisstatus eines Tests
    /// </summary>
    public enum state
    {
        undefined = 0,
        ok = 1,
        warn = 2,
        error = 3
    }
}
