/*
 * Log severity codes from 0 to 6, where Unknown (0) is the enum's default value.
 */
namespace RenroLor
{
    public enum LogErrorLevel
    {
        Unknown = 0,
        Info = 1,
        DebugInfo = 2,
        Warning = 3,
        Error = 4,
        CriticalError = 5,
        DebugError = 6
    }
}
