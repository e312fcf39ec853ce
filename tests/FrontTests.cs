/*
 * Checks that the static fronts pass work to whatever implementation sits in their
 * ConcreteFactory, and checks the culture-driven date formats and the wildcard-to-regex
 * conversion. CallRecorder builds an implementation of any interface from a transparent proxy, so
 * one class can log the calls of every front, and each test reads the recorded calls back in
 * order. Fronts keep their implementation in a static property, so a test that sets one also
 * replaces it for every later test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Utilities.Interfaces;
using Xunit;
using Level = log4net.Core.Level;

namespace Utilities.Tests
{
    /// <summary>
    /// A handed-in implementation of T that records each call with its arguments and answers with
    /// the method's name, true, 42 or an empty object, by return type.
    /// </summary>
    internal sealed class CallRecorder<T> : RealProxy
    {
        /// <summary>
        /// Each entry is the method name with its arguments joined by commas as ToString gives
        /// them, such as setAccessToPath(/p,syncer,True).
        /// </summary>
        public readonly List<string> Calls = new List<string>();

        public CallRecorder() : base(typeof(T)) { }

        public T Implementation => (T)GetTransparentProxy();

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            Calls.Add(call.MethodName + "(" + string.Join(",", call.Args) + ")");
            Type type = ((MethodInfo)call.MethodBase).ReturnType;
            // Return values depend on the return type. Void gets null, a string gets the method's
            // own name, and bool gets true. Other value types get 42 converted, so a long becomes
            // 42L. Reference types get a new instance from their parameterless constructor, such
            // as an empty list for the contact searches.
            object result = type == typeof(void) ? null
                : type == typeof(string) ? call.MethodName
                : type == typeof(bool) ? true
                : type.IsValueType ? Convert.ChangeType(42, type)
                : Activator.CreateInstance(type);
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }

    public class FrontTests
    {
        private sealed class Domain : ICurrentEnvironment
        {
            public bool isPartOfActiveDirectoryDomain => true;
        }

        [Fact]
        public void CurrentEnvironmentTellsLinuxAndAsksTheHandedInEnvironmentForTheDomain()
        {
            Assert.Equal(OSPlatform.Linux, CurrentEnvironment.Platform);
            Assert.Equal(OperatingSystem.Linux, CurrentEnvironment.CurrentOperatingSystem);
            // On this platform the framework list is expected to hold the detection error text
            // rather than a list.
            Assert.StartsWith("Error occurred while detecting frameworks: ", CurrentEnvironment.InstalledDotNetFrameWorks);

            // The domain answer comes from the handed-in environment, which here is always true.
            CurrentEnvironment.ConcreteFactory = new Domain();
            Assert.True(CurrentEnvironment.isPartOfActiveDirectoryDomain);
        }

        [Fact]
        public void DateTimeFormatterFollowsTheCurrentCulture()
        {
            CultureInfo saved = CultureInfo.CurrentCulture;
            // A clone of the invariant culture is writable, so its patterns can be set to unusual
            // values that make each result easy to trace.
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.DateTimeFormat.ShortDatePattern = "d|M|yyyy";
            culture.DateTimeFormat.ShortTimePattern = "H.m";
            culture.DateTimeFormat.LongTimePattern = "H.m.s";
            Thread.CurrentThread.CurrentCulture = culture;
            try
            {
                // The combined format is the short date pattern, a space, then the short time
                // pattern: 'd|M|yyyy' + ' ' + 'H.m'.
                Assert.Equal("d|M|yyyy H.m", DateTimeFormatter.GetShortDateTimeFormatFromCurrentWindowsUser());
                Assert.Equal("d|M|yyyy", DateTimeFormatter.GetShortDateFormatFromCurrentWindowsUser());
                Assert.Equal("d|M|yyyy H.m.s", DateTimeFormatter.GetShortDateLongTimeFormatFromCurrentWindowsUser());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void WildcardMatchesWholeNamesWithStarAndQuestionMark()
        {
            // The pattern must match the whole name. The * may cover any text, including '/' or
            // nothing, and ? matches exactly one character. The '.' is literal, so 'notes.tt' has
            // no character for ? and 'notesxtxt' lacks the dot.
            var wildcard = new Wildcard("*.t?t");
            Assert.True(wildcard.IsMatch("dir/notes.txt"));
            Assert.True(wildcard.IsMatch(".tat"));
            Assert.False(wildcard.IsMatch("notes.txt.bak"));
            Assert.False(wildcard.IsMatch("notes.tt"));
            Assert.False(wildcard.IsMatch("notesxtxt"));
        }

        [Fact]
        public void WildcardEscapesRegexCharactersAndKeepsBackslashLiteralOnUnix()
        {
            // Each regex metacharacter is escaped except ']', which needs no escape outside a
            // character class, and the result is anchored with ^ and $.
            Assert.Equal(@"^a\+b\(1\)\[x]\$\^$", Wildcard.WildcardToRegex("a+b(1)[x]$^"));
            Assert.True(new Wildcard("a+b(1)").IsMatch("a+b(1)"));
            Assert.False(new Wildcard("a+b").IsMatch("aab"));

            // The backslash is escaped as a literal character, so on Unix 'dir\*' matches only
            // names that contain a real backslash.
            Assert.Equal(@"^dir\\.*$", Wildcard.WildcardToRegex(@"dir\*"));
            Assert.True(new Wildcard(@"dir\*").IsMatch(@"dir\file"));
            Assert.False(new Wildcard(@"dir\*").IsMatch("dir/file"));
        }

        /// <summary>
        /// Derives from Logger to read the settings fields it stores, and records each call with
        /// them, so the test sees what the front held when init ran.
        /// </summary>
        private sealed class SettingsLogger : Logger, ILogger
        {
            public readonly List<string> Calls = new List<string>();

            public void init() => Calls.Add($"init {_strLogFile} {_intLogBackups} {_intMaxLogLength} {_intMaxLogSize} {_logLevel}");

            public void shutDown() => Calls.Add("shutDown");

            public void dump() => Calls.Add("dump");
        }

        [Fact]
        public void LoggerStoresTheSettingsBeforeTheHandedInLoggerStarts()
        {
            var logger = new SettingsLogger();
            Logger.ConcreteFactory = logger;

            Logger.init("app.log", 3, 200, 1024, Level.Warn);
            Logger.dump();
            Logger.shutDown();

            // Level.Warn prints as WARN, and dump and shutDown are expected to pass through in
            // call order.
            Assert.Equal(new[] { "init app.log 3 200 1024 WARN", "dump", "shutDown" }, logger.Calls);
        }

        [Fact]
        public void FileSystemPassesEveryCallToTheHandedInFileSystem()
        {
            var recorder = new CallRecorder<IFileSystem>();
            FileSystem.ConcreteFactory = recorder.Implementation;

            Assert.Equal(42L, FileSystem.getAvailableSpace("/p"));
            Assert.Equal(42, FileSystem.getAvailableSpacePercentage("/p"));
            Assert.Equal("getDrive", FileSystem.getDrive("/p"));
            Assert.Equal(42L, FileSystem.getDirectorySize("/d"));
            FileSystem.setAccessToPath("/p", "syncer", true);
            FileSystem.resetAccessToPath("/p");
            FileSystem.exitReadOnlyDriver();
            FileSystem.startReadOnlyDrive();
            FileSystem.setDeleteProtection("/p", false);
            Assert.Equal("GetFilePathFromResources", FileSystem.GetFilePathFromResources("icon.ico"));
            Assert.Equal("GetMountDir", FileSystem.GetMountDir());
            Assert.Equal("GetResourceFolder", FileSystem.GetResourceFolder());
            Assert.Equal("GetMountDir", FileSystem.GetMountDir("label"));
            Assert.True(FileSystem.SetIcon("icon.ico", "/p"));
            Assert.True(FileSystem.RenameDisk("old", "new"));

            Assert.Equal(new[]
            {
                "getAvailableSpace(/p)", "getAvailableSpacePercentage(/p)", "getDrive(/p)", "getDirectorySize(/d)",
                "setAccessToPath(/p,syncer,True)", "resetAccessToPath(/p)", "exitReadOnlyDrive()", "startReadOnlyDrive()",
                "setDeleteProtection(/p,False)", "GetFilePathFromResources(icon.ico)", "GetMountDir()", "GetResourceFolder()",
                "GetMountDir(label)", "SetIcon(icon.ico,/p)", "RenameDisk(old,new)"
            }, recorder.Calls);
        }

        [Fact]
        public void ContactSearchesReachTheHandedInManagerWithTheirArguments()
        {
            var recorder = new CallRecorder<IActiveDirectoryContactManager>();
            ActiveDirectoryContactManager.ConcreteFactory = recorder.Implementation;

            // Not null because CallRecorder answers a list type with a new empty list.
            Assert.NotNull(ActiveDirectoryContactManager.searchUsersAndGroups("ann"));
            ActiveDirectoryContactManager.searchUsers("bob");
            ActiveDirectoryContactManager.searchUsers("cy", true);
            ActiveDirectoryContactManager.searchGroups("devs");
            ActiveDirectoryContactManager.searchGroups("ops", false);

            Assert.Equal(new[]
            {
                "searchUsersAndGroups(ann)", "searchUsers(bob)", "searchUsers(cy,True)", "searchGroups(devs)", "searchGroups(ops,False)"
            }, recorder.Calls);
        }
    }
}
