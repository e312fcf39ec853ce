/*
 * Sends error reports to a remote HTTP endpoint as multipart form posts and also writes them to
 * the local log4net log. report reduces an exception to its innermost inner exception (at most 10
 * levels down) and appends its type, message and stack trace. It logs the result, wraps code and
 * message in a LogObject and passes it with sendReport to a WebRequestWorker's RunAsync.
 * sendReport builds the form body with message, code name, numeric code, assembly version,
 * operating system and location id, and httpPost posts it as UTF-8 to SecureLogUrl through
 * SecureProxy. All settings live in static fields shared by every caller.
 */
using System;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.IO;
using Microsoft.Win32;
using Utilities;
using log4net;
using Utilities.Threading;

namespace Utilities.ErrorReporting
{
    /// <summary>
    /// Helper Class for reporting errors together with version and environment information to a remote log
    /// </summary>
    public static class ErrorReporter
    {
        /// <summary>
        /// Local log4net logger; every report is written here before any network attempt.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof (ErrorReporter));

        private static string m_sLocationId = string.Empty;
        private static string m_sVersion = string.Empty;
        private static string m_sDotNetFrameworkVersion = string.Empty;
        private static string m_sOperatingSystem = string.Empty;
        private static string m_sSecureLogUrl = string.Empty;
        /// <summary>
        /// The same separator opens each form part in sendReport and is declared in the
        /// Content-Type header in httpPost, so both must use this one value.
        /// </summary>
        private static string m_strBoundary = "---------------------------7d4285126106b0";
        /// <summary>
        /// Request timeout in milliseconds: 30 * 1000 = 30 seconds.
        /// </summary>
        private static int m_iTimeOut = 30 * 1000;

        public static string LocationID { get { return m_sLocationId; } set { m_sLocationId = value; } }
        /// <summary>
        /// Computed once and cached; on failure the error text is returned but not cached, so the
        /// next call tries again.
        /// </summary>
        public static string CurrentOperatingSystem
        {
            get
            {
                if (string.IsNullOrEmpty(m_sOperatingSystem))
                {
                    try
                    {
                        m_sOperatingSystem = CurrentEnvironment.CurrentOperatingSystem.ToString();
                    }
                    catch (Exception e) 
                    {
                        return String.Format("An error occurred while getting the Operating System: {0}{1}{2}", Environment.NewLine, e.Message, e.StackTrace);
                    }
                    
                }
                return m_sOperatingSystem;
            }
        }
        /// <summary>
        /// Version of the assembly containing this class, cached like CurrentOperatingSystem; a
        /// failure returns an uncached error text instead.
        /// </summary>
        public static string Version
        {
            get
            {
                if (string.IsNullOrEmpty(m_sVersion))
                {
                    try
                    {
                        m_sVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    }
                    catch (Exception e) 
                    {
                        return String.Format("An error occurred while getting the Assembly version: {0}{1}{2}", Environment.NewLine, e.Message, e.StackTrace);
                    }
                }
                return m_sVersion;
            }
        }
        /// <summary>
        /// Target of every post; with an empty value WebRequest.Create throws, and sendReport logs
        /// the error and returns false.
        /// </summary>
        public static string SecureLogUrl { get { return m_sSecureLogUrl; } set { m_sSecureLogUrl = value; } }

        private static WebProxy _objSecureProxy;
        /// <summary>
        /// Assigned to each request's Proxy; null makes HttpWebRequest connect without a proxy.
        /// </summary>
        public static WebProxy SecureProxy
        {
            get { return _objSecureProxy; }
            set { _objSecureProxy = value; }
        }

        /// <summary>
        /// The whole body sits in a try block with an empty catch, so a report never throws back
        /// into the caller.
        /// </summary>
        public static void report(LogCode pCode, string pMsg, Exception pEx = null)
        {
            try
            {
                // look for inner exceptions. 
                // Go 10 levels deep and watch for inner exceptions.
                // Only the innermost exception reached is logged.
                int depth = 10;
                if (pEx != null)
                {
                    try
                    {
                        // Example: for a chain A → B → C, pEx ends as C and depth as 8; in a chain
                        // deeper than ten, the walk stops at the tenth inner exception.
                        while (pEx.InnerException != null && depth > 0)
                        {
                            pEx = pEx.InnerException;
                            depth--;
                        }
                    }
                    catch (Exception)
                    {
                        // failed to get all inner exceptions
                    }

                    StringBuilder msg = new StringBuilder(pMsg);
                    msg.Append(Environment.NewLine);
                    msg.AppendLine(pEx.GetType().Name + ": " + pEx.Message);
                    msg.AppendLine(pEx.StackTrace);
                    pMsg = msg.ToString();
                }

                // Logs both forms of the code, the integer and the enum name, followed by the full
                // message.
                log.InfoFormat("Reported event with code {0}[{1}]: {2}", (int)pCode, pCode.ToString(), pMsg);
                LogObject msgObj = new LogObject();
                msgObj.code = pCode;
                msgObj.message = pMsg;


                WebRequestWorker<LogObject, bool> worker = new WebRequestWorker<LogObject, bool>();

                // The LogObject is the only state handed over; sendReport reads the other fields
                // itself when it runs.
                worker.RunAsync(sendReport, msgObj);
            }
            catch (Exception)
            {
                // any exception during report attempt must be discarded
            }
        }

