namespace CatChecker.Library.StateViewer
{
    /// <summary>
    /// Ergebnisstatus eines Tests; gleichbedeutende Namen haben denselben Wert
    /// </summary>
    public enum state
    {
        undefined = 0,
        NoState = undefined,
        na = undefined,
        _initial = undefined,
        idle = undefined,

        ok = 1,
        OK = ok,
        NORMAL = ok,
        green = ok,
        STATE_OK = ok,
        SUCCESS = ok,
        _okay = ok,
        ST_OK_GREEN = ok,

        warn = 2,
        WARNING = warn,
        MINOR = warn,
        ST_WARNING_YELLOW = warn,

        error = 3,
        ERR = error,
        ERROR = error,
        FAILED = error,
        red = error,
        STATE_ERROR = error,
        _failed = error,
        ST_ERROR_RED = error
    }
}
