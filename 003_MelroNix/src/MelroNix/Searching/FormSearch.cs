/*
 * Runs a search window over Outlook mail. The user sets an expression and options, __searching
 * copies them onto a SearchEngine, and that engine reports progress, found items and the chosen
 * folder back through events that fill the progress bar, title and list view. The Search button
 * cycles the engine through None, Searching and Paused. Changing any filter while paused cancels
 * the search. A one-second timer, started only when the constructor's two preparation calls
 * succeed, closes the window once the token is disconnected or no user is logged in. Column widths
 * and window size are saved to the registry and restored from it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

using Outlook = Microsoft.Office.Interop.Outlook;

using RenroLor;
using MelroNix;

namespace MelroNix.Searching
{
    public partial class FormSearch : System.Windows.Forms.Form
    {
        /// <summary>
        /// Vertical space of the form not covered by the two panels, measured once in prepareGui.
        /// setSearchPanelVisible gives panResult whatever is left; e.g. Height 632 with panels of
        /// 253 and 332 gives 47.
        /// </summary>
        int panSet_minus;
        /// <summary>
        /// Row colours applied in Se_OnEmailFound.
        /// </summary>
        Color colBack_UnencryptedEmail = Color.WhiteSmoke;
        Color colBack_DestroyableEmail = Color.DarkRed;
        Color colFore_DestroyableEmail = Color.Yellow;

        /// <summary>
        /// Created only when PrepareUser and PrepareSearch both succeed, and set back to null by
        /// preCloseFormSearch. FormClosing treats null as "cleanup already done".
        /// </summary>
        Timer timerCheckToken;
        NLListViewCreator myListView;
        SearchEngine se;
        /// <summary>
        /// listFounds receives every reported item; listDestroyables gets only those marked while
        /// SetSearch_ShowDestroyableEmails is on. A new search clears both.
        /// </summary>
        List<FoundItem> listFounds = new List<FoundItem>();
        List<FoundItem> listDestroyables = new List<FoundItem>();
        string txt_default_title;
        /// <summary>
        /// Day counts parallel to the cbSearchLong items; index 0 (custom selection) holds 0.
        /// </summary>
        int[] searchLastDays;
        int but_def_height;
        int but_def_bot;
        /// <summary>
        /// Guards that stop the combo and the date pickers from re-triggering each other's handlers
        /// while one of them sets the other.
        /// </summary>
        bool disable_comboset;
        bool disable_dates;
        /// <summary>
        /// Set at the start of FormClosing so CheckRunningSearchForCancel does not pause and prompt
        /// during a close.
        /// </summary>
        bool is_closing;
        /// <summary>
        /// Stays 1,1 if the constructor returns before setScale.
        /// </summary>
        SizeF sizeKoef = new SizeF(1, 1); // for dpi device scaling
        /// <summary>
        /// -1 means not yet measured; the first setSearchPanelVisible call fills both heights from
        /// unscaled control sizes.
        /// </summary>
        int panSetHeight_Small = -1;
        int panSetHeight_Large = -1;
        /// <summary>
        /// Returns the same List instance, so callers see later additions and the Clear done when a
        /// new search starts.
        /// </summary>
        internal List<FoundItem> ListDestroyables { get { return this.listDestroyables; } }
        /// <summary>
        /// False until GuiReady; column width changes before then are not saved.
        /// </summary>
        bool gui_is_ready = false;

        public FormSearch()
        {
            InitializeComponent();
            // Applies a saved size from the registry; a missing or too-small value leaves the
            // designer size.
            this.restoreFormSize();

            myListView = new NLListViewCreator(lvSearch);
            // Six columns with percent widths that add up to 100. The fifth has an empty header
            // and shows the attachment count. The separator arguments ',' and ':' match this
            // format string.
            myListView.CreateColumns(string.Format("{0}:20%, {1}:20%, {2}:30%, {3}:10%, {4}:5%, {5}:15%",
            tr("From"), tr("To"), tr("Subject"), tr("Date"), "", tr("Folder")),
                ',', ':', false);

            lvSearch.SmallImageList = this.imageList;
            // Column 5 (Folder) uses image 0, the only image the designer loads into imageList.
            lvSearch.Columns[5].ImageIndex = 0; // location image...
            ListViewHelper.SetDoubleBuffered(lvSearch, true);

            this.FormClosing += FormSearch_FormClosing;

            // Removing before adding keeps at most one subscription of this handler.
            WellemexAddIn.OnTokenPropertyChanged -= WellemexAddIn_OnTokenPropertyChanged;
            WellemexAddIn.OnTokenPropertyChanged += WellemexAddIn_OnTokenPropertyChanged;

            // Replaces the Continuous style set by the designer.
            pbSearch.Style = ProgressBarStyle.Blocks;
            this.pbSearch.Visible = false;
            this.labProgress.Text = "";
            updateTranslations();

            this.prepareGui();
            // Must follow prepareGui, which sets cbSearchFolder to index 0. The registry key then
            // uses the active explorer's current folder name.
            myListView.RestoreColumnsWidthsFromRegs(lvSearch.Name, selectedFolderName());
            but_def_height = bSearch.Height;
            but_def_bot = bSearch.Top - lvSearch.Bottom;

            if (se == null)
            {
                se = new SearchEngine();

                se.OnSearchProgress += Se_OnSearchProgress;
                se.OnEmailFound += Se_OnEmailFound;


                se.OnFolderSelected += Se_OnFolderSelected;
            }

            // If either preparation fails, no token timer is started, no DPI scaling is applied
            // and focus is not set.
            if (!se.PrepareUser()) return;
            if (!se.PrepareSearch()) return;

            timerCheckToken = new Timer();
            timerCheckToken.Tick += TimerCheckToken_Tick;
            timerCheckToken.Interval = 1000;
            timerCheckToken.Start();

            sizeKoef = setScale();

            this.SearchFocus();
        }
        public void GuiReady()
        {
            this.disable_ColumnChanged = false;
            gui_is_ready = true;
        }
        /// <summary>
        /// Scales the form and its children by the device DPI relative to 96. For example, 144 DPI
        /// gives a factor of 1.5. The factor is returned for getHeightByKoef.
        /// </summary>
        SizeF setScale()
        {
            Graphics g = this.CreateGraphics();

            float dpiX = g.DpiX;
            float dpiY = g.DpiY;

            System.Drawing.SizeF koef = new SizeF(dpiX / 96f, dpiY / 96f);

            this.Scale(koef);

            return koef;
        }
        /// <summary>
        /// Fires every second. preCloseFormSearch runs before Close, so the null timer tells
        /// FormClosing not to repeat the cleanup.
        /// </summary>
        private void TimerCheckToken_Tick(object sender, EventArgs e)
        {

            if (!myRenroLor.GetInstance().TokenConnected() || !myRenroLor.GetInstance().IsUserLogged(""))
            {
                this.preCloseFormSearch();
                this.Close();
            }
        }
        /// <summary>
        /// Dereferences timerCheckToken, so callers run it only while the timer exists. A running
        /// search is cancelled, and an exception from cancelling is logged instead of stopping the
        /// close.
        /// </summary>
        void preCloseFormSearch()
        {
            timerCheckToken.Stop();
            timerCheckToken.Dispose();
            timerCheckToken = null;
            if (this.se.NowStatus == SearchEngine.SearchStatus.Searching)
            {
                try
                {
                    this.cancelSearching();
                }
                catch (Exception ex)
                {
                    Log.WriteLog(Log.LogLevel.Error, "preCloseFormSearch#81", ex.Message);
                }

            }
        }
        private void FormSearch_FormClosing(System.Object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            this.is_closing = true;
            // A window closed by the user stops its token timer here; the timer's own close has
            // done so already.
            if (timerCheckToken != null) this.preCloseFormSearch();
            // Detaches the handler added in the constructor.
            WellemexAddIn.OnTokenPropertyChanged -= WellemexAddIn_OnTokenPropertyChanged;
        }
        private void WellemexAddIn_OnTokenPropertyChanged(object sender, EventArgs e)
        {

        }

        public void SearchFocus()
        {
            this.tbSearch.Focus();
        }

        /// <summary>
        /// Arguments are translation keys; some, like "SearchButton", are keys rather than display
        /// text.
        /// </summary>
        string tr(string text)
        {
            return Langs.GetQtText(text);
        }
        private void updateTranslations()
        {
            // txt_default_title must be set before updateAppTitle, which appends it.
            this.txt_default_title = tr("Search in Wellemex emails");
            this.updateAppTitle();
            this.updateSettingsButton(false);
            this.bSearch.Text = tr("SearchButton");
            chbShowFoundText.Text = tr("Show found text");
            chbInAllEmails.Text = tr("In all emails");
            labSearchIn.Text = tr("Search in");
            labSearchingMode.Text = tr("Searching mode");
            chbShowAdvSets.Text = tr("Show Wellemex emails with Advanced settings (non-searchable)");
            chbByTimeLong.Text = tr("Search by date");
            chbByRecOrSender.Text = tr("ByRecipientSender");
            labSearchFrom.Text = tr("from_date");
            labSearchTo.Text = tr("to_date");
            chbSearchInAtts.Text = tr("SearchAlsoInTheContentOfAttachments");
            chbShowDestrEmails.Text = tr("MarkDestructibleEmails");
            butDestroyEmails.Text = tr("DestroySelectedeMailsOnRecipientsSide");
        }
        /// <summary>
        /// Used only for an owner-drawn list. It draws the image whose index is in SubItem.Tag (0
        /// when absent), fills selected cells, and draws the text offset by the image width plus 2
        /// px, white on selection and black otherwise.
        /// </summary>
        private void LvSearch_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            e.DrawBackground();

            Size imgSize = lvSearch.SmallImageList.ImageSize;

            int i_ix = 0;
            if (e.SubItem.Tag != null)
            {
                i_ix = (int)(e.SubItem.Tag);
            }

            Bitmap icon = (Bitmap)lvSearch.SmallImageList.Images[i_ix];

            Rectangle imgRect = new Rectangle(e.Bounds.Location, imgSize);

            bool isSelected = e.ItemState.HasFlag(ListViewItemStates.Selected);

            if (isSelected) e.Graphics.FillRectangle(Brushes.CornflowerBlue, e.Bounds);

            if (icon != null)
            {
                e.Graphics.DrawImage(icon, imgRect);
            }

            e.Graphics.DrawString(e.SubItem.Text, lvSearch.Font,

                  isSelected ? Brushes.White : Brushes.Black,
                  e.Bounds.X + imgSize.Width + 2, e.Bounds.Y + 2);
        }

        /// <summary>
        /// Rows and headers use default drawing; only subitems are custom-drawn.
        /// </summary>
        private void LvSearch_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
            e.DrawDefault = true;
        }

        private void LvSearch_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
        }

        /// <summary>
        /// Each change here raises its own handler, so clearing while a search is paused also
        /// cancels that search through searchFilterChanged.
        /// </summary>
        private void setDefaultSearch()
        {
            tbSearch.Text = "";
            chbInAllEmails.Checked = false;
            chbShowAdvSets.Checked = false;
            chbByTimeLong.Checked = false;
            chbByRecOrSender.Checked = false;

            tbSearchFromTo.Text = "";
            cbSearchMode.SelectedIndex = 0;
            cbSearchFolder.SelectedIndex = 0;
        }
        /// <summary>
        /// Null or empty text always falls back to the default title. ("Paused", true) gives
        /// "Paused - " plus the default title; with useDefault false the text is shown alone.
        /// </summary>
        private void updateAppTitle(string text = null, bool useDefault = true)
        {
            if (string.IsNullOrEmpty(text)) useDefault = true;
            if (useDefault)
            {
                if (!string.IsNullOrEmpty(text))
                {
                    text = $"{text} - ";
                }
                text += txt_default_title;
            }
            this.Text = text;
        }
        /// <summary>
        /// Item order in cbSearchFolder and cbSearchMode must match the SearchFolders and
        /// SearchModes values, because __searching casts SelectedIndex straight to them.
        /// selectedFolderName also switches on indexes 0–2.
        /// </summary>
        private void prepareGui()
        {
            this.panSet_minus = this.Height - (this.panSet.Height + this.panResult.Height);

            this.cbSearchFolder.Items.Clear();
            this.cbSearchFolder.Items.Add(tr("Current folder"));
            this.cbSearchFolder.Items.Add(tr("Select the folder"));
            this.cbSearchFolder.Items.Add(tr("Current mailbox"));

            this.cbSearchMode.Items.Clear();
            this.cbSearchMode.Items.Add(tr("Exact expression"));
            this.cbSearchMode.Items.Add(tr("There must be all the words"));
            this.cbSearchMode.Items.Add(tr("There must be at least one word"));

            // li collects the day count for each cbSearchLong item at the same index.
            List<int> li = new List<int>();
            this.cbSearchLong.Items.Clear();
            this.cbSearchLong.Items.Add(tr("CustomSelection"));
            li.Add(0);
            this.cbSearchLong.Items.Add(tr("Last week"));
            li.Add(7);
            this.cbSearchLong.Items.Add(tr("Last month"));
            li.Add(31);
            this.cbSearchLong.Items.Add(tr("Last 2 months"));
            li.Add(62);
            this.cbSearchLong.Items.Add(tr("Last 3 months"));
            li.Add(93);
            this.cbSearchLong.Items.Add(tr("Last 6 months"));
            li.Add(183);
            this.cbSearchLong.Items.Add(tr("Last year"));
            li.Add(365);

            searchLastDays = li.ToArray();


            this.setDefaultSearch();

            toolTipInfo.SetToolTip(this.butFilterClear, Langs.GetQtText("Delete search conditions"));

            this.cbSearchLong.Enabled = false;

            this.chbSearchInAtts.Checked = true;
            // Raises cbSearchLong_SelectedIndexChanged, which checks chbByTimeLong and fills the
            // pickers for the last 7 days. The next line unchecks it, so the dates start prefilled
            // but hidden.
            this.cbSearchLong.SelectedIndex = 1; // týden
            this.chbByTimeLong.Checked = false;

            this.updateGui_SearchByTimeLong();
            this.updateGui_SearchByRecOrSender();

            updateSearchLabel();
            // First call here measures the panel heights while sizeKoef is still 1,1.
            setSearchPanelVisible(false);


            this.cbSearchLong.Enabled = true;

        }
        /// <summary>
        /// Appends one of two Base64 strings, chosen by showSearch and decoded by
        /// Lib.StringFromBase64, after three spaces.
        /// </summary>
        private void updateSettingsButton(bool showSearch)
        {
            string txt = tr("button_searching");

            string secret = "4pa8";
            if (showSearch)
            {
                secret = "4pay";
            }
            txt = $"{txt}   {Lib.StringFromBase64(secret)}";
            this.butSettings.Text = txt;
        }
        /// <summary>
        /// folder comes from OnFolderSelected; otherwise the combo's selected item is used. When a
        /// folder name is present, the "SearchExpressionIn" format, with the name as {0}, replaces
        /// the plain label.
        /// </summary>
        private void updateSearchLabel(string folder = null)
        {

            if (string.IsNullOrEmpty(folder))
                folder = NLConvs.PString(cbSearchFolder.SelectedItem);
            labSearch.Text = Langs.GetQtText("SearchExpression");

            if (!string.IsNullOrEmpty(folder))
                labSearch.Text = string.Format(tr("SearchExpressionIn"), folder);
        }
        /// <summary>
        /// Maps the engine status onto the controls. Paused leaves the progress bar visible, and
        /// any other status changes nothing.
        /// </summary>
        private void setSearchingControls()
        {

            if (se == null) return;
            if (se.NowStatus == SearchEngine.SearchStatus.Searching)
            {
                this.updateAppTitle(tr("SearchingNow"), false);
                tbSearch.Enabled = false;
                pbSearch.Visible = true;
                butFilterClear.Enabled = false;
                bSearch.Text = tr("Pause");
                panSetSearch.Enabled = false;
                return;
            }
            if (se.NowStatus == SearchEngine.SearchStatus.Paused)
            {
                updateAppTitle(tr("Paused"), true);
                bSearch.Text = tr("Continue");
                panSetSearch.Enabled = true;
                tbSearch.Enabled = true;
                butFilterClear.Enabled = true;
                return;
            }
            if (se.NowStatus == SearchEngine.SearchStatus.None)
            {
                updateAppTitle();
                tbSearch.Enabled = true;
                panSetSearch.Enabled = true;
                butFilterClear.Enabled = true;
                pbSearch.Visible = false;
                bSearch.Text = tr("SearchButton");
            }
        }
        private void updateGui_SearchByTimeLong()
        {
            bool vis = chbByTimeLong.Checked;

            labSearchFrom.Visible = vis;
            dtpSearchFrom.Visible = vis;
            labSearchTo.Visible = vis;
            dtpSearchTo.Visible = vis;
        }

        private void updateGui_SearchByRecOrSender()
        {
            bool vis = chbByRecOrSender.Checked;
            tbSearchFromTo.Enabled = vis;
        }



        /// <summary>
        /// Searching becomes Paused, and Paused resumes by calling Searching again inside this
        /// click. Progress events pump messages through DoEvents, so a Pause click can arrive
        /// during that call. Otherwise a new search starts; whitespace-only text returns after the
        /// results have already been cleared.
        /// </summary>
        private void bSearch_Click(object sender, System.EventArgs e)
        {
            this.hideToolTip();
            if (se == null) return;

            if (se.NowStatus == SearchEngine.SearchStatus.Searching)
            {
                se.SetNowStatus(SearchEngine.SearchStatus.Paused);
                this.setSearchingControls();
                return;
            }
            if (se.NowStatus == SearchEngine.SearchStatus.Paused)
            {
                se.SetNowStatus(SearchEngine.SearchStatus.Searching);
                this.setSearchingControls();
                se.Searching();
                setSearchingControls();
                return;
            }
            if (!se.PrepareUser()) return;

            myListView.ClearRows();
            this.listFounds.Clear();
            this.listDestroyables.Clear();
            labProgress.Text = "";

  
            string search = tbSearch.Text.Trim();


            if (string.IsNullOrEmpty(search))
            {
                tbSearch.Focus();
                return;
            }

            lvSearch.Items.Clear();

            se.SetNowStatus(SearchEngine.SearchStatus.Searching);
            this.setSearchingControls();

            this.bSearch.Focus();

            this.__searching(search);

            setSearchingControls();
        }
        private void cancelSearching()
        {
            this.hideToolTip();

            // setSearchingControls then shows whatever status CancelSearch leaves.
            se.CancelSearch();

            setSearchingControls();
        }

        private void Se_OnFolderSelected(object sender, EventArgs e)
        {
            // The folder name arrives as the event sender.
            string s_folder = NLConvs.PString(sender);
            this.updateSearchLabel(s_folder);
        }

        private void Se_OnSearchProgress(object sender, EventArgs e)
        {
            // Progress arrives as the sender. Non-numeric values are ignored, and out-of-range
            // values are clamped; e.g. 130 becomes 100 and -5 becomes 0.
            string s_progress = "" + sender;
            if (string.IsNullOrEmpty(s_progress)) return;
            int progress = 0;
            if (!int.TryParse(s_progress, out progress)) return;

            if (progress < 0) progress = 0;
            if (progress > 100) progress = 100;

            this.pbSearch.Value = progress;

            if (!string.IsNullOrEmpty(se.GetProgressText))
                this.labProgress.Text = se.GetProgressText;

            this.updateAppTitle(se.GetAppText, false);

            // Lets the form repaint and handle clicks, such as Pause, while the search runs inside
            // a UI-thread call.
            Application.DoEvents();
        }

        /// <summary>
        /// Later checks override the background: an error gives OrangeRed over Red for
        /// non-searchable, which is over DarkRed for destroyable, which is over WhiteSmoke. A
        /// destroyable item with an error shows OrangeRed with yellow text and is still kept in
        /// listDestroyables.
        /// </summary>
        private void Se_OnEmailFound(object sender, EventArgs e)
        {
            FoundItem fi = sender as FoundItem;
            if (fi == null) return;

            listFounds.Add(fi);

            Color col_back = Color.White;
            Color col_fore = Color.Black;

            if (!fi.IsWellemexEmail)
                col_back = colBack_UnencryptedEmail;

            if (this.se.SetSearch_ShowDestroyableEmails && fi.IsDestroyableEmail)
            {
                col_back = colBack_DestroyableEmail;
                col_fore = colFore_DestroyableEmail;
                this.listDestroyables.Add(fi);
            }

            if (!fi.IsSearchable)
                col_back = Color.Red;

            if (fi.EmailError != 0)
                col_back = Color.OrangeRed;


            myListView.RowBackgroundColor = col_back;
            myListView.RowForegroudColor = col_fore;

            // The attachment column stays empty when the count is 0.
            string s_att = "";
            if (fi.GetNumberOfAttachments > 0)
            {
                s_att = "" + fi.GetNumberOfAttachments;
            }
            ListViewItem lvi = null;
            lvi = myListView.AddRowItem(fi,
            fi.From, fi.To, fi.Subject, fi.TimeReceived, s_att, fi.InFolder);

            // Owner-drawn rows need per-subitem styles so subitem colours and Tags are drawn
            // individually.
            if (this.lvSearch.OwnerDraw)
            {
                lvi.UseItemStyleForSubItems = false;
                lvi.Selected = false;
            }
        }

        // hlavni metoda
        void __searching(string search)
        {
            se.SetSearch_SelectFolder = (SearchEngine.SearchFolders)cbSearchFolder.SelectedIndex;
            se.SetSearch_SearchMode = (SearchEngine.SearchModes)cbSearchMode.SelectedIndex;

            se.SetSearch_InAllEmails = chbInAllEmails.Checked;
            se.SetSearch_ShowEmailsAdvSet = chbShowAdvSets.Checked;

            se.SetSearch_ShowDestroyableEmails = chbShowDestrEmails.Checked;
            se.SetSearch_InAttachments = this.chbSearchInAtts.Checked;

            se.SetSearch_ByRecipientOrSender = null;
            if (chbByRecOrSender.Checked)
            {
                se.SetSearch_ByRecipientOrSender = tbSearchFromTo.Text;
            }

            se.SetSearch_DateFrom = DateTime.MinValue;
            se.SetSearch_DateTo = DateTime.MinValue;

            if (chbByTimeLong.Checked)
            {
                se.SetSearch_DateFrom = dtpSearchFrom.Value.Date;
                se.SetSearch_DateTo = dtpSearchTo.Value.Date;
            }

            // prepare main searching objects from the main GUI form.

            if (se.PrepareObjectsForSearching(search))
            {
                se.Searching();
            }
        }

        /// <summary>
        /// Passes the selected found item to SearchEngineApp.CallOnEmailSelected; nothing happens
        /// without a selection.
        /// </summary>
        private void lbResult_DoubleClick(object sender, EventArgs e)
        {
            FoundItem fi = myListView.GetSelectedItem(true) as FoundItem;
            if (fi == null) return;


            SearchEngineApp.Instance.CallOnEmailSelected(fi);
        }
        private void lvSearch_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Sort type is autodetected per column on each header click.
            this.myListView.SortListView(e.Column, NLListViewCreator.SortDataTypes.Autodetect, true, true);
        }

        private void lvSearch_DoubleClick(object sender, EventArgs e)
        {
            FoundItem fi = myListView.GetSelectedItem(true) as FoundItem;
            if (fi == null) return;



            SearchEngineApp.Instance.CallOnEmailSelected(fi);
        }

        /// <summary>
        /// Starts true, so width events raised while the form is built are ignored until GuiReady.
        /// </summary>
        bool disable_ColumnChanged = true;
        private void lvSearch_SizeChanged(object sender, EventArgs e)
        {
            if (this.myListView == null) return;

            // Guard keeps the automatic percent re-layout from being saved as a user change.
            disable_ColumnChanged = true;
            this.myListView.UpdateWidthAuto();
            disable_ColumnChanged = false;
        }
        /// <summary>
        /// Saves widths under the list name plus selectedFolderName. In mode 0 each Outlook folder
        /// therefore keeps its own widths. Widening column 0 above zero first calls
        /// ResetColumnsWidths under the guard.
        /// </summary>
        private void lvSearch_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {

            if (!gui_is_ready || disable_ColumnChanged) return;


            if (e.ColumnIndex == 0)
            {
                disable_ColumnChanged = true;
                try
                {
                    if (lvSearch.Columns[0].Width > 0)
                        myListView.ResetColumnsWidths();
                }
                catch { }
                disable_ColumnChanged = false;
            }

            string s_widths = this.myListView.SaveColumnsWidths();
            RenroLor.WellemexRegistry.SetListViewCols(this.lvSearch.Name,
                this.selectedFolderName(), s_widths);

        }
        private void lvSearch_ColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
        {

            // Column 0 cannot be dragged wider than 40; e.g. a drag to 120 sets 40 and cancels the
            // change.
            if (e.ColumnIndex == 0 && e.NewWidth > 40)
            {
                e.NewWidth = 40;
                e.Cancel = true;

            }
        }

        // registry for col widths..
        string selectedFolderName()
        {
            // Index 0 reads the active explorer's current folder, index 1 the label text set after
            // manual selection, and index 2 an empty name.
            string s = "";
            switch (cbSearchFolder.SelectedIndex)
            {
                case 0: s = (Globals.WellemexAddIn.Application.ActiveExplorer().
                        CurrentFolder as Outlook.Folder).Name;
                    break;
                case 1: s = labSearch.Text;
                    break;
                case 2: s = "";
                    break;
            }

            return s;
        }
        private void lvSearch_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.hideToolTip();

            toolTipInfo.IsBalloon = false;

            // Position is taken before the null check so the tooltip opens at the cursor's height.
            Point mp = this.lvSearch.PointToClient(Cursor.Position);

            FoundItem fi = myListView.GetSelectedItem(true) as FoundItem;
            if (fi == null) return;

            string s = Langs.GetQtText("FoundTextPreviewDisabled");
            // Items with errors always show TextAround. Others show it only when "Show found text"
            // is checked, with tabs and line breaks turned into spaces; otherwise the "preview
            // disabled" text appears. Empty text shows nothing.
            if (!fi.IsAnyError)
            {
                if (this.chbShowFoundText.Checked)
                {
                    s = fi.TextAround;
                    s = s.Replace("\t", " ").Replace("\r", " ").Replace("\n", " ");
                }
            }
            else
            {
                s = fi.TextAround;
            }
            if (string.IsNullOrEmpty(s)) return;

            // Placed 40 px from the list's right edge and shown for 60 seconds.
            toolTipInfo.Show(s,
                this.lvSearch, this.lvSearch.Width - 40, mp.Y, 60000);
        }
        /// <summary>
        /// Converts designer pixels to scaled ones, truncating; e.g. 55 at factor 1.5 gives 82.
        /// </summary>
        int getHeightByKoef(int h)
        {
            return (int)((float)h * this.sizeKoef.Height);
        }
        void setSearchPanelVisible(bool showSearch)
        {

            if (panSetHeight_Small <= 0)
            {
                // Collapsed height keeps only the search box plus 8 px margin; expanded height is
                // the designer height of panSet.
                panSetHeight_Small = (int)(this.tbSearch.Bottom + (8));
                panSetHeight_Large = this.panSet.Height;
            }

            if (!showSearch)
            {
                this.panSet.Height = getHeightByKoef(panSetHeight_Small);
                this.panResult.Top = this.panSet.Bottom + 8;


            }
            else
            {
                this.panSet.Height = getHeightByKoef(panSetHeight_Large);
                this.panResult.Top = this.panSet.Bottom + 8;
            }
            // panResult gets the rest of the form height after panSet and the fixed panSet_minus.
            this.panResult.Height = this.Height - (this.panSet.Height + this.panSet_minus);
            this.panSetSearch.Visible = showSearch;
            this.updateSettingsButton(showSearch);
        }
        private void butSettings_Click(object sender, EventArgs e)
        {
            // Toggling first and then reading Visible back makes the click switch between the two
            // sizes.
            panSetSearch.Visible = !panSetSearch.Visible;
            this.setSearchPanelVisible(this.panSetSearch.Visible);
        }

        /// <summary>
        /// Acts only on a paused search. The status is set to Searching first so CancelSearch sees
        /// a running search, and that search is then discarded. In other states the change simply
        /// applies to the next search.
        /// </summary>
        private void searchFilterChanged()
        {
            if (se == null) return;
            if (se.NowStatus == SearchEngine.SearchStatus.Paused)
            {
                se.SetNowStatus(SearchEngine.SearchStatus.Searching);
                cancelSearching();
                setSearchingControls();
                return;
            }
        }

        private void chbShowFoundText_CheckedChanged(object sender, EventArgs e)
        {
            this.hideToolTip();
        }
        private void cbSearchFolder_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.searchFilterChanged();
            this.updateSearchLabel();
            // Index 1 asks the engine for a manual folder choice, which may raise OnFolderSelected
            // and relabel the search box.
            if (this.cbSearchFolder.SelectedIndex == 1)
            {
                this.se.SelectFolderByManual();
            }
        }
        private void cbSearchMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.searchFilterChanged();
        }
        private void chbInAllEmails_CheckedChanged(object sender, EventArgs e)
        {
            this.searchFilterChanged();
        }
        private void chbShowAdvSets_CheckedChanged(object sender, EventArgs e)
        {
            this.searchFilterChanged();
        }
        private void tbSearchFromTo_TextChanged(object sender, EventArgs e)
        {
            this.searchFilterChanged();
        }

        private void tbSearch_TextChanged(object sender, EventArgs e)
        {
            this.searchFilterChanged();
        }

        private void chbByTimeLong_CheckedChanged(object sender, EventArgs e)
        {
            this.searchFilterChanged();
            updateGui_SearchByTimeLong();
        }
        private void chbByRecOrSender_CheckedChanged(object sender, EventArgs e)
        {
            this.searchFilterChanged();
            updateGui_SearchByRecOrSender();
        }


        private void cbSearchLong_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skipped while a date picker is resetting this combo to index 0.
            if (this.disable_comboset) return;
            this.searchFilterChanged();

            chbByTimeLong.Checked = true;

            updateGui_SearchByTimeLong();

            // Index 0 (custom) only enables the date filter and keeps the current dates.
            if (cbSearchLong.SelectedIndex <= 0) return;

            // Stops the date handlers from switching the combo back to custom. For example, "Last
            // 3 months" gives 93 days back from now.
            disable_dates = true;
            dtpSearchTo.Value = DateTime.Now;

            int daysback = 0;
            if (cbSearchLong.SelectedIndex > 0)
            {
                daysback = searchLastDays[cbSearchLong.SelectedIndex];
            }
            dtpSearchFrom.Value = DateTime.Now.AddDays(-daysback);
            disable_dates = false;
        }

        private void dtpSearchFrom_ValueChanged(object sender, EventArgs e)
        {
            if (this.disable_dates) return;
            this.searchFilterChanged();

            // Keeps from ≤ to by moving the end date. The end handler then sees equal dates and
            // changes nothing further.
            if (dtpSearchFrom.Value > dtpSearchTo.Value)
            {
                dtpSearchTo.Value = dtpSearchFrom.Value;
            }

            // Any manual date edit marks the range as custom selection.
            disable_comboset = true;
            if (cbSearchLong.Enabled)
                cbSearchLong.SelectedIndex = 0;
            disable_comboset = false;
        }

        private void dtpSearchTo_ValueChanged(object sender, EventArgs e)
        {
            if (this.disable_dates) return;
            this.searchFilterChanged();
            if (dtpSearchTo.Value < dtpSearchFrom.Value)
            {
                dtpSearchFrom.Value = dtpSearchTo.Value;
            }

            disable_comboset = true;
            // Sets custom only when not already selected, avoiding a redundant
            // SelectedIndexChanged.
            if (cbSearchLong.Enabled && cbSearchLong.SelectedIndex != 0)
                cbSearchLong.SelectedIndex = 0;
            disable_comboset = false;
        }

        private void hideToolTip()
        {
            if (this.lvSearch == null) return;
            this.toolTipInfo.Hide(this.lvSearch);
        }

        private void chbShowDestrEmails_CheckedChanged(object sender, EventArgs e)
        {

        }




        private void butDestroyEmails_Click(object sender, EventArgs e)
        {

        }



        /// <summary>
        /// Enter starts, pauses or resumes exactly like the Search button; the handler ignores its
        /// null arguments.
        /// </summary>
        private void tbSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Return)
            {


                bSearch_Click(null, null);
                return;
            }


        }

        /// <summary>
        /// Resets every filter and the search text to their defaults.
        /// </summary>
        private void butFilterClear_Click(object sender, EventArgs e)
        {
            setDefaultSearch();
        }

        private void FormSearch_Activated(object sender, EventArgs e)
        {
            if (se == null) return;


        }

        private void FormSearch_Deactivate(object sender, EventArgs e)
        {
            if (se == null) return;

        }

        /// <summary>
        /// Returns true only when a search is running and the form is not closing. In that case the
        /// search is paused, a notice is shown and the window is minimized.
        /// </summary>
        internal bool CheckRunningSearchForCancel()
        {
            if (se == null) return false;
            if (se.NowStatus != SearchEngine.SearchStatus.Searching) return false;
            if (this.is_closing) return false;

            this.se.SetNowStatus(SearchEngine.SearchStatus.Paused);
            this.setSearchingControls();

            MessageBox.Show(this, Langs.GetQtText("SearchAbortedDueToExitingTheSearchWindow"),
                "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

            this.WindowState = FormWindowState.Minimized;

            return true;
        }

        /// <summary>
        /// Saves only in the normal window state, as "width,height", e.g. "746,632".
        /// </summary>
        private void FormSearch_ResizeEnd(object sender, EventArgs e)
        {
            if (this.WindowState != FormWindowState.Normal) return;
            string s_size = $"{this.Width},{this.Height}";
            WellemexRegistry.SetControlSize(this.Name, s_size);
        }
        /// <summary>
        /// Rejects missing, malformed or too-small sizes; e.g. "500,700" fails because 500 is below
        /// the minimum width of 589. Unparsable numbers become 0 and fail the same way.
        /// </summary>
        private bool restoreFormSize()
        {
            string s_size = WellemexRegistry.GetControlSize(this.Name);
            if (string.IsNullOrEmpty(s_size)) return false;

            try
            {
                string[] vals = s_size.Split(',');
                if (vals.Length < 2) return false;

                int w = NLConvs.PInt(vals[0], 0);
                int h = NLConvs.PInt(vals[1], 0);

                if (w < this.MinimumSize.Width || h < this.MinimumSize.Height) return false;

                this.Size = new Size(w, h);
                return true;
            }
            catch { }
            return false;
        }
    }
}
