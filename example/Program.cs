// Example: uses the library as a program would, against the log service whose URL is given on the
// command line (see README).
using System;
using System.Net;
using System.Threading;
using Utilities.ErrorReporting;
using Utilities.Threading;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: mono Example.exe <log service URL>");
            return 2;
        }
        ErrorReporter.SecureLogUrl = args[0];
        ErrorReporter.LocationID = "example-location";

        var onWorker = new TypeSafeThreadSwitcher<string, int>(ThreadSwitcherFactory.MainSwitcher);
        Console.WriteLine(onWorker.run(n => n + " squared is " + n * n + ", computed on '" + Thread.CurrentThread.Name + "'", 12));

        var done = new ManualResetEvent(false);
        var worker = new DelegateWorker<string, int, string>();
        worker.executeOnComplete((length, ex, label) =>
        {
            Console.WriteLine(label + length + ", delivered on '" + Thread.CurrentThread.Name + "'");
            done.Set();
        }, "A DelegateWorker counted the characters: ");
        worker.RunAsync(text => text.Length, "counted on a worker thread");
        done.WaitOne();

        ErrorReporter.report(LogCode.EX_InvocationException, "The example reports an error",
            new InvalidOperationException("outer exception", new ArgumentException("the innermost cause")));
        // The report is posted on a web request thread; one empty call through each of them waits
        // until it has gone out.
        for (int i = 0; i < ServicePointManager.DefaultConnectionLimit; i++)
        {
            ThreadSwitcherFactory.NextWebRequestSwitcher.run(new Action(() => { }));
        }
        Console.WriteLine("Posted an error report to " + args[0]);

        ThreadSwitcherFactory.DisposeAll();
        return 0;
    }
}
