/*
 * Drives the thread-switching layer: ThreadSwitcherFactory's named switcher threads, the typed
 * wrappers that run a delegate on them synchronously or queued, the workers that compute on one
 * thread and complete on another, and the registry that maps threads to switchers. Tests tell
 * threads apart by name, so each delegate returns or records Thread.CurrentThread.Name. The
 * factory's switchers and the ErrorReporter settings are static and shared, so parallel runs are
 * turned off. Tests that create their own switcher dispose it in finally to end its thread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Utilities.ErrorReporting;
using Utilities.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Utilities.Tests
{
    public class ThreadingTests
    {
        private static string CurrentName() => Thread.CurrentThread.Name;

        [Fact]
        public void RunReturnsTheResultComputedOnTheWorkerThreadAndRunsInlineThere()
        {
            var main = new TypeSafeThreadSwitcher<string>(ThreadSwitcherFactory.MainSwitcher);
            // MainSwitcher's thread is named 'Worker Thread', and run returns the delegate's value
            // computed there.
            Assert.Equal("Worker Thread", main.run(CurrentName));

            // A nested run on the switcher's own thread runs inline instead of queueing behind
            // itself and waiting out the timeout.
            var sum = new TypeSafeThreadSwitcher<int, int, int>(ThreadSwitcherFactory.MainSwitcher);
            // The outer call yields 'Worker Thread' and the nested sum gives 2 + 3 = 5, so the
            // result is 'Worker Thread:5'.
            Assert.Equal("Worker Thread:5", main.run(() => CurrentName() + ":" + sum.run((a, b) => a + b, 2, 3)));
        }

        [Fact]
        public void RunAsyncQueuesWorkOnTheWorkerThreadInOrder()
        {
            ThreadSynchronizer worker = ThreadSwitcherFactory.Create("Queue Test");
            try
            {
                var seen = new List<string>();
                var async = new TypeSafeAsyncThreadSwitcher<int>(worker);
                var sync = new TypeSafeVoidThreadSwitcher<int>(worker);
                // Both calls are queued, and the synchronous run queues behind them. When it
                // returns, all three have run in order on the 'Queue Test' thread.
                async.runAsync(i => seen.Add(CurrentName() + i), 1);
                async.runAsync(i => seen.Add(CurrentName() + i), 2);
                sync.run(i => seen.Add(CurrentName() + i), 3);

                Assert.Equal(new[] { "Queue Test1", "Queue Test2", "Queue Test3" }, seen);
            }
            finally
            {
                ThreadSwitcherFactory.Dispose(worker);
            }
        }

        [Fact]
        public void AnExceptionInSwitchedWorkIsReportedNotThrown()
        {
            using (var listener = new LogListener())
            {
                ErrorReporter.SecureLogUrl = listener.Url;
                var main = new TypeSafeThreadSwitcher<int>(ThreadSwitcherFactory.MainSwitcher);

                // The throw is caught on the switcher thread. run returns default(int), which is
                // 0, and an EX_InvocationException report naming the thread is posted.
                Assert.Equal(0, main.run(() => { throw new InvalidOperationException("switched work failed"); }));

                var fields = listener.NextReport();
                Assert.Equal("EX_InvocationException", fields["DashboardLog[LogDescription]"]);
                Assert.Contains("on thread 'Worker Thread'", fields["DashboardLog[LogMsg]"]);
                Assert.Contains("InvalidOperationException: switched work failed", fields["DashboardLog[LogMsg]"]);
            }
        }

        [Fact]
        public void DelegateWorkerCompletesOnTheCreatingThreadsSwitcher()
        {
            ThreadSynchronizer creator = ThreadSwitcherFactory.Create("Creator Thread");
            var done = new ManualResetEvent(false);
            string result = null, completedOn = null, args = null;
            try
            {
                // The worker is created on the creator's thread, which decides where its
                // completion is delivered.
                creator.run(new Action(() =>
                {
                    var worker = new DelegateWorker<int, string, string>();
                    worker.executeOnComplete((r, ex, a) => { result = r; args = a; completedOn = CurrentName(); done.Set(); }, "args");
                    // The delegate returns null unless it runs on a 'Delegate Worker #' thread, so
                    // 'ran 4' also proves where the work ran.
                    worker.RunAsync(n => CurrentName().StartsWith("Delegate Worker #") ? "ran " + n : null, 4);
                }));

                Assert.True(done.WaitOne(10000));
                // Lets the completion finish disposing the worker before the creator goes.
                creator.run(new Action(() => { }));
                Assert.Equal("ran 4", result);
                Assert.Equal("args", args);
                Assert.Equal("Creator Thread", completedOn);
            }
            finally
            {
                ThreadSwitcherFactory.Dispose(creator);
            }
        }

        [Fact]
        public void DelegateWorkerCreatedOffAnySwitcherCompletesOnTheMainSwitcherWithTheException()
        {
            var done = new ManualResetEvent(false);
            Exception error = null;
            string completedOn = null;
            int result = -1;

            // Created on the test thread, which has no switcher, so completion is expected on
            // MainSwitcher.
            var worker = new DelegateWorker<int, int, object>();
            worker.executeOnComplete((r, ex, a) => { result = r; error = ex; completedOn = CurrentName(); done.Set(); }, null);
            worker.RunAsync(n => { throw new FormatException("bad " + n); }, 9);

            Assert.True(done.WaitOne(10000));
            // A failed delegate completes with default(int), which is 0, and hands over the
            // exception itself instead of throwing it.
            Assert.Equal(0, result);
            Assert.Equal("bad 9", Assert.IsType<FormatException>(error).Message);
            Assert.Equal("Worker Thread", completedOn);
        }

        [Fact]
        public void WebRequestWorkerRunsOnAWebRequestThreadAndCompletesOnTheCreatingThread()
        {
            ThreadSynchronizer creator = ThreadSwitcherFactory.Create("Web Creator Thread");
            var done = new ManualResetEvent(false);
            string result = null, completedOn = null;
            try
            {
                creator.run(new Action(() =>
                {
                    var worker = new WebRequestWorker<string, string>();
                    worker.executeOnComplete((r, ex) => { result = r; completedOn = CurrentName(); done.Set(); });
                    // Substring(0, 17) keeps 'WebRequest Thread', 10 + 1 + 6 characters, and drops
                    // the ' #n' suffix that differs per thread.
                    worker.RunAsync(s => s + " on " + CurrentName().Substring(0, 17), "fetched");
                }));

                Assert.True(done.WaitOne(10000));
                Assert.Equal("fetched on WebRequest Thread", result);
                Assert.Equal("Web Creator Thread", completedOn);
            }
            finally
            {
                ThreadSwitcherFactory.Dispose(creator);
            }
        }

        [Fact]
        public void RegistryFindsSwitchersByThreadAndHandsOutWebRequestThreadsRoundRobin()
        {
            ThreadSynchronizer main = ThreadSwitcherFactory.MainSwitcher;
            Assert.Same(main, ThreadSwitcherFactory.getSwitcherForThread(main.Thread));
            // getCurrent, run on the main switcher's thread, finds that switcher. On the test
            // thread it finds none.
            Assert.Same(main, new TypeSafeThreadSwitcher<ThreadSwitcher>(main).run(ThreadSwitcherFactory.getCurrent));
            Assert.Null(ThreadSwitcherFactory.getCurrent());

            // The first registration for a thread wins.
            ThreadSwitcherFactory.Register(main.Thread, ThreadSwitcherFactory.ShellSwitcher);
            Assert.Same(main, ThreadSwitcherFactory.getSwitcherForThread(main.Thread));

            // There are as many web request threads as DefaultConnectionLimit. pool + 1 requests
            // wrap around: with a limit of 2 they give A, B, A.
            int pool = ServicePointManager.DefaultConnectionLimit;
            var handedOut = new List<ThreadSynchronizer>();
            for (int i = 0; i <= pool; i++)
            {
                handedOut.Add(ThreadSwitcherFactory.NextWebRequestSwitcher);
            }
            Assert.Equal(pool, new HashSet<ThreadSynchronizer>(handedOut.GetRange(0, pool)).Count);
            Assert.All(handedOut, s => Assert.StartsWith("WebRequest Thread #", s.ThreadName));
            Assert.Same(handedOut[0], handedOut[pool]);
        }

        [Fact]
        public void ADisposedSwitcherIsGoneAndRunsNothing()
        {
            ThreadSynchronizer worker = ThreadSwitcherFactory.Create("Disposed Thread");
            Thread thread = worker.Thread;
            Assert.Same(worker, ThreadSwitcherFactory.getSwitcherForThread(thread));

            ThreadSwitcherFactory.Dispose(worker);

            Assert.Null(ThreadSwitcherFactory.getSwitcherForThread(thread));
            Assert.False(thread.IsAlive);
            // run on a disposed switcher executes nothing and returns the default, null for a
            // string.
            Assert.Null(worker.run(new Func<string>(CurrentName)));
        }

        [Fact]
        public void ASynchronizerDroppedWithoutDisposeEndsItsBackgroundThread()
        {
            Thread thread = null;
            // Made on another thread, so no stale reference on this stack keeps the synchronizer alive.
            var maker = new Thread(() => thread = new ThreadSynchronizer("Dropped Thread").Thread);
            maker.Start();
            maker.Join();
            Assert.True(thread.IsBackground);

            // Collect, then wait for finalizers, so the dropped synchronizer's finalizer runs
            // before the thread is expected to end.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // Join returns true only if the thread ended within 5 s.
            Assert.True(thread.Join(5000));
        }

        [Fact]
        public void DisposeAllEndsEveryThreadOfTheFactory()
        {
            // A fresh domain has its own factory, so this one's switchers stay usable.
            AppDomain domain = AppDomain.CreateDomain("DisposeAll", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // DoCallBack runs the static method inside the new domain, so only that domain's
                // factory is disposed.
                domain.DoCallBack(DisposeAllInThisDomain);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void DisposeAllInThisDomain()
        {
            // Collects a thread from each kind of switcher, main, shell, web request and one made
            // with Create, so DisposeAll is checked against every kind.
            var threads = new List<Thread>
            {
                ThreadSwitcherFactory.MainSwitcher.Thread,
                ThreadSwitcherFactory.ShellSwitcher.Thread,
                ThreadSwitcherFactory.NextWebRequestSwitcher.Thread,
                ThreadSwitcherFactory.Create("Extra Thread").Thread
            };

            ThreadSwitcherFactory.DisposeAll();

            // The thread name is passed as the message, to show which thread is still alive.
            Assert.All(threads, t => Assert.False(t.IsAlive, t.Name));
            Assert.All(threads, t => Assert.Null(ThreadSwitcherFactory.getSwitcherForThread(t)));
        }
    }
}
