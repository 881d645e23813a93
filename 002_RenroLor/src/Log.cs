/*
 * Appends timestamped entries to error.log and forwards first-seen entries, with diagnostic
 * details, to a remote log in the background when the registry setting allows it. Write is the
 * main path: it adds the date, project version and process info, writes the entry to the file,
 * then checks a process-wide list of (entry, exception message) pairs so that repeated entries go
 * only to the file. Debug writes to debug.log only while the debug constant is true. SendInfoToLog
 * posts machine and user details through WebConnect on a worker thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.ComponentModel;


namespace RenroLor
{
    public class Log
    {
        /// <summary>
        /// WriteToFile joins these names to Constants.defaultDataFolder by plain string
        /// concatenation.
        /// </summary>
        const string errorFileName = "error.log";
        const string debugFileName = "debug.log";
        /// <summary>
        /// While this is false, Debug returns without writing.
        /// </summary>
        const bool debug = false;

        /// <summary>
        /// Records one forwarded entry; ex_message is empty when no exception was given, and added
        /// is the time the entry was first seen.
        /// </summary>
        private struct LoggedExc
        {
            internal string entry;
            internal string ex_message;
            internal DateTime added;
            internal LoggedExc(string entry, Exception ex)
            {
                this.entry = entry;
                this.ex_message = ex != null ? ex.Message : String.Empty;
                this.added = DateTime.Now;
            }
            public override string ToString()
            {
                return String.Format("{0}: {1} [{2}]", entry, ex_message, added);
            }
        }
        private class LoggedExcs : List<LoggedExc>
        {
            /// <summary>
            /// Duplicates are matched on entry text and exception message only; the time is
            /// ignored.
            /// </summary>
            internal bool IsExists(string entry, Exception ex)
            {
                var _ex = ex != null ? ex.Message : String.Empty;
                return this.Any(s => s.entry == entry && s.ex_message == _ex);
            }
        }

        /// <summary>
        /// Created on first use and never cleared here, so each distinct entry is forwarded at most
        /// once per process.
        /// </summary>
        private static LoggedExcs exists_excs = null;
        private static bool existsExcept(string entry, Exception ex)
        {
            if (exists_excs == null)
                exists_excs = new LoggedExcs();
            if (exists_excs.IsExists(entry, ex)) return true;
            exists_excs.Add(new LoggedExc(entry, ex));
            return false;
        }

        /// <summary>
        /// True until the first Write of the process, which prefixes blank lines and a row of 40
        /// '=' so that each run is set apart in error.log.
        /// </summary>
        private static bool is_new_app = true;

        public static void Write(string entry, 
            LogErrorLevel logLevel = LogErrorLevel.Unknown, Exception ex = null)
        {            
            if (String.IsNullOrEmpty(entry)) entry = String.Empty;
            
            // Exception details are added to entry before the duplicate check, so the check's key
            // includes source and stack trace, and the same message raised at two different call
            // sites is forwarded twice.
            if (ex != null)
                entry = String.Format("{0} EXC={1}",
                    entry, Lib.GetDetailException(ex)).Trim();

            string logEntry = String.Format("{0} {1} [version {2}] [{3}]\r\n{4}",
                DateTime.Now.ToShortDateString(),
                DateTime.Now.ToShortTimeString(),
                Constants.getProjectVersion(),
                getProcessInfo(),
                entry);
            string logEntryL = logEntry;

            // Only the file copy (logEntryL) gets the separator; the forwarded copy does not.
            if (is_new_app)
            {
                logEntryL = String.Format("\r\n\r\n{1}\r\n{0}",
                        logEntryL, "=".PadRight(40, '='));
                is_new_app = false;
            }
                       

            // Unknown adds no prefix; any other level is prefixed with its name in uppercase.
            if (logLevel != LogErrorLevel.Unknown)
            {
                logEntry = String.Format("{0}: {1}", logLevel.ToString().ToUpper(), logEntry);
                logEntryL = String.Format("{0}: {1}", logLevel.ToString().ToUpper(), logEntryL);
            }
            

            // Every call, including a duplicate, reaches the file; the check below limits
            // forwarding only.
            WriteToFile(errorFileName, logEntryL);

            if (existsExcept(entry, ex))
                return;

            logEntry = String.Format("{0}\r\nDETAILS: {1}",
                    logEntry, Diagnostic.PrepareData(""));


            if (TalkeyRegistry.IsSendDebuggingInfo())
            {
                // Forwarding runs on a BackgroundWorker so Write does not wait for the network,
                // and bgw_DoWork swallows any failure.
                BackgroundWorker bgw = new BackgroundWorker();
                bgw.DoWork += new DoWorkEventHandler(bgw_DoWork);
                bgw.RunWorkerAsync(logEntry);
            }
        }

        private static string getProcessInfo()
        {            
            StringBuilder ret = new StringBuilder();
            // A failure while reading process details is appended as "ERR:" text instead of
            // thrown, so logging still goes on.
            try
            {
                var proc = System.Diagnostics.Process.GetCurrentProcess();
                ret.AppendFormat("Proc={0} #{1}, ", proc.ProcessName, proc.Id);
                ret.AppendFormat("Module={0}, ", proc.MainModule.FileName);
                ret.AppendFormat("Runas=[{0}] ", proc.StartInfo.Verb);
            }
            catch (Exception ex)
            {
                ret.AppendFormat("ERR: {0}", Lib.GetDetailException(ex));
            }
            return ret.ToString();
        }

        /// <summary>
        /// Formats message only when args are given, so braces in a message with no args are kept
        /// as they are. The text is then wrapped in a new Exception so it appears after "EXC=".
        /// </summary>
        public static void Write(string entry, LogErrorLevel logLevel, string message, params object[] args)
        {
            if (message == null)
                message = String.Empty;
            if (args.Length > 0)
            {
                message = String.Format(message, args);
            }
            Write(entry, logLevel, new Exception(message));
        }

        private static void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                string s = e.Argument as string;
                if (String.IsNullOrEmpty(s)) return;

                WebConnect.SendToLog(s);
            }
            catch { }
        }

        public static void Debug(string entry)
        {
            if (!debug) return;
            string logEntry = String.Format("{0} {1} [version {2}] {3} debug:\r\n{4}\r\n",
                                           DateTime.Now.ToShortDateString(),
                                           DateTime.Now.ToShortTimeString(),
                                           Constants.getProjectVersion(),
                                           System.Threading.Thread.CurrentThread.ManagedThreadId,
                                           entry);
            WriteToFile(debugFileName, logEntry);
        }

        private static void WriteToFile(string fileName, string entry)
        {
            try
            {
                // Opens the file in append mode and writes a blank line after each entry; an I/O
                // error is ignored, so this method does not throw.
                using (StreamWriter outStream = new StreamWriter(Constants.defaultDataFolder + fileName, true))
                {
                    outStream.WriteLine(entry);
                    outStream.WriteLine();
                }
            }
            catch
            {
            }
        }



        public static void SendInfoToLog(string versionApp, string description)
        {
            BackgroundWorker bgw = new BackgroundWorker();
            bgw.DoWork += new DoWorkEventHandler(bgw_info_DoWork);
            bgw.RunWorkerAsync(new string[] { versionApp, description });
        }

        private static void bgw_info_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                string[] args = e.Argument as string[];
                // Expects {version, description}; a shorter array stops here, and a null argument
                // throws inside the try and is ignored.
                if (args.Length < 2) return;
                string ad = args[0]; //Project
                string msg = args[1]; //description

                string sn_connected = "";

                // The token serial number is sent only when a token is connected; otherwise an
                // empty string is sent.
                if (Token.GetInstance(true, true).IsConnected)
                {
                    sn_connected = Token.GetInstance(true, true).SerialNumber;
                }

                string mu = String.Format("Machine=[{0}] User=[{1}] OS={2} ({3})",
                    Environment.MachineName, Environment.UserName,
                    Environment.OSVersion.Platform,
                    Environment.OSVersion.VersionString);

                WebConnect.SendInfo(sn_connected, mu, ad, Constants.getProjectVersion(), msg);
            }
            catch { }
        }
    }
}
