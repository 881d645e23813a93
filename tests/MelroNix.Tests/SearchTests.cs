using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MelroNix.Searching;
using MimeKit;
using RenroLor;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace MelroNix.Tests
{
    /// <summary>
    /// A mailbox of the search's own, made once: Inbox (containers with the word in the body, in a
    /// docx and in a pdf, a plain mail, a container with advanced settings), Archive/Old (an old
    /// container with the word in its subject), Archive itself (a container with an .xls in capitals) and
    /// Formats (one attachment of each format). While
    /// the search tests run, Outlook's session (and Redemption's logon) is this mailbox's.
    /// </summary>
    public class SearchMailbox : IDisposable
    {
        public Outlook.Application Outlook;
        Outlook.Application before;
        readonly string root = Path.Combine(Running.Root, "search");

        public SearchMailbox()
        {
            Running.Ensure();
            // The token is put in before Secured calls FileEncrypt for the first container.
            Running.Token("1234");
            // Every date below is counted from this one instant: Inbox mails are 1 to 5 days old,
            // Filed is 6 days old and "needle archived" is 400 days old, so a last-week filter
            // keeps all but the last.
            DateTime now = DateTime.Now;
            Save("Inbox/1.eml", Secured("Secured 1", now.AddDays(-1), Mail("Plans", "bob@example.org", "the needle is in the body")));
            Save("Inbox/2.eml", Secured("Secured 2", now.AddDays(-2), Mail("Report", "bob@example.org", "see attached", ("report.docx", Docx("a needle in the docx")))));
            Save("Inbox/3.eml", Secured("Secured 3", now.AddDays(-3), Mail("Scan", "carol@example.org", "see attached", ("scan.pdf", Pdf("a needle in the pdf"))), "carol@example.org"));
            Save("Inbox/4.eml", Dated(Mail("Lunch", "bob@example.org", "a plain needle here"), now.AddDays(-4)));
            // Passing count: 3 makes this the container that the default search leaves out and
            // chbShowAdvSets lists as not searchable.
            Save("Inbox/5.eml", Secured("Counted", now.AddDays(-5), Mail("Limited", "bob@example.org", "needle"), count: 3));
            Save("Archive/Old/6.eml", Secured("needle archived", now.AddDays(-400), Mail("Old", "bob@example.org", "nothing")));
            // The capitals are kept for the case-sensitive search in ExactAllWordsAndAnyWordModes.
            Save("Archive/7.eml", Secured("Filed", now.AddDays(-6), Mail("Filed", "bob@example.org", "nothing", ("filed.xls", Xls("Big Needle")))));

            // Quoted-printable is used so the found text has to end where the decoded bytes end,
            // with no trailing "\0".
            var notes = new MimePart("text", "plain") { FileName = "notes.txt", Content = new MimeContent(new MemoryStream(System.Text.Encoding.ASCII.GetBytes("notes: needle"))), ContentTransferEncoding = ContentEncoding.QuotedPrintable };
            // The cast below holds because Mail always gives a Multipart body.
            var inner = Mail("Notes", "bob@example.org", "see attached");
            ((Multipart)inner.Body).Add(notes);
            Save("Formats/txt.eml", Secured("F txt", now, inner));
            var formats = new (string, byte[])[]
            {
                ("sheet.xlsx", Package("xl/sharedStrings.xml", "<sst><si><t>needle</t></si></sst>")),
                ("slides.pptx", Package("ppt/slides/slide1.xml", "<sld><t>needle</t></sld>")),
                ("text.odt", Zip("content.xml", "<content><p>needle</p></content>")),
                ("calc.ods", Zip("content.xml", "<content><p>needle</p></content>")),
                ("old.xls", Xls("needle")),
                ("old.doc", System.Text.Encoding.ASCII.GetBytes("needle")),
            };
            foreach (var (name, data) in formats)
                Save("Formats/" + name + ".eml", Secured("F " + name, now, Mail(name, "bob@example.org", "see attached", (name, data))));
            // Only the file name holds the word, so this is the one AttachmentName hit in Formats.
            Save("Formats/name.eml", Secured("F name", now, Mail("Name", "bob@example.org", "see attached", ("needle.csv", new byte[] { 120 }))));
            // This mail is not secured, so it is found only with chbInAllEmails checked.
            Save("Formats/plain.eml", Dated(Mail("F plain", "bob@example.org", "see attached", ("plain.txt", System.Text.Encoding.ASCII.GetBytes("plain needle"))), now));

            // The session is opened on root only after every mail is written. The add-in's
            // application is kept in before, so Dispose can restore it.
            Running.Run(() =>
            {
                Outlook = new Outlook.Application(root, Running.Account);
                before = Globals.WellemexAddIn.Application;
                Globals.WellemexAddIn.Application = Outlook;
                // Redemption is logged on to the same session, so both see this mailbox.
                Globals.WellemexAddIn.GetRdoSession().MAPIOBJECT = Outlook.Session;
            });
        }

        public void Dispose()
        {
            Running.Run(() =>
            {
                // Restores the application first and then the Redemption session, the same order
                // the constructor used.
                Globals.WellemexAddIn.Application = before;
                Globals.WellemexAddIn.GetRdoSession().MAPIOBJECT = before.Session;
            });
        }

        public Outlook.MAPIFolder Folder(string name)
        {
            // Outlook collections are 1-based, so this is the first store. Folders[name] looks
            // only at the root's direct subfolders.
            return Outlook.Session.Stores[1].GetRootFolder().Folders[name];
        }

        void Save(string path, MimeMessage message)
        {
            // Paths such as "Archive/Old/6.eml" need their folders created first.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, path)));
            message.WriteTo(Path.Combine(root, path));
        }

        static MimeMessage Mail(string subject, string from, string body, params (string name, byte[] data)[] attachments)
        {
            var message = new MimeMessage { Subject = subject };
            message.From.Add(MailboxAddress.Parse(from));
            message.To.Add(MailboxAddress.Parse(Running.Account));
            var builder = new BodyBuilder { TextBody = body };
            foreach (var (name, data) in attachments)
                builder.Attachments.Add(name, data);
            message.Body = builder.ToMessageBody();
            // With a text body and no attachments, BodyBuilder gives a single TextPart. Wrapping
            // it makes every body a Multipart, so parts can be added later.
            if (!(message.Body is Multipart))
                message.Body = new Multipart("mixed") { message.Body };
            return message;
        }

        static MimeMessage Dated(MimeMessage message, DateTime date)
        {
            message.Date = date;
            return message;
        }

        /// <summary>A mail whose myWellemex.mtm is a container (engine stand-in) of the inner mail.</summary>
        MimeMessage Secured(string subject, DateTime date, MimeMessage inner, string from = "bob@example.org", int count = 0)
        {
            // The inner mail is written beside root, not under it, and its file name is the
            // subject. A subject must therefore be a valid file name.
            string file = Path.Combine(root + "-tmp", subject);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            inner.WriteTo(file);
            // FileEncrypt must return 0. The container is then read back from the same path.
            Assert.Equal(0, myRenroLor.GetInstance().FileEncrypt(file, Running.Account, 0, 0, count, 0, 0, "", "", "", 0, 0));
            return Dated(Mail(subject, from, "Encrypted.", ("myWellemex.mtm", File.ReadAllBytes(file))), date);
        }

        static byte[] Docx(string text)
        {
            return Package("word/document.xml", "<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body><w:p><w:r><w:t>"
                + text + "</w:t></w:r></w:p></w:body></w:document>");
        }

        /// <summary>An Open XML package whose main document is part.</summary>
        static byte[] Package(string part, string xml)
        {
            // The content types and the root relationship point at part as the main document.
            return Zip(part, xml, "[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"xml\" ContentType=\"application/xml\"/>"
                + "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/></Types>",
                "_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"R1\" "
                + "Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"" + part + "\"/></Relationships>");
        }

        /// <summary>A zip of entries given as name, text, name, text...</summary>
        static byte[] Zip(params string[] entries)
        {
            // ToArray comes after the ZipArchive is disposed, because the archive is only complete
            // once it is closed. MemoryStream.ToArray still works after the stream is disposed.
            var stream = new MemoryStream();
            // Entries come in name/text pairs. An odd count throws when entries[i + 1] is read.
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
                for (int i = 0; i < entries.Length; i += 2)
                    using (var writer = new StreamWriter(zip.CreateEntry(entries[i]).Open()))
                        writer.Write(entries[i + 1]);
            return stream.ToArray();
        }

        static byte[] Pdf(string text)
        {
            var builder = new PdfDocumentBuilder();
            // A standard 14 font needs no embedded font file.
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4).AddText(text, 12, new PdfPoint(50, 700), font);
            return builder.Build();
        }

        /// <summary>An Excel 2.1 sheet (BOF, one LABEL cell, EOF).</summary>
        static byte[] Xls(string text)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write(new ushort[] { 0x0009, 4, 2, 0x10 }.SelectMany(BitConverter.GetBytes).ToArray());
            // The record length counts the two zero words, the three zero bytes, the length byte
            // and the text. For "Big Needle" that is 4 + 3 + 1 + 10 = 18.
            w.Write(new ushort[] { 0x0004, (ushort)(8 + text.Length), 0, 0 }.SelectMany(BitConverter.GetBytes).ToArray());
            w.Write(new byte[3]);
            // The length is a single byte, so the text must be ASCII and at most 255 characters
            // long.
            w.Write((byte)text.Length);
            w.Write(System.Text.Encoding.ASCII.GetBytes(text));
            w.Write(new ushort[] { 0x000A, 0 }.SelectMany(BitConverter.GetBytes).ToArray());
            return stream.ToArray();
        }
    }

    /// <summary>The search window (FormSearch over SearchEngine) as the user drives it.</summary>
    public class SearchTests : IClassFixture<SearchMailbox>, IDisposable
    {
        readonly SearchMailbox box;
        readonly FormSearch form;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh window while
        /// sharing one mailbox.
        /// </summary>
        public SearchTests(SearchMailbox box)
        {
            this.box = box;
            Running.Token("1234");
            myRenroLor.GetInstance().TokenLogin("1234");
            // The default scope is the current folder, so the first search in each test covers
            // Inbox only.
            Running.Run(() => box.Outlook.ActiveExplorer().CurrentFolder = box.Folder("Inbox"));
            form = Running.Run(() =>
            {
                Globals.WellemexAddIn.StartSearchForm();
                return Application.OpenForms.OfType<FormSearch>().Last();
            });
        }

        public void Dispose()
        {
            Running.Run(() => form.Close());
            // The token is put back because PulledTokenClosesTheWindow removes it.
            Running.Token("1234");
        }

        T Find<T>(string name) where T : Control
        {
            // The search goes through nested controls. An unknown name throws at [0].
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>Types the text, sets the options, clicks Search; the hits listed.</summary>
        List<FoundItem> Search(string text, Action options = null)
        {
            // The hits are read straight after the click, so the search must finish inside
            // PerformClick. Options set here stay on the form for the next Search call.
            return Running.Run(() =>
            {
                Find<TextBox>("tbSearch").Text = text;
                options?.Invoke();
                Find<Button>("bSearch").PerformClick();
                return Hits();
            });
        }

        List<FoundItem> Hits()
        {
            return Find<ListView>("lvSearch").Items.Cast<ListViewItem>().Select(i => (FoundItem)i.Tag).ToList();
        }

        static string[] Subjects(List<FoundItem> hits)
        {
            // Sorting makes the check independent of the order folders are searched in.
            return hits.Select(h => h.Subject).OrderBy(s => s).ToArray();
        }

        [Fact]
        public void FindsTheWordInAContainersBodyDocxAndPdfAndInPlainMailsOnlyInAllEmails()
        {
            var hits = Search("needle");
            // Lunch is plain and Counted has advanced settings, so neither is found by default.
            Assert.Equal(new[] { "Secured 1", "Secured 2", "Secured 3" }, Subjects(hits));
            Assert.Equal(FoundItem.WhereFoundType.Body, hits.Single(h => h.Subject == "Secured 1").WhereFound);
            Assert.StartsWith("report.docx >> ", hits.Single(h => h.Subject == "Secured 2").TextAround);
            Assert.StartsWith("scan.pdf >> ", hits.Single(h => h.Subject == "Secured 3").TextAround);
            Assert.All(hits, h => Assert.True(h.IsWellemexEmail));

            hits = Search("needle", () => Find<CheckBox>("chbInAllEmails").Checked = true);
            FoundItem plain = hits.Single(h => h.Subject == "Lunch");
            Assert.False(plain.IsWellemexEmail);
            Assert.Equal(FoundItem.WhereFoundType.Body, plain.WhereFound);
        }

        [Fact]
        public void MailsWithAdvancedSettingsAreListedAsNotSearchableOnlyWhenAsked()
        {
            Assert.DoesNotContain("Counted", Subjects(Search("needle")));
            // Counting the engine's "opens-*" files before the search shows later whether any
            // container was opened.
            int opens = Directory.GetFiles(Running.Engine, "opens-*").Length;
            var hits = Search("needle", () => Find<CheckBox>("chbShowAdvSets").Checked = true);
            FoundItem counted = hits.Single(h => h.Subject == "Counted");
            Assert.False(counted.IsSearchable);
            Assert.Equal("ThisEmailCannotBeSearched", counted.TextAround);
            // Not decrypted: the container's opens are not counted.
            Assert.Equal(opens, Directory.GetFiles(Running.Engine, "opens-*").Length);
        }

        [Fact]
        public void AttachmentContentOfEachFormatIsSearchedInAPickedFolder()
        {
            var hits = Search("needle", () =>
            {
                // PickedFolder is set first, so it is already in place when the picked-folder
                // entry (index 1) is chosen.
                box.Outlook.Session.PickedFolder = box.Folder("Formats");
                Find<ComboBox>("cbSearchFolder").SelectedIndex = 1;
                Find<CheckBox>("chbInAllEmails").Checked = true;
            });
            // TextAround starts with the attachment's file name followed by a space, as in
            // "report.docx >> ".
            var contents = hits.Where(h => h.WhereFound == FoundItem.WhereFoundType.AttachmentContent).Select(h => h.TextAround.Split(' ')[0]);
            Assert.Equal(new[] { "calc.ods", "notes.txt", "old.doc", "old.xls", "plain.txt", "sheet.xlsx", "slides.pptx", "text.odt" }, contents.OrderBy(n => n).ToArray());
            Assert.Equal("F name", hits.Single(h => h.WhereFound == FoundItem.WhereFoundType.AttachmentName).Subject);
            // A quoted-printable attachment's text ends where the decoded bytes end.
            Assert.DoesNotContain("\0", hits.Single(h => h.Subject == "F txt").TextAround);
            Assert.Equal(new[] { "plain.txt" }, hits.Single(h => h.Subject == "F plain").AttFiles);
        }

        [Fact]
        public void CurrentMailboxSearchesEveryMailFolderOnce()
        {
            Search("needle");
            var hits = Search("needle", () => Find<ComboBox>("cbSearchFolder").SelectedIndex = 2);
            Assert.Equal(FoundItem.WhereFoundType.Subject, hits.Single(h => h.Subject == "needle archived").WhereFound);
            // Each mail appears once, so no folder was searched twice.
            Assert.Equal(hits.Count, hits.Select(h => h.EmailEntryId).Distinct().Count());
            Assert.Contains("Secured 1", Subjects(hits));
            Assert.Contains("F name", Subjects(hits));
            // A folder that has subfolders is searched too.
            Assert.Contains("Filed", Subjects(hits));
        }

        [Fact]
        public void ExactAllWordsAndAnyWordModes()
        {
            Action mode(int index) => () => Find<ComboBox>("cbSearchMode").SelectedIndex = index;
            // Index 0 matches the exact phrase, 1 needs all words and 2 needs any word. "body
            // needle" has both words but not as a phrase.
            Assert.Equal(new[] { "Secured 1" }, Subjects(Search("needle is in", mode(0))));
            Assert.Empty(Search("body needle", mode(0)));
            Assert.Equal(new[] { "Secured 1" }, Subjects(Search("body needle", mode(1))));
            Assert.Empty(Search("zebra body", mode(1)));
            Assert.Equal(new[] { "Secured 1" }, Subjects(Search("zebra body", mode(2))));
            // Case-sensitive (an engine setting): an office attachment's text keeps its capitals.
            ((SearchEngine)typeof(FormSearch).GetField("se", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).SetSearch_CaseSensitive = true;
            Assert.Equal(new[] { "Filed" }, Subjects(Search("Big Needle", () =>
            {
                box.Outlook.Session.PickedFolder = box.Folder("Archive");
                Find<ComboBox>("cbSearchFolder").SelectedIndex = 1;
            })));
        }

        [Fact]
        public void SenderOrRecipientAndDateFilters()
        {
            Assert.Equal(new[] { "Secured 3" }, Subjects(Search("needle", () =>
            {
                Find<CheckBox>("chbByRecOrSender").Checked = true;
                // Upper case checks that the address match ignores case.
                Find<TextBox>("tbSearchFromTo").Text = "CAROL";
            })));
            // The last week (the window's preset), over the whole mailbox: the old mail is left out, the other folders are not.
            var hits = Search("needle", () =>
            {
                // Unchecked explicitly, because the previous Search left it checked on the form.
                Find<CheckBox>("chbByRecOrSender").Checked = false;
                Find<ComboBox>("cbSearchFolder").SelectedIndex = 2;
                Find<CheckBox>("chbByTimeLong").Checked = true;
            });
            Assert.DoesNotContain("needle archived", Subjects(hits));
            Assert.Contains("Secured 3", Subjects(hits));
            Assert.Contains("F name", Subjects(hits));
        }

        [Fact]
        public void PauseAndCancelStopEveryFolderAndContinueResumesWhereItStopped()
        {
            Action mailbox = () =>
            {
                Find<ComboBox>("cbSearchFolder").SelectedIndex = 2;
                Find<CheckBox>("chbShowAdvSets").Checked = true; // the last mail searched is then a hit
            };
            // The full hit count, taken with no pause.
            int all = Search("needle", mailbox).Count;
            var engine = (SearchEngine)typeof(FormSearch).GetField("se", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            // Clicking Search while a search runs pauses it, so each hit pauses the search.
            EventHandler pause = (s, e) => Find<Button>("bSearch").PerformClick();
            engine.OnEmailFound += pause;
            Assert.Single(Search("needle", mailbox));
            Assert.Equal(SearchEngine.SearchStatus.Paused, engine.NowStatus);
            // Continue, pausing again after each hit: inside a folder, at its end and at the search's end.
            var hits = Running.Run(() =>
            {
                // A continue adds one hit and pauses again. Because the last mail is a hit, the
                // final click only ends the search. With all = 5, clicks 1 to 4 bring hits 2 to 5
                // and click 5 ends it. The bound stops the loop if the search never leaves Paused.
                for (int n = 0; n < all && engine.NowStatus == SearchEngine.SearchStatus.Paused; n++)
                    Find<Button>("bSearch").PerformClick();
                return Hits();
            });
            engine.OnEmailFound -= pause;
            Assert.Equal(SearchEngine.SearchStatus.None, engine.NowStatus);
            Assert.Equal(all, hits.Count);
            Assert.Equal(all, hits.Select(h => h.EmailEntryId).Distinct().Count());

            // Cancelling from inside the hit event stops the search after the first hit.
            EventHandler cancel = (s, e) => engine.CancelSearch();
            engine.OnEmailFound += cancel;
            Assert.Single(Search("needle", mailbox));
            Assert.Equal(SearchEngine.SearchStatus.None, engine.NowStatus);
            engine.OnEmailFound -= cancel;
        }

        [Fact]
        public void SelectingAHitShowsItsFoundTextWhenAsked()
        {
            Search("needle");
            var tip = (ToolTip)typeof(FormSearch).GetField("toolTipInfo", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            // tooltip_window is a private field of the ToolTip implementation the tests run on.
            var window = (Control)typeof(ToolTip).GetField("tooltip_window", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tip);
            string Select(bool show)
            {
                return Running.Run(() =>
                {
                    Find<CheckBox>("chbShowFoundText").Checked = show;
                    var list = Find<ListView>("lvSearch");
                    // Clearing first makes the selection change even when the item was already
                    // selected.
                    list.SelectedItems.Clear();
                    list.Items.Cast<ListViewItem>().Single(i => ((FoundItem)i.Tag).Subject == "Secured 1").Selected = true;
                    return window.Text;
                });
            }
            Assert.Equal("FoundTextPreviewDisabled", Select(false));
            Assert.Contains("the needle is in the body", Select(true));
        }

        [Fact]
        public void DoubleClickOpensAPlainHitAndDecryptsAContainerHit()
        {
            Search("needle", () => Find<CheckBox>("chbInAllEmails").Checked = true);
            Outlook.MailItem Open(string subject)
            {
                return Running.Run(() =>
                {
                    var list = Find<ListView>("lvSearch");
                    list.SelectedItems.Clear();
                    list.Items.Cast<ListViewItem>().Single(i => ((FoundItem)i.Tag).Subject == subject).Selected = true;
                    // OnDoubleClick is protected, so it is invoked by reflection.
                    typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { EventArgs.Empty });
                    return (Outlook.MailItem)box.Outlook.ActiveInspector()?.CurrentItem;
                });
            }
            // In this Outlook, a mail's EntryID is its file path under root.
            Assert.Equal("Inbox/4.eml", Open("Lunch").EntryID);
            Outlook.MailItem view = Open("Secured 1");
            Assert.Equal("Plans", view.Subject);
            Assert.Contains("the needle is in the body", view.Body);
            Running.Run(() =>
            {
                // Every inspector is closed without saving, so the next test starts with none.
                while (box.Outlook.Inspectors.Count > 0)
                    box.Outlook.ActiveInspector().Close(Outlook.OlInspectorClose.olDiscard);
            });
        }

        [Fact]
        public void WindowSizeAndColumnWidthsAreKeptInTheRegistry()
        {
            string widths = WellemexRegistry.GetListViewCols("lvSearch", "Inbox");
            Running.Run(() =>
            {
                // The new size is above the minimum, so it is not clamped.
                form.Size = new System.Drawing.Size(form.MinimumSize.Width + 50, form.MinimumSize.Height + 40);
                // Setting Size from code does not raise ResizeEnd, so the handler that saves the
                // size is called directly.
                typeof(Form).GetMethod("OnResizeEnd", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { EventArgs.Empty });
                Find<ListView>("lvSearch").Columns[3].Width = 123;
            });
            // A second window reads the saved size and widths as it is built.
            FormSearch second = Running.Run(() => new FormSearch());
            try
            {
                Assert.Equal(form.Size, second.Size);
                Assert.NotEqual(widths, WellemexRegistry.GetListViewCols("lvSearch", "Inbox"));
            }
            finally
            {
                // The second window was never shown, so it is disposed rather than closed.
                Running.Run(() => second.Dispose());
            }
        }

        [Fact]
        public void ClosingTheWindowStopsItsTokenCheck()
        {
            var timer = (Timer)typeof(FormSearch).GetField("timerCheckToken", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            Running.Run(() => form.Close());
            // The timer is read after Close, so the check is made on the closed window.
            Assert.False(timer.Enabled);
        }

        [Fact]
        public void PulledTokenClosesTheWindow()
        {
            Running.NoToken();
            // The window closes itself when the token goes. Until polls for that.
            Assert.True(Running.Until(() => form.IsDisposed));
        }
    }
}
