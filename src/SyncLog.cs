/*
 * Gives each workspace its own log4net logger that writes only to a synclog file in a shared
 * directory. Init or Configure stores the directory and level in static fields. GetLogger then
 * rebuilds the named logger on every call, replacing its appenders with a fresh file appender
 * before returning it, so Init or Configure must run first, or the file path starts with an empty
 * directory part.
 */
namespace Utilities {
    using log4net;
    using Interfaces;
    using log4net.Core;
    using log4net.Appender;
    using log4net.Layout;
    using log4net.Repository.Hierarchy;
    using LogManager = log4net.LogManager;
    using Level = log4net.Core.Level;
    using System.IO;

    /// <summary>
    /// Contains the static functions for communication with low-synclog.
    /// Uses an Abstract Factory to abstract away the concrete class.
    /// </summary>
    public class SyncLog : UtilitiesAbstractFactory<ISyncLog> {

        private static string _logDir;
        /// <summary>
        /// A null level leaves the logger's level unset, so log4net takes it from the parent
        /// loggers.
        /// </summary>
        private static Level _logLevel;

        public static void Init(string logDir, Level logLevel = null) {
            _logDir = logDir;
            _logLevel = logLevel;
        }

        public static void Configure(string logDir, string workspaceName, Level logLevel = null) {
            _logDir = logDir;
            // Unlike Init, a null level here keeps the level stored earlier.
            if (logLevel != null) _logLevel = logLevel;
        }

        public static ILog GetLogger(string workspaceName) {
            ConfigureLogger(workspaceName);
            return LogManager.GetLogger(string.Format("SyncLog_{0}", workspaceName));
        }

        private static void ConfigureLogger(string workspaceName) {
            //configure appender with filename
            string fileName = string.Format(@"{0}{1}synclog.{2}.txt",_logDir, Path.DirectorySeparatorChar, workspaceName);
            // configure the logger
            string loggerName = string.Format("SyncLog_{0}", workspaceName); 
            FileAppender fileAppender = CreateAppender(loggerName, fileName);
            log4net.Repository.Hierarchy.Logger logger = (log4net.Repository.Hierarchy.Logger) LogManager.GetLogger(loggerName).Logger;
            // Clearing the appenders first keeps repeated GetLogger calls from stacking file
            // appenders and writing each line more than once.
            logger.RemoveAllAppenders();
            // With additivity off, events stay out of the root logger's appenders.
            logger.Additivity = false; //dont let this log go anywhere other than its own
            logger.AddAppender(fileAppender);
            logger.Level = _logLevel;
            
            // configure the root logger
            Hierarchy rootHierarchy = (Hierarchy) LogManager.GetRepository();
            rootHierarchy.Root.Additivity = false;
            rootHierarchy.Configured = true;
        }

        private static FileAppender CreateAppender(string appenderName, string logFilename) {
            // configure a normal layout for our file
            PatternLayout fileAppenderPatternLayout = new PatternLayout("%date{dd/MM/yyyy HH:mm:ss} %message%newline") {IgnoresException = true};
            // configure the FileAppender
            FileAppender fileAppender = new FileAppender {
                                                               AppendToFile = true,
                                                               ImmediateFlush = true,
                                                               Name = appenderName,
                                                               Layout = fileAppenderPatternLayout,
                                                               File = logFilename
                                                           };
            // log4net applies these options, including opening the file, only once ActivateOptions
            // runs.
            fileAppender.ActivateOptions();
            return fileAppender;
        }
    }
}
