/*
 * Four prompt modes with fixed numbers; an unset value defaults to Crash.
 */
namespace BravoTra.Diagnostics;

public enum CrashPromptMode
{
    Crash = 0,
    Pending = 1,
    SendLogs = 2,
    CrashAlreadySent = 3,
}
