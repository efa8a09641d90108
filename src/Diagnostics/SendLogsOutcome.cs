/*
 * Three fixed-value outcomes; an unset value defaults to Canceled, which is zero.
 */
namespace BravoTra.Diagnostics;

public enum SendLogsOutcome
{
    Canceled = 0,
    Sent = 1,
    Failed = 2,
}
