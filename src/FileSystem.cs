/*
 * Exposes file-system and drive operations as static methods: space and size queries, path access
 * and delete protection, starting and exiting a read-only drive, resource and mount folder lookup,
 * icons and disk renaming. Each method passes its arguments unchanged to a ConcreteFactory method,
 * inherited from UtilitiesAbstractFactory, and returns that method's result where it has one, so
 * all behavior lives in that factory object.
 */
namespace Utilities {
    using Interfaces;

    public class FileSystem : UtilitiesAbstractFactory<IFileSystem> {

        public static long getAvailableSpace(string pPath) {
            return ConcreteFactory.getAvailableSpace(pPath);
        }

        /// <summary>
        /// The percentage comes back as an int, so callers only ever see whole numbers.
        /// </summary>
        public static int getAvailableSpacePercentage(string pPath) {
            return ConcreteFactory.getAvailableSpacePercentage(pPath);
        }

        public static string getDrive(string pPath) {
            return ConcreteFactory.getDrive(pPath);
        }

        public static long getDirectorySize(string pDirectoryPath) {
            return ConcreteFactory.getDirectorySize(pDirectoryPath);
        }

        public static void setAccessToPath(string path, string syncer, bool isReadOnly) {
            ConcreteFactory.setAccessToPath(path, syncer, isReadOnly);
        }

        public static void resetAccessToPath(string path) {
            ConcreteFactory.resetAccessToPath(path);
        }

        /// <summary>
        /// Forwards to ConcreteFactory.exitReadOnlyDrive, the counterpart of startReadOnlyDrive
        /// below.
        /// </summary>
        public static void exitReadOnlyDriver() {
            ConcreteFactory.exitReadOnlyDrive();
        }

        public static void startReadOnlyDrive() {
            ConcreteFactory.startReadOnlyDrive();
        }

        public static void setDeleteProtection(string path, bool on) {
            ConcreteFactory.setDeleteProtection(path, on);
        }

        public static string GetFilePathFromResources(string file) {
            return ConcreteFactory.GetFilePathFromResources(file);
        }

        public static string GetMountDir() {
            return ConcreteFactory.GetMountDir();
        }

        public static string GetResourceFolder() {
            return ConcreteFactory.GetResourceFolder();
        }

        /// <summary>
        /// Overload of GetMountDir that takes a disk label and passes it through as given; the
        /// parameterless form above takes no label.
        /// </summary>
        public static string GetMountDir(string label) {
            return ConcreteFactory.GetMountDir(label);
        }

        public static bool SetIcon(string iconLocation, string pathWhereTheIconIsSet) {
            return ConcreteFactory.SetIcon(iconLocation, pathWhereTheIconIsSet);
        }

        public static bool RenameDisk(string oldLabel, string newLabel) {
            return ConcreteFactory.RenameDisk(oldLabel, newLabel);
        }
    }
}
