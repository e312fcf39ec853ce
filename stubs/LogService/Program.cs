// STAND-IN: a small replacement for the remote log service that ErrorReporter posts its reports
// to, which can't be had here. It listens on the loopback address and port given on its command
// line, prints each form field of every multipart POST it receives with its value, and answers 200.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

static class LogService
{
    static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: mono LogService.exe <loopback address> <port>");
            return 2;
        }

        var listener = new HttpListener();
        listener.Prefixes.Add("http://" + args[0] + ":" + args[1] + "/");
        listener.Start();
        Console.WriteLine("Log service stand-in listening on http://{0}:{1}/", args[0], args[1]);

        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            Console.WriteLine("{0} {1}", context.Request.HttpMethod, context.Request.Url.AbsolutePath);
            foreach (KeyValuePair<string, string> field in FormFields(body, context.Request.ContentType))
            {
                Console.WriteLine("  {0} = {1}", field.Key, field.Value);
            }

            context.Response.StatusCode = 200;
            context.Response.Close();
        }
    }

    /// <summary>
    /// Splits a multipart/form-data body at the boundary of its Content-Type into name and value
    /// pairs: each part holds its name in a Content-Disposition header, then a blank line, then the
    /// value up to the line break before the next boundary.
    /// </summary>
    static IEnumerable<KeyValuePair<string, string>> FormFields(string body, string contentType)
    {
        int at = contentType == null ? -1 : contentType.IndexOf("boundary=", StringComparison.Ordinal);
        if (at < 0)
        {
            yield break;
        }

        string boundary = "--" + contentType.Substring(at + "boundary=".Length).Trim('"');
        foreach (string part in body.Replace("\r\n", "\n").Split(new[] { boundary }, StringSplitOptions.None))
        {
            int nameStart = part.IndexOf("name=\"", StringComparison.Ordinal);
            int headersEnd = part.IndexOf("\n\n", StringComparison.Ordinal);
            if (nameStart < 0 || headersEnd < 0)
            {
                continue;
            }

            nameStart += "name=\"".Length;
            string name = part.Substring(nameStart, part.IndexOf('"', nameStart) - nameStart);
            string value = part.Substring(headersEnd + 2);
            yield return new KeyValuePair<string, string>(name, value.EndsWith("\n") ? value.Substring(0, value.Length - 1) : value);
        }
    }
}
