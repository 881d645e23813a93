namespace MelroNix.Searching
{
    partial class FormSearch
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSearch));
            this.labSearch = new System.Windows.Forms.Label();
            this.tbSearch = new System.Windows.Forms.TextBox();
            this.pbSearch = new System.Windows.Forms.ProgressBar();
            this.lvSearch = new System.Windows.Forms.ListView();
            this.labProgress = new System.Windows.Forms.Label();
            this.panSet = new System.Windows.Forms.Panel();
            this.butFilterClear = new System.Windows.Forms.Button();
            this.butSettings = new System.Windows.Forms.Button();
            this.panSetSearch = new System.Windows.Forms.Panel();
            this.chbSearchInAtts = new System.Windows.Forms.CheckBox();
            this.butDestroyEmails = new System.Windows.Forms.Button();
            this.chbShowDestrEmails = new System.Windows.Forms.CheckBox();
            this.dtpSearchTo = new System.Windows.Forms.DateTimePicker();
            this.labSearchTo = new System.Windows.Forms.Label();
            this.chbShowAdvSets = new System.Windows.Forms.CheckBox();
            this.chbShowFoundText = new System.Windows.Forms.CheckBox();
            this.labSearchIn = new System.Windows.Forms.Label();
            this.tbSearchFromTo = new System.Windows.Forms.TextBox();
            this.cbSearchFolder = new System.Windows.Forms.ComboBox();
            this.chbByRecOrSender = new System.Windows.Forms.CheckBox();
            this.dtpSearchFrom = new System.Windows.Forms.DateTimePicker();
            this.labSearchingMode = new System.Windows.Forms.Label();
            this.labSearchFrom = new System.Windows.Forms.Label();
            this.cbSearchMode = new System.Windows.Forms.ComboBox();
            this.cbSearchLong = new System.Windows.Forms.ComboBox();
            this.chbInAllEmails = new System.Windows.Forms.CheckBox();
            this.chbByTimeLong = new System.Windows.Forms.CheckBox();
            this.panResult = new System.Windows.Forms.Panel();
            this.bSearch = new System.Windows.Forms.Button();
            this.toolTipInfo = new System.Windows.Forms.ToolTip(this.components);
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.panSet.SuspendLayout();
            this.panSetSearch.SuspendLayout();
            this.panResult.SuspendLayout();
            this.SuspendLayout();
            // 
            // labSearch
            // 
            this.labSearch.AutoSize = true;
            this.labSearch.Location = new System.Drawing.Point(8, 3);
            this.labSearch.Name = "labSearch";
            this.labSearch.Size = new System.Drawing.Size(57, 17);
            this.labSearch.TabIndex = 0;
            this.labSearch.Text = "Search:";
            // 
            // tbSearch
            // 
            this.tbSearch.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbSearch.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F);
            this.tbSearch.Location = new System.Drawing.Point(8, 23);
            this.tbSearch.Name = "tbSearch";
            this.tbSearch.Size = new System.Drawing.Size(512, 24);
            this.tbSearch.TabIndex = 1;
            this.tbSearch.TextChanged += new System.EventHandler(this.tbSearch_TextChanged);
            this.tbSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbSearch_KeyDown);
            // 
            // pbSearch
            // 
            this.pbSearch.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pbSearch.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(7)))), ((int)(((byte)(126)))), ((int)(((byte)(168)))));
            this.pbSearch.Location = new System.Drawing.Point(8, 291);
            this.pbSearch.Name = "pbSearch";
            this.pbSearch.Size = new System.Drawing.Size(730, 8);
            this.pbSearch.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.pbSearch.TabIndex = 3;
            // 
            // lvSearch
            // 
            this.lvSearch.AllowColumnReorder = true;
            this.lvSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvSearch.HideSelection = false;
            this.lvSearch.Location = new System.Drawing.Point(8, 18);
            this.lvSearch.MultiSelect = false;
            this.lvSearch.Name = "lvSearch";
            this.lvSearch.Size = new System.Drawing.Size(730, 273);
            this.lvSearch.TabIndex = 5;
            this.lvSearch.UseCompatibleStateImageBehavior = false;
            this.lvSearch.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvSearch_ColumnClick);
            this.lvSearch.ColumnWidthChanged += new System.Windows.Forms.ColumnWidthChangedEventHandler(this.lvSearch_ColumnWidthChanged);
            this.lvSearch.ColumnWidthChanging += new System.Windows.Forms.ColumnWidthChangingEventHandler(this.lvSearch_ColumnWidthChanging);
            this.lvSearch.SelectedIndexChanged += new System.EventHandler(this.lvSearch_SelectedIndexChanged);
            this.lvSearch.SizeChanged += new System.EventHandler(this.lvSearch_SizeChanged);
            this.lvSearch.DoubleClick += new System.EventHandler(this.lvSearch_DoubleClick);
            // 
            // labProgress
            // 
            this.labProgress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labProgress.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.labProgress.Location = new System.Drawing.Point(5, 302);
            this.labProgress.Name = "labProgress";
            this.labProgress.Size = new System.Drawing.Size(571, 24);
            this.labProgress.TabIndex = 6;
            this.labProgress.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panSet
            // 
            this.panSet.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panSet.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(246)))), ((int)(((byte)(246)))));
            this.panSet.Controls.Add(this.butFilterClear);
            this.panSet.Controls.Add(this.butSettings);
            this.panSet.Controls.Add(this.panSetSearch);
            this.panSet.Controls.Add(this.tbSearch);
            this.panSet.Controls.Add(this.labSearch);
            this.panSet.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.panSet.Location = new System.Drawing.Point(0, 0);
            this.panSet.Name = "panSet";
            this.panSet.Size = new System.Drawing.Size(745, 253);
            this.panSet.TabIndex = 8;
            // 
            // butFilterClear
            // 
            this.butFilterClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.butFilterClear.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(21)))), ((int)(((byte)(40)))), ((int)(((byte)(100)))));
            this.butFilterClear.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.butFilterClear.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.butFilterClear.ForeColor = System.Drawing.Color.White;
            this.butFilterClear.Location = new System.Drawing.Point(526, 23);
            this.butFilterClear.Name = "butFilterClear";
            this.butFilterClear.Size = new System.Drawing.Size(25, 24);
            this.butFilterClear.TabIndex = 19;
            this.butFilterClear.Text = "X";
            this.butFilterClear.UseVisualStyleBackColor = false;
            this.butFilterClear.Click += new System.EventHandler(this.butFilterClear_Click);
            // 
            // butSettings
            // 
            this.butSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.butSettings.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(21)))), ((int)(((byte)(40)))), ((int)(((byte)(100)))));
            this.butSettings.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.butSettings.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.butSettings.ForeColor = System.Drawing.Color.White;
            this.butSettings.Location = new System.Drawing.Point(557, 23);
            this.butSettings.Name = "butSettings";
            this.butSettings.Size = new System.Drawing.Size(185, 24);
            this.butSettings.TabIndex = 16;
            this.butSettings.Text = "Možnosti vyhledávání ▼";
            this.butSettings.UseVisualStyleBackColor = false;
            this.butSettings.Click += new System.EventHandler(this.butSettings_Click);
            // 
            // panSetSearch
            // 
            this.panSetSearch.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panSetSearch.Controls.Add(this.chbSearchInAtts);
            this.panSetSearch.Controls.Add(this.butDestroyEmails);
            this.panSetSearch.Controls.Add(this.chbShowDestrEmails);
            this.panSetSearch.Controls.Add(this.dtpSearchTo);
            this.panSetSearch.Controls.Add(this.labSearchTo);
            this.panSetSearch.Controls.Add(this.chbShowAdvSets);
            this.panSetSearch.Controls.Add(this.chbShowFoundText);
            this.panSetSearch.Controls.Add(this.labSearchIn);
            this.panSetSearch.Controls.Add(this.tbSearchFromTo);
            this.panSetSearch.Controls.Add(this.cbSearchFolder);
            this.panSetSearch.Controls.Add(this.chbByRecOrSender);
            this.panSetSearch.Controls.Add(this.dtpSearchFrom);
            this.panSetSearch.Controls.Add(this.labSearchingMode);
            this.panSetSearch.Controls.Add(this.labSearchFrom);
            this.panSetSearch.Controls.Add(this.cbSearchMode);
            this.panSetSearch.Controls.Add(this.cbSearchLong);
            this.panSetSearch.Controls.Add(this.chbInAllEmails);
            this.panSetSearch.Controls.Add(this.chbByTimeLong);
            this.panSetSearch.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.panSetSearch.Location = new System.Drawing.Point(3, 51);
            this.panSetSearch.Name = "panSetSearch";
            this.panSetSearch.Size = new System.Drawing.Size(739, 199);
            this.panSetSearch.TabIndex = 18;
            // 
            // chbSearchInAtts
            // 
            this.chbSearchInAtts.AutoSize = true;
            this.chbSearchInAtts.Location = new System.Drawing.Point(12, 173);
            this.chbSearchInAtts.Name = "chbSearchInAtts";
            this.chbSearchInAtts.Size = new System.Drawing.Size(277, 21);
            this.chbSearchInAtts.TabIndex = 22;
            this.chbSearchInAtts.Text = "SearchAlsoInTheContentOfAttachments";
            this.chbSearchInAtts.UseVisualStyleBackColor = true;
            // 
            // butDestroyEmails
            // 
            this.butDestroyEmails.Location = new System.Drawing.Point(657, 62);
            this.butDestroyEmails.Name = "butDestroyEmails";
            this.butDestroyEmails.Size = new System.Drawing.Size(300, 23);
            this.butDestroyEmails.TabIndex = 21;
            this.butDestroyEmails.Text = "Destroy selected e-mails on recipient\'s side";
            this.butDestroyEmails.UseVisualStyleBackColor = true;
            this.butDestroyEmails.Visible = false;
            this.butDestroyEmails.Click += new System.EventHandler(this.butDestroyEmails_Click);
            // 
            // chbShowDestrEmails
            // 
            this.chbShowDestrEmails.AutoSize = true;
            this.chbShowDestrEmails.Location = new System.Drawing.Point(657, 39);
            this.chbShowDestrEmails.Name = "chbShowDestrEmails";
            this.chbShowDestrEmails.Size = new System.Drawing.Size(179, 21);
            this.chbShowDestrEmails.TabIndex = 20;
            this.chbShowDestrEmails.Text = "Mark destructible emails";
            this.chbShowDestrEmails.UseVisualStyleBackColor = true;
            this.chbShowDestrEmails.Visible = false;
            this.chbShowDestrEmails.CheckedChanged += new System.EventHandler(this.chbShowDestrEmails_CheckedChanged);
            // 
            // dtpSearchTo
            // 
            this.dtpSearchTo.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpSearchTo.Location = new System.Drawing.Point(576, 116);
            this.dtpSearchTo.Name = "dtpSearchTo";
            this.dtpSearchTo.Size = new System.Drawing.Size(107, 23);
            this.dtpSearchTo.TabIndex = 19;
            this.dtpSearchTo.ValueChanged += new System.EventHandler(this.dtpSearchTo_ValueChanged);
            // 
            // labSearchTo
            // 
            this.labSearchTo.Location = new System.Drawing.Point(539, 115);
            this.labSearchTo.Name = "labSearchTo";
            this.labSearchTo.Size = new System.Drawing.Size(31, 24);
            this.labSearchTo.TabIndex = 18;
            this.labSearchTo.Text = "to";
            this.labSearchTo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // chbShowAdvSets
            // 
            this.chbShowAdvSets.AutoSize = true;
            this.chbShowAdvSets.Location = new System.Drawing.Point(12, 92);
            this.chbShowAdvSets.Name = "chbShowAdvSets";
            this.chbShowAdvSets.Size = new System.Drawing.Size(299, 21);
            this.chbShowAdvSets.TabIndex = 17;
            this.chbShowAdvSets.Text = "Show Wellemex emails with Advanced settings";
            this.chbShowAdvSets.UseVisualStyleBackColor = true;
            this.chbShowAdvSets.CheckedChanged += new System.EventHandler(this.chbShowAdvSets_CheckedChanged);
            // 
            // chbShowFoundText
            // 
            this.chbShowFoundText.Location = new System.Drawing.Point(481, 12);
            this.chbShowFoundText.Name = "chbShowFoundText";
            this.chbShowFoundText.Size = new System.Drawing.Size(250, 21);
            this.chbShowFoundText.TabIndex = 8;
            this.chbShowFoundText.Text = "Show found text";
            this.chbShowFoundText.UseVisualStyleBackColor = true;
            this.chbShowFoundText.CheckedChanged += new System.EventHandler(this.chbShowFoundText_CheckedChanged);
            // 
            // labSearchIn
            // 
            this.labSearchIn.Location = new System.Drawing.Point(9, 13);
            this.labSearchIn.Name = "labSearchIn";
            this.labSearchIn.Size = new System.Drawing.Size(97, 17);
            this.labSearchIn.TabIndex = 3;
            this.labSearchIn.Text = "Search in";
            this.labSearchIn.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tbSearchFromTo
            // 
            this.tbSearchFromTo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F);
            this.tbSearchFromTo.Location = new System.Drawing.Point(205, 143);
            this.tbSearchFromTo.Name = "tbSearchFromTo";
            this.tbSearchFromTo.Size = new System.Drawing.Size(175, 24);
            this.tbSearchFromTo.TabIndex = 16;
            this.tbSearchFromTo.TextChanged += new System.EventHandler(this.tbSearchFromTo_TextChanged);
            // 
            // cbSearchFolder
            // 
            this.cbSearchFolder.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSearchFolder.FormattingEnabled = true;
            this.cbSearchFolder.Location = new System.Drawing.Point(138, 9);
            this.cbSearchFolder.Name = "cbSearchFolder";
            this.cbSearchFolder.Size = new System.Drawing.Size(324, 24);
            this.cbSearchFolder.TabIndex = 4;
            this.cbSearchFolder.SelectedIndexChanged += new System.EventHandler(this.cbSearchFolder_SelectedIndexChanged);
            // 
            // chbByRecOrSender
            // 
            this.chbByRecOrSender.AutoSize = true;
            this.chbByRecOrSender.Location = new System.Drawing.Point(12, 146);
            this.chbByRecOrSender.Name = "chbByRecOrSender";
            this.chbByRecOrSender.Size = new System.Drawing.Size(149, 21);
            this.chbByRecOrSender.TabIndex = 15;
            this.chbByRecOrSender.Text = "By recipient/sender";
            this.chbByRecOrSender.UseVisualStyleBackColor = true;
            this.chbByRecOrSender.CheckedChanged += new System.EventHandler(this.chbByRecOrSender_CheckedChanged);
            // 
            // dtpSearchFrom
            // 
            this.dtpSearchFrom.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpSearchFrom.Location = new System.Drawing.Point(426, 117);
            this.dtpSearchFrom.Name = "dtpSearchFrom";
            this.dtpSearchFrom.Size = new System.Drawing.Size(107, 23);
            this.dtpSearchFrom.TabIndex = 14;
            this.dtpSearchFrom.ValueChanged += new System.EventHandler(this.dtpSearchFrom_ValueChanged);
            // 
            // labSearchingMode
            // 
            this.labSearchingMode.AutoSize = true;
            this.labSearchingMode.Location = new System.Drawing.Point(9, 39);
            this.labSearchingMode.Name = "labSearchingMode";
            this.labSearchingMode.Size = new System.Drawing.Size(111, 17);
            this.labSearchingMode.TabIndex = 6;
            this.labSearchingMode.Text = "Searching mode";
            this.labSearchingMode.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labSearchFrom
            // 
            this.labSearchFrom.Location = new System.Drawing.Point(386, 115);
            this.labSearchFrom.Name = "labSearchFrom";
            this.labSearchFrom.Size = new System.Drawing.Size(36, 24);
            this.labSearchFrom.TabIndex = 13;
            this.labSearchFrom.Text = "from";
            this.labSearchFrom.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cbSearchMode
            // 
            this.cbSearchMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSearchMode.FormattingEnabled = true;
            this.cbSearchMode.Location = new System.Drawing.Point(138, 36);
            this.cbSearchMode.Name = "cbSearchMode";
            this.cbSearchMode.Size = new System.Drawing.Size(324, 24);
            this.cbSearchMode.TabIndex = 7;
            this.cbSearchMode.SelectedIndexChanged += new System.EventHandler(this.cbSearchMode_SelectedIndexChanged);
            // 
            // cbSearchLong
            // 
            this.cbSearchLong.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSearchLong.FormattingEnabled = true;
            this.cbSearchLong.Location = new System.Drawing.Point(205, 116);
            this.cbSearchLong.Name = "cbSearchLong";
            this.cbSearchLong.Size = new System.Drawing.Size(175, 24);
            this.cbSearchLong.TabIndex = 12;
            this.cbSearchLong.SelectedIndexChanged += new System.EventHandler(this.cbSearchLong_SelectedIndexChanged);
            // 
            // chbInAllEmails
            // 
            this.chbInAllEmails.AutoSize = true;
            this.chbInAllEmails.Location = new System.Drawing.Point(12, 65);
            this.chbInAllEmails.Name = "chbInAllEmails";
            this.chbInAllEmails.Size = new System.Drawing.Size(100, 21);
            this.chbInAllEmails.TabIndex = 10;
            this.chbInAllEmails.Text = "In all emails";
            this.chbInAllEmails.UseVisualStyleBackColor = true;
            this.chbInAllEmails.CheckedChanged += new System.EventHandler(this.chbInAllEmails_CheckedChanged);
            // 
            // chbByTimeLong
            // 
            this.chbByTimeLong.AutoSize = true;
            this.chbByTimeLong.Location = new System.Drawing.Point(12, 119);
            this.chbByTimeLong.Name = "chbByTimeLong";
            this.chbByTimeLong.Size = new System.Drawing.Size(123, 21);
            this.chbByTimeLong.TabIndex = 11;
            this.chbByTimeLong.Text = "Search by date";
            this.chbByTimeLong.UseVisualStyleBackColor = true;
            this.chbByTimeLong.CheckedChanged += new System.EventHandler(this.chbByTimeLong_CheckedChanged);
            // 
            // panResult
            // 
            this.panResult.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panResult.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(246)))), ((int)(((byte)(246)))));
            this.panResult.Controls.Add(this.bSearch);
            this.panResult.Controls.Add(this.lvSearch);
            this.panResult.Controls.Add(this.pbSearch);
            this.panResult.Controls.Add(this.labProgress);
            this.panResult.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.panResult.Location = new System.Drawing.Point(0, 259);
            this.panResult.Name = "panResult";
            this.panResult.Size = new System.Drawing.Size(745, 332);
            this.panResult.TabIndex = 9;
            // 
            // bSearch
            // 
            this.bSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bSearch.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(21)))), ((int)(((byte)(40)))), ((int)(((byte)(100)))));
            this.bSearch.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bSearch.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.bSearch.ForeColor = System.Drawing.Color.White;
            this.bSearch.Location = new System.Drawing.Point(582, 302);
            this.bSearch.Name = "bSearch";
            this.bSearch.Size = new System.Drawing.Size(156, 24);
            this.bSearch.TabIndex = 17;
            this.bSearch.Text = "Search >>";
            this.bSearch.UseVisualStyleBackColor = false;
            this.bSearch.Click += new System.EventHandler(this.bSearch_Click);
            // 
            // toolTipInfo
            // 
            this.toolTipInfo.AutomaticDelay = 0;
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "ik_att16.png");
            // 
            // FormSearch
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(246)))), ((int)(((byte)(246)))));
            this.ClientSize = new System.Drawing.Size(746, 593);
            this.Controls.Add(this.panResult);
            this.Controls.Add(this.panSet);
            this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(589, 393);
            this.Name = "FormSearch";
            this.Text = "Searching ...";
            this.Activated += new System.EventHandler(this.FormSearch_Activated);
            this.Deactivate += new System.EventHandler(this.FormSearch_Deactivate);
            this.ResizeEnd += new System.EventHandler(this.FormSearch_ResizeEnd);
            this.panSet.ResumeLayout(false);
            this.panSet.PerformLayout();
            this.panSetSearch.ResumeLayout(false);
            this.panSetSearch.PerformLayout();
            this.panResult.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label labSearch;
        private System.Windows.Forms.TextBox tbSearch;
        private System.Windows.Forms.ProgressBar pbSearch;
        private System.Windows.Forms.ListView lvSearch;
        private System.Windows.Forms.Label labProgress;
        private System.Windows.Forms.Panel panSet;
        private System.Windows.Forms.ComboBox cbSearchFolder;
        private System.Windows.Forms.Label labSearchIn;
        private System.Windows.Forms.Panel panResult;
        private System.Windows.Forms.Label labSearchingMode;
        private System.Windows.Forms.CheckBox chbShowFoundText;
        private System.Windows.Forms.ComboBox cbSearchMode;
        private System.Windows.Forms.ToolTip toolTipInfo;
        private System.Windows.Forms.CheckBox chbInAllEmails;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.Label labSearchFrom;
        private System.Windows.Forms.ComboBox cbSearchLong;
        private System.Windows.Forms.CheckBox chbByTimeLong;
        private System.Windows.Forms.DateTimePicker dtpSearchFrom;
        private System.Windows.Forms.TextBox tbSearchFromTo;
        private System.Windows.Forms.CheckBox chbByRecOrSender;
        private System.Windows.Forms.CheckBox chbShowAdvSets;
        private System.Windows.Forms.Panel panSetSearch;
        private System.Windows.Forms.DateTimePicker dtpSearchTo;
        private System.Windows.Forms.Label labSearchTo;
        private System.Windows.Forms.CheckBox chbShowDestrEmails;
        private System.Windows.Forms.Button butDestroyEmails;
        private System.Windows.Forms.Button butSettings;
        private System.Windows.Forms.Button bSearch;
        private System.Windows.Forms.Button butFilterClear;
        private System.Windows.Forms.CheckBox chbSearchInAtts;
    }
}
