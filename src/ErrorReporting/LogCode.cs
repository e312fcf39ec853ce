namespace Utilities.ErrorReporting
{
    /// <summary>
    /// Codes of the reports sent to the remote log; the report carries both the name and the number.
    /// </summary>
    public enum LogCode
    {
        EX_InvocationException,
        FSW_FSWTIMER
    }
}
