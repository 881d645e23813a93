/*
 * Runs as a Windows service that polls a fixed command file. For each listed command whose
 * executable passes Authenticode and signer-name checks, it starts that executable hidden and
 * deletes the file. OnStart checks once, then a ten-second timer raises timer_count and checks
 * again, and a pass proceeds only at six ticks. Program runs the service, installs or uninstalls
 * it, or makes one console check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using Mono.Security.Authenticode;
using Timer = System.Timers.Timer;

namespace DalvoVio {
    public class DalvoVio : ServiceBase {
        private const string wellemex_script =
            @"C:\ProgramData\myWellemex\install\Wellemex\WellemexUpdate.dat";

        /// <summary>
        /// Rises on every tick even while the file is absent, so a file appearing after a minute of
        /// uptime is read on the next tick; a completed pass resets it to 0.
        /// </summary>
        private int timer_count;
        private IContainer components;
        private EventLog eventLog;
        internal bool WriteLog { get; set; }
        /// <summary>
        /// The early return at the tick gate skips the reset below, so this stays true only while
        /// every call finds the file. Example: start with the file present, the check returns at
        /// count 0, and the sixth tick then runs both RI and RAS lines.
        /// </summary>
        private bool first_run = true;

        public DalvoVio() {
            InitializeComponent();
            WriteLog = true;
            
            eventLog = new EventLog();
            // Registers the source only once, since later starts find it already present.
            if (!EventLog.SourceExists("Wellemex Update")) {
                EventLog.CreateEventSource("Wellemex Update", "Wellemex Update");
            }

            eventLog.Source = "Wellemex Update";
            eventLog.Log = "Wellemex Update";
        }

        protected override void OnStart(string[] args) {
            WriteEventLog("Service start");
            CheckUpdate();
            var loop_timer = new Timer { Interval = 10000 };
            loop_timer.Elapsed += OnTimer;
            loop_timer.Start();

        }

        protected override void OnStop() {
            WriteEventLog("Service stop");
        }

        private void OnTimer(object sender, System.Timers.ElapsedEventArgs e) {
            timer_count++;
            CheckUpdate();
        }

        internal void CheckUpdate() {
            try {
                if (File.Exists(wellemex_script)) {
                    if (timer_count < 6) {
                        return;
                    }
                    timer_count = 0;
                    
                    WriteEventLog("Wellemex update script found");
                    var lines = new List<string>();
                    // All lines are read and the reader closed before any command runs, so
                    // deleting the file mid-loop does not affect the remaining commands.
                    var sr = new StreamReader(wellemex_script);
                    string line;
                    while ((line = sr.ReadLine()) != null) {
                        lines.Add(line);
                        WriteEventLog(string.Format("Command: {0}", line));
                    }
                    sr.Close();
                    foreach (var s in lines) {

                        var cmd = s.Split(' ');
                        if (cmd.Length < 2) {
                            continue;
                        }
                        if (cmd[0] == "RI" || (cmd[0] == "RAS" && first_run)) {
                            var exec = cmd[1];
                            var args = "";
                            for (var i = 2; i < cmd.Length; i++) {
                                args = args + cmd[i] + " ";
                            }
                            // Vor dem Start den EXE-Authenticode prüfen (Signatur über die Datei, Kette, CN des Signierers)
                            var cert = new X509Certificate2(X509Certificate.CreateFromSignedFile(exec));
                            // An unsigned file makes CreateFromSignedFile throw, and the outer
                            // catch then logs it and ends the batch. A signed file still needs a
                            // zero deformatter reason, a verifying chain and a lowercased simple
                            // name matching the expected signer.
                            if (new AuthenticodeDeformatter(exec).Reason != 0 || !cert.Verify() ||
                                cert.GetNameInfo(X509NameType.SimpleName, false).ToLower() != "mytalkey") {
                                WriteEventLog(string.Format("Invalid exe certificate: {0}", cert.Subject), EventLogEntryType.Error);
                                continue;
                            }
                            RunProcess(exec, args.Trim());
                            // Deleting after each started command means only a newly written file
                            // triggers another pass, while later lines already read still run.
                            File.Delete(wellemex_script);
                        }
                    }
                }
            }
            catch (Exception ex) {
                // With WriteLog false the exception is not reported anywhere.
                if (WriteLog) {
                    WriteEventLog(ex.Message, EventLogEntryType.Error);
                }
            }
            first_run = false;
        }

        private void RunProcess(string command, string args) {
            var proc = new Process();
            var si = new ProcessStartInfo(command, args);
            si.WorkingDirectory = Path.GetDirectoryName(command);
            si.CreateNoWindow = true;
            si.WindowStyle = ProcessWindowStyle.Hidden;
            // The logged value is Start's boolean result, not an exit code.
            si.Verb = "runas";
            proc.StartInfo = si;
            var ret = proc.Start();
            WriteEventLog(string.Format("Process {0} started, return: {1}", Path.GetFileName(command), ret));

        }
     
        private void WriteEventLog(string message, EventLogEntryType type = EventLogEntryType.Information) {
            if (WriteLog) {
                eventLog.WriteEntry(message, type);
            }
            else {
                Console.WriteLine(message);                
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            eventLog = new EventLog();
            ((ISupportInitialize)(eventLog)).BeginInit();
            // 
            // DalvoVio
            // Service name
            ServiceName = "DalvoVio";
            ((ISupportInitialize)(eventLog)).EndInit();

        }
    }

    static class Program {
        private static void Main(string[] args) {
            // Only interactive launches read arguments. -debug runs one check whose output goes to
            // the console, and it returns early when the file exists because timer_count starts at
            // 0.
            if (Environment.UserInteractive) {
                if (args.Length > 0) {
                    switch (args[0]) {
                        case ("-install"): {
                            System.Configuration.Install.ManagedInstallerClass.InstallHelper(
                                new string[] {System.Reflection.Assembly.GetExecutingAssembly().Location});
                            return;
                        }
                        case ("-uninstall"): {
                            System.Configuration.Install.ManagedInstallerClass.InstallHelper(
                                new string[] { "/u", System.Reflection.Assembly.GetExecutingAssembly().Location });
                            return;    
                        }
                        case ("-debug"): {
                            var tus = new DalvoVio();
                            tus.WriteLog = false;
                            tus.CheckUpdate();
                            return;
                        }
                        default: {
                            return;
                        }
                    }
                }
            }
            else {
                ServiceBase.Run(new ServiceBase[] { new DalvoVio() });
            }

        }
    }
}
