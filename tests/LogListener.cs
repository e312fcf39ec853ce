/*
 * Receives the reports that ErrorReporter posts during tests. It opens an HttpListener on a free
 * loopback port. Each NextReport call then waits for one request, answers it and parses the
 * multipart body into a name-to-value map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

namespace Utilities.Tests
{
    /// <summary>
    /// The tests' own log service on 127.0.0.1: takes multipart POSTs, answers 200 and hands back
    /// the form fields of each.
    /// </summary>
    internal sealed class LogListener : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public LogListener()
        {
            // Port 0 makes the system pick a free port. The probe is stopped at once so that
            // HttpListener can bind the same number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/log/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
        }

        public string Url { get; }

        public Dictionary<string, string> NextReport()
        {
            var context = _listener.GetContextAsync();
            // Waits at most 15 s, so a report that is never sent fails the test instead of hanging
            // it.
            Assert.True(context.Wait(TimeSpan.FromSeconds(15)), "no report reached the listener");
            var request = context.Result.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream))
            {
                body = reader.ReadToEnd();
            }
            context.Result.Response.Close();

            string boundary = Regex.Escape(request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1]);
            var fields = new Dictionary<string, string>();
            // Singleline lets a value span lines, and the lazy value ends at the first line break
            // before '--boundary'. For example, name="a", a blank line, 'x', a line break and
            // '--B' give a = x. With a repeated name, the last value wins.
            foreach (Match m in Regex.Matches(body, "name=\"([^\"]+)\"\r?\n\r?\n(.*?)\r?\n--" + boundary, RegexOptions.Singleline))
            {
                fields[m.Groups[1].Value] = m.Groups[2].Value;
            }
            return fields;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
