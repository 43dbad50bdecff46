/*
 * Severity values a log entry carries, from trace entry and exit up to Critical.
 */
namespace ixvevo.OBVIZA.HEP.Logger
{
    public enum Level : uint
    {
        TraceIn = 0,
        TraceOut = 1,

        Verbose = 2,
        Information = 3,
        Warning = 4,
        Error = 5,
        Diag = 6,

        Never = 99,
        Critical = 100,
    }
}
