/*
 * Checks one error report end to end: ErrorReporter is pointed at a LogListener on the loopback
 * address and reports a code with a nested exception. The six multipart form fields it posts are
 * then read back and compared.
 */
using System;
using Utilities.ErrorReporting;
using Xunit;

namespace Utilities.Tests
{
    public class ErrorReporterTests
    {
        [Fact]
        public void ReportPostsTheSixFieldsWithTheInnermostException()
        {
            using (var listener = new LogListener())
            {
                // The reporter's settings are static, so each test sets them before reporting.
                ErrorReporter.SecureLogUrl = listener.Url;
                ErrorReporter.SecureProxy = null;
                ErrorReporter.LocationID = "location-7";

                ErrorReporter.report(LogCode.FSW_FSWTIMER, "timer failed",
                    new ApplicationException("outer", new InvalidOperationException("inner cause")));

                var fields = listener.NextReport();
                Assert.StartsWith("timer failed", fields["DashboardLog[LogMsg]"]);
                // Only the innermost exception is expected, as 'Type: message'. The outer one's
                // text must not appear.
                Assert.Contains("InvalidOperationException: inner cause", fields["DashboardLog[LogMsg]"]);
                Assert.DoesNotContain("outer", fields["DashboardLog[LogMsg]"]);
                Assert.Equal("FSW_FSWTIMER", fields["DashboardLog[LogDescription]"]);
                // The code goes as its enum number, next to its name in LogDescription.
                Assert.Equal(((int)LogCode.FSW_FSWTIMER).ToString(), fields["DashboardLog[LogCode]"]);
                Assert.Equal(typeof(ErrorReporter).Assembly.GetName().Version.ToString(), fields["DashboardLog[Version]"]);
                Assert.Equal("Linux", fields["DashboardLog[OperatingSystem]"]);
                Assert.Equal("location-7", fields["DashboardLog[LocationID]"]);
            }
        }
    }
}
