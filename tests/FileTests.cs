/*
 * Exercises the file-side helpers against a private temporary directory: SyncLog writes one
 * timestamped file per workspace, Tail follows a growing or shrinking file and raises its new
 * text, and DelayedQueueComponent gathers file events into batches. xUnit builds a new instance
 * for every test, so each test gets its own directory, which Dispose removes. Timing tests poll in
 * bounded loops where they can.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Utilities.Delay;
using Utilities.Interfaces;
using Utilities.IO;
using Xunit;
using Level = log4net.Core.Level;

namespace Utilities.Tests
{
    public class FileTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "utilities-tests-" + Guid.NewGuid().ToString("N"));

        public FileTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Closes the sync logs' files first: Mono would take a new file that reuses such a
            // deleted file's inode for one still open.
            log4net.LogManager.Shutdown();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Reads a file that a log appender may still hold open.
        /// </summary>
        private static string[] ReadLines(string path)
        {
            // FileShare.ReadWrite is needed because a writer may still hold the file open; without
            // it the open could fail.
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        [Fact]
        public void SyncLogWritesEachWorkspaceToItsOwnFileInThePattern()
        {
            SyncLog.Init(_dir, Level.Info);
            SyncLog.GetLogger("alpha").Info("first");
            SyncLog.GetLogger("beta").Info("other workspace");
            SyncLog.GetLogger("alpha").Info("second");

            // Each logger name becomes its own file, synclog.<name>.txt, and nothing else is
            // created, as the count of two files checks.
            string[] alpha = ReadLines(Path.Combine(_dir, "synclog.alpha.txt"));
            Assert.Equal(2, alpha.Length);
            Assert.Matches(@"^\d\d/\d\d/\d{4} \d\d:\d\d:\d\d first$", alpha[0]);
            Assert.EndsWith(" second", alpha[1]);
            // Every line starts with a 20-character stamp: 'dd/dd/dddd dd:dd:dd' is 19 characters,
            // plus a space, so Substring(20) leaves the message.
            Assert.Equal(new[] { "other workspace" }, ReadLines(Path.Combine(_dir, "synclog.beta.txt")).Select(l => l.Substring(20)));
            Assert.Equal(2, Directory.GetFiles(_dir).Length);
        }

        [Fact]
        public void SyncLogConfigureWithoutALevelKeepsTheLevelSetBefore()
        {
            SyncLog.Init(_dir, Level.Warn);
            // Configure gets no level, so the gamma logger must keep the Warn set by Init and drop
            // the Info line.
            SyncLog.Configure(_dir, "gamma");
            var log = SyncLog.GetLogger("gamma");
            log.Info("hidden");
            log.Warn("shown");

            Assert.Equal(new[] { "shown" }, ReadLines(Path.Combine(_dir, "synclog.gamma.txt")).Select(l => l.Substring(20)));
        }

        private static string WaitFor(List<string> seen, int count)
        {
            // Polls up to 100 times 50 ms, five seconds in all, and returns whatever has arrived
            // even if it is fewer than count, so the assert shows the difference.
            for (int i = 0; i < 100 && seen.Count < count; i++)
            {
                Thread.Sleep(50);
            }
            lock (seen)
            {
                return string.Concat(seen);
            }
        }

        [Fact]
        public void TailCreatesAMissingFilePassesOnAppendedTextAndStopsRaising()
        {
            string path = Path.Combine(_dir, "follow.log");
            var seen = new List<string>();
            var tail = new Tail(path);
            tail.tail += (s, e) => { lock (seen) seen.Add(e.Tail); };

            // run is expected to create the missing file, then raise each appended piece once as
            // its own event.
            tail.run();
            Assert.True(File.Exists(path));
            File.AppendAllText(path, "line one\n");
            Assert.Equal("line one\n", WaitFor(seen, 1));
            File.AppendAllText(path, "line two\n");
            Assert.Equal("line one\nline two\n", WaitFor(seen, 2));

            tail.stop();
            File.AppendAllText(path, "after stop\n");
            Thread.Sleep(1600);
            Assert.Equal(2, seen.Count);
        }

        [Fact]
        public void TailStartsAtTheLast1024BytesAndStartsOverWhenTheFileShrinks()
        {
            string path = Path.Combine(_dir, "long.log");
            // The file holds 3024 bytes: 2000 'a' then 1024 'b'. Only the 'b' block lies in the
            // last 1024 bytes, which the first event must carry.
            File.WriteAllText(path, new string('a', 2000) + new string('b', 1024));
            var seen = new List<string>();
            var tail = new Tail(path);
            tail.tail += (s, e) => { lock (seen) seen.Add(e.Tail); };

            tail.run();
            Assert.Equal(new string('b', 1024), WaitFor(seen, 1));

            // Rewriting to 6 bytes makes the file shorter than the position already read, and Tail
            // is expected to read it again from the start.
            File.WriteAllText(path, "rolled");
            Assert.Equal(new string('b', 1024) + "rolled", WaitFor(seen, 2));
            tail.stop();
        }

        private sealed class FileEvent : IFilesystemEvent
        {
            public FileEvent(string relative)
            {
                RelativePath = relative;
                FullPath = "/work/space/" + relative;
            }

            public string RelativePath { get; }

            public string FullPath { get; }
        }

        [Fact]
        public void DelayedQueueReleasesOneBatchAfterTheQuietTime()
        {
            var batches = new List<List<IFilesystemEvent>>();
            // Uses a 200 ms quiet time. Both events arrive together, so one batch is expected to
            // carry them in order.
            var queue = new DelayedQueueComponent(200);
            try
            {
                queue.FilesChanged += (s, e) => { lock (batches) batches.Add(e.ChangedPaths); };
                var first = new FileEvent("a.txt");
                var second = new FileEvent("b.txt");
                queue.AddChangedFile(first);
                queue.AddChangedFile(second);

                // Nothing may be released by 300 ms. The loop then waits up to 3 s for the batch,
                // and a further 1.2 s checks that no second batch follows.
                Thread.Sleep(300);
                Assert.Empty(batches);
                for (int i = 0; i < 60 && batches.Count == 0; i++)
                {
                    Thread.Sleep(50);
                }
                Thread.Sleep(1200);

                Assert.Equal(new IFilesystemEvent[] { first, second }, Assert.Single(batches));
            }
            finally
            {
                queue.Dispose();
            }
        }

        [Fact]
        public void DelayedQueueDropsSyncTemporariesAndForceUpdateReleasesAtOnce()
        {
            var batches = new List<List<IFilesystemEvent>>();
            // A minute of delay means only ForceUpdate can release a batch during the test.
            var queue = new DelayedQueueComponent(60000);
            try
            {
                queue.FilesChanged += (s, e) => batches.Add(e.ChangedPaths);
                // The first two events are expected to be dropped as synchronizer temporaries, a
                // .unison.tmp name and a path under .Sync. A plain .sync extension is kept.
                queue.AddChangedFile(new FileEvent("doc.unison.tmp"));
                queue.AddChangedFile(new FileEvent(".Sync/state.sync"));
                var kept = new FileEvent("notes.sync");
                queue.AddChangedFile(kept);

                queue.ForceUpdate();

                Assert.Equal(new IFilesystemEvent[] { kept }, Assert.Single(batches));
                queue.ForceUpdate();
                Assert.Single(batches);
            }
            finally
            {
                queue.Dispose();
            }
        }
    }
}
