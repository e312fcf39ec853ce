/*
 * Declares the operations the library leaves to the platform. Each interface is the T of a
 * UtilitiesAbstractFactory front, whose static ConcreteFactory the using program sets. The fronts
 * pass each call and its arguments straight to that implementation, as the front tests record.
 * Nothing here holds state, so any rule about call order belongs to the implementation handed in.
 */
namespace Utilities.Interfaces {
    using System.Collections.Generic;

    /// <summary>
    /// The platform implementations behind the static fronts, handed in through
    /// UtilitiesAbstractFactory.ConcreteFactory by the program that uses the library.
    /// </summary>
    public interface IActiveDirectoryContactManager {
        List<ActiveDirectoryContact> searchUsersAndGroups(string pQuery);
        List<ActiveDirectoryContact> searchUsers(string pQuery);
        /// <summary>
        /// The tests expect searchUsers("cy", true) to reach this overload with both arguments,
        /// separate from the one-argument search.
        /// </summary>
        List<ActiveDirectoryContact> searchUsers(string pQuery, bool pOnlyOne);
        List<ActiveDirectoryContact> searchGroups(string pQuery);
        List<ActiveDirectoryContact> searchGroups(string pQuery, bool pOnlyOne);
    }

    public interface ICurrentEnvironment {
        bool isPartOfActiveDirectoryDomain { get; }
    }

    public interface IFileSystem {
        long getAvailableSpace(string pPath);
        int getAvailableSpacePercentage(string pPath);
        string getDrive(string pPath);
        long getDirectorySize(string pDirectoryPath);
        void setAccessToPath(string path, string syncer, bool isReadOnly);
        void resetAccessToPath(string path);
        void exitReadOnlyDrive();
        void startReadOnlyDrive();
        void setDeleteProtection(string path, bool on);
        string GetFilePathFromResources(string file);
        string GetMountDir();
        string GetResourceFolder();
        string GetMountDir(string label);
        bool SetIcon(string iconLocation, string pathWhereTheIconIsSet);
        bool RenameDisk(string oldLabel, string newLabel);
    }

    public interface ILogger {
        /// <summary>
        /// Logger's front stores its file, backup, length, size and level settings before calling
        /// init, so an implementation can read them there.
        /// </summary>
        void init();
        void shutDown();
        void dump();
    }

    public interface ISyncLog {
    }

    /// <summary>
    /// A file system event as queued by DelayedQueueComponent.
    /// </summary>
    public interface IFilesystemEvent {
        string RelativePath { get; }
        string FullPath { get; }
    }
}
