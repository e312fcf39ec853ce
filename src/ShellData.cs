namespace ShellExtension.Data {

    /// <summary>
    /// The rows of ShellDataContext; each class maps to the table of the same name.
    /// </summary>
    public class Workspace {
        public string Name { get; set; }
    }

    /// <summary>
    /// A pattern with no WorkspaceID applies to every workspace and survives CleanUp.
    /// </summary>
    public class Ignore {
        public string WorkspaceID { get; set; }
        public string Pattern { get; set; }
    }

    public class PathStatus {
        public string WorkspaceID { get; set; }
        public string SyncPath { get; set; }
    }

    public class ShellSetting {
        public string Name { get; set; }
    }
}
