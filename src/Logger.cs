namespace Utilities {
    using Level = log4net.Core.Level;
    using Interfaces;

    /// <summary>
    /// Contains the static functions for communication with low-level logger.
    /// Uses an Abstract Factory to abstract away the concrete class.
    /// </summary>
    public class Logger : UtilitiesAbstractFactory<ILogger> {

        /************************************************************************
         *  self-initialization of logger
         ************************************************************************/
        //Properties of the log. All can be set in a configuration file.
        protected static string _strLogFile;
        /// <summary>
        /// Held as configuration for the concrete logger; this class itself only stores the values.
        /// </summary>
        protected static int _intLogBackups;
        protected static int _intMaxLogLength;
        protected static int _intMaxLogSize;
        protected static Level _logLevel;

        /// <summary>
        /// Initializes the Concrete Factory
        /// </summary>
        public static void init(string pLogFile, int pLogBackups, int pMaxLogLength, int pMaxLogSize, Level logLevel) {

            _strLogFile = pLogFile;
            _intLogBackups = pLogBackups;
            _intMaxLogLength = pMaxLogLength;
            _intMaxLogSize = pMaxLogSize;
            _logLevel = logLevel;

            // Fields are set before the factory is initialized, so it can read them during init.
            ConcreteFactory.init();
        }

        /// <summary>
        /// Shut down the logger
        /// </summary>
        public static void shutDown() {
            // Forwards to the concrete logger; any flushing or closing of files happens there.
            ConcreteFactory.shutDown();
        }

        /// <summary>
        /// Dumps the log to file
        /// </summary>
        public static void dump() {
            ConcreteFactory.dump();
        }


    }
}