        /// <summary>
        /// Each part is "--" plus the boundary, a Content-Disposition line, a blank line and the
        /// value; the body ends with the boundary followed by "--". LogDescription takes the enum
        /// name and LogCode its integer value.
        /// </summary>
        private static bool sendReport(LogObject pLogObject)
        {
            string sendString = "--" + m_strBoundary + Environment.NewLine
                                + "Content-Disposition: form-data; name=\"DashboardLog[LogMsg]\"" + Environment.NewLine + Environment.NewLine
                                + pLogObject.message + Environment.NewLine
                                + "--" + m_strBoundary + Environment.NewLine
                                + "Content-Disposition: form-data; name=\"DashboardLog[LogDescription]\"" + Environment.NewLine + Environment.NewLine
                                + pLogObject.code + Environment.NewLine
                                + "--" + m_strBoundary + Environment.NewLine
                                + "Content-Disposition: form-data; name=\"DashboardLog[LogCode]\"" + Environment.NewLine + Environment.NewLine
                                + (int)pLogObject.code + Environment.NewLine
                                + "--" + m_strBoundary + Environment.NewLine
                                + "Content-Disposition: form-data; name=\"DashboardLog[Version]\"" + Environment.NewLine + Environment.NewLine
                                + Version + Environment.NewLine
                                + "--" + m_strBoundary + Environment.NewLine
                                + "Content-Disposition: form-data; name=\"DashboardLog[OperatingSystem]\"" + Environment.NewLine + Environment.NewLine
                                + CurrentOperatingSystem + Environment.NewLine
                                + "--" + m_strBoundary + Environment.NewLine
                                + "Content-Disposition: form-data; name=\"DashboardLog[LocationID]\"" + Environment.NewLine + Environment.NewLine
                                + LocationID + Environment.NewLine
                                + "--" + m_strBoundary + "--";
            // A WebException gives false without logging; any other exception is logged with
            // message and stack trace, then gives false.
            try
            {
                httpPost(sendString);
                return true;
            }
            catch (WebException)
            {
                return false;
            }
            catch (Exception ex)
            {
                log.Error("An exception occurred while sending error report");
                log.Error(ex.Message);
                log.Info(ex.StackTrace);
                return false;
            }      
        }

        /// <summary>
        /// Failures from creating the request or from the post are passed on to sendReport's catch
        /// blocks, so the report gives false.
        /// </summary>
        private static string httpPost(string pString)
        {
            byte[] postBytes = Encoding.UTF8.GetBytes(pString);
            // The cast holds for http and https URLs; other schemes fail here and land in
            // sendReport's general catch.
            System.Net.HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create(SecureLogUrl);
            objRequest.Proxy = SecureProxy;
            return httpPost(postBytes, objRequest);
        }

        private static string httpPost(byte[] pBytes, HttpWebRequest objRequest)
        {
            // Headers are set before GetRequestStream, since the request cannot be changed once
            // writing has begun.
            objRequest.UserAgent = ".NET browser";
            objRequest.Method    = "POST";
            objRequest.ContentType = "multipart/form-data; boundary=" + m_strBoundary;
            objRequest.Timeout = m_iTimeOut;

            // The request stream is closed before GetResponse, which sends the body and waits up
            // to the timeout.
            using (Stream poststream = objRequest.GetRequestStream())
            {
                poststream.Write(pBytes, 0, pBytes.Length);
            }

            // The response text is read fully and returned, but sendReport ignores it and only
            // success or exception counts.
            using (HttpWebResponse resp = (HttpWebResponse)objRequest.GetResponse())
            {
                using (StreamReader read = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                {
                    return read.ReadToEnd();
                }
            }
        }
    }

    /// <summary>
    /// Carries a report's code and message from report to sendReport across the worker call.
    /// </summary>
    internal class LogObject
    {
        public LogCode code;
        public string message;
    }
}
