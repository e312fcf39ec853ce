namespace Utilities {

    /// <summary>
    /// A user or group found by a directory contact search.
    /// </summary>
    public class ActiveDirectoryContact {
    }
}
