// Example of the add-in (003) in its host: starts the Outlook stand-in on a mailbox folder (one
// subfolder per Outlook folder, one .eml per mail), loads the add-in (ribbon, Ribbon_Load,
// Startup), performs the actions of the command line with a message loop between them, and shuts
// the add-in down. Dialogs that the add-in opens are printed and answered as a user would: a PIN
// dialog gets --pin, a message is closed, a question gets --answer.
// Usage: OutlookHost.exe --mailbox DIR --account ADDRESS [--version 16.0.0.4266] [--pin PIN]
//        [--answer yes|no] ACTION...
// Actions: ribbon | select ENTRYID | open ENTRYID | compose TO SUBJECT | state CONTROL [WINDOW] |
//          click CONTROL [WINDOW] | reply | save | autosave | send | show | close | wait MS
//          (WINDOW: explorer, or inspector = the active inspector; the default) |
//          toolbar [click N | move POSITION LEFT TOP ROW] (Outlook 2007, see Toolbar.cs)
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            var options = new Dictionary<string, string> { { "--version", "16.0.0.4266" } };
            var actions = new Queue<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("--")) options[args[i]] = args[++i];
                else actions.Enqueue(args[i]);
            }
            if (!options.ContainsKey("--mailbox") || !options.ContainsKey("--account"))
            {
                Console.Error.WriteLine("usage: OutlookHost.exe --mailbox DIR --account ADDRESS [--version V] [--pin PIN] [--answer yes|no] ACTION...");
                return 1;
            }

            // Outlook's own user key for its version, which Office's version check looks for.
            Registry.CurrentUser.CreateSubKey(string.Format(@"Software\Microsoft\Office\{0}.0\Outlook", options["--version"].Split('.')[0])).Close();

            var outlook = new Outlook.Application(options["--mailbox"], options["--account"], options["--version"]);
            var host = new Host(outlook);
            string pin;
            options.TryGetValue("--pin", out pin);
            var user = new User { Pin = pin, Yes = options.ContainsKey("--answer") && options["--answer"] == "yes" };

            host.Start();
            Host.Pump(1500);
            while (actions.Count > 0)
            {
                string action = actions.Dequeue();
                Console.WriteLine("> " + action);
                try
                {
                    Perform(host, outlook, action, actions);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("  failed: " + (ex.InnerException ?? ex).Message);
                }
                Host.Pump(700);
            }
            host.Stop();
            return 0;
        }

        static object Window(Outlook.Application outlook, Queue<string> actions)
        {
            string window = actions.Count > 0 && (actions.Peek() == "explorer" || actions.Peek() == "inspector") ? actions.Dequeue() : "inspector";
            return window == "explorer" ? (object)outlook.ActiveExplorer() : outlook.ActiveInspector() ?? (object)outlook.ActiveExplorer();
        }

        static Outlook.MailItem ActiveMail(Outlook.Application outlook)
        {
            return (Outlook.MailItem)outlook.ActiveInspector().CurrentItem;
        }

        static void Perform(Host host, Outlook.Application outlook, string action, Queue<string> actions)
        {
            switch (action)
            {
                case "ribbon":
                    foreach (string id in new[] { "Microsoft.Outlook.Explorer", "Microsoft.Outlook.Mail.Compose", "Microsoft.Outlook.Mail.Read" })
                        Console.WriteLine("{0}:\n{1}", id, host.GetCustomUI(id) ?? "(none)");
                    break;
                case "select":
                    outlook.ActiveExplorer().ClearSelection();
                    outlook.ActiveExplorer().AddToSelection(outlook.Session.GetItemFromID(actions.Dequeue()));
                    break;
                case "open":
                    ((Outlook.MailItem)outlook.Session.GetItemFromID(actions.Dequeue())).Display();
                    break;
                case "compose":
                    var mail = (Outlook.MailItem)outlook.CreateItem(Outlook.OlItemType.olMailItem);
                    mail.Recipients.Add(actions.Dequeue());
                    mail.Subject = actions.Dequeue();
                    mail.Display();
                    break;
                case "state":
                    string control = actions.Dequeue();
                    Console.WriteLine("  " + host.State(control, Window(outlook, actions)));
                    break;
                case "click":
                    control = actions.Dequeue();
                    if (!host.Click(control, Window(outlook, actions))) Console.WriteLine("  not clickable (hidden or disabled)");
                    break;
                case "reply":
                    Console.WriteLine("  reply " + (ActiveMail(outlook).Reply() == null ? "cancelled" : "created"));
                    break;
                case "save":
                    ActiveMail(outlook).Save();
                    Console.WriteLine("  saved: " + ActiveMail(outlook).Saved);
                    break;
                case "autosave":
                    ActiveMail(outlook).AutoSave();
                    Console.WriteLine("  saved: " + ActiveMail(outlook).Saved);
                    break;
                case "send":
                    var sending = ActiveMail(outlook);
                    sending.Send();
                    Console.WriteLine(sending.Sent ? "  sent: " + sending.EntryID : "  not sent");
                    break;
                case "show":
                    var shown = ActiveMail(outlook);
                    Console.WriteLine("  from: {0}\n  to: {1}\n  subject: {2}\n  body: {3}", shown.SenderEmailAddress, shown.To, shown.Subject, shown.Body.Trim());
                    foreach (Outlook.Attachment a in shown.Attachments) Console.WriteLine("  attachment: {0} ({1} bytes)", a.FileName, a.Size);
                    break;
                case "close":
                    outlook.ActiveInspector().Close(Outlook.OlInspectorClose.olDiscard);
                    break;
                case "toolbar":
                    Toolbar.Perform(outlook, actions);
                    break;
                case "wait":
                    Host.Pump(int.Parse(actions.Dequeue()));
                    break;
                default:
                    throw new ArgumentException("unknown action " + action);
            }
        }
    }
}
