namespace MelroNix
{
    partial class SettingForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingForm));
            this.chbDecryptTime = new System.Windows.Forms.CheckBox();
            this.decryptTimeFrom = new System.Windows.Forms.DateTimePicker();
            this.lblDecryptTimeFrom = new System.Windows.Forms.Label();
            this.lblDecryptTimeTo = new System.Windows.Forms.Label();
            this.chbDecryptCount = new System.Windows.Forms.CheckBox();
            this.decryptCount = new System.Windows.Forms.NumericUpDown();
            this.buttonOK = new System.Windows.Forms.Button();
            this.butStorno = new System.Windows.Forms.Button();
            this.panelTime = new System.Windows.Forms.Panel();
            this.decryptTimeTo = new System.Windows.Forms.DateTimePicker();
            this.panelDecryptCount = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.chbDeniableMail = new System.Windows.Forms.CheckBox();
            this.panelChbDecryptCount = new System.Windows.Forms.Panel();
            this.panelButtons = new System.Windows.Forms.Panel();
            this.deniableMsg = new System.Windows.Forms.TextBox();
            this.panelKestrel = new System.Windows.Forms.Panel();
            this.attTextBox = new System.Windows.Forms.TextBox();
            this.attBox = new System.Windows.Forms.PictureBox();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panelHard = new System.Windows.Forms.Panel();
            this.chbDecryptCountForMe = new System.Windows.Forms.CheckBox();
            this.secproGroupBox = new System.Windows.Forms.GroupBox();
            this.secpro3 = new System.Windows.Forms.RadioButton();
            this.secpro1 = new System.Windows.Forms.RadioButton();
            this.secpro2 = new System.Windows.Forms.RadioButton();
            this.panelCloseWindow = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.closeWindow = new System.Windows.Forms.NumericUpDown();
            this.chbCloseWindow = new System.Windows.Forms.CheckBox();
            this.chbNoReply = new System.Windows.Forms.CheckBox();
            this.chbDestroyableMail = new System.Windows.Forms.CheckBox();
            this.panelChbCloseWindow = new System.Windows.Forms.Panel();
            this.panelVIP = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.decryptCount)).BeginInit();
            this.panelTime.SuspendLayout();
            this.panelDecryptCount.SuspendLayout();
            this.panelChbDecryptCount.SuspendLayout();
            this.panelButtons.SuspendLayout();
            this.panelKestrel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.attBox)).BeginInit();
            this.panel3.SuspendLayout();
            this.panelHard.SuspendLayout();
            this.secproGroupBox.SuspendLayout();
            this.panelCloseWindow.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.closeWindow)).BeginInit();
            this.panelChbCloseWindow.SuspendLayout();
            this.panelVIP.SuspendLayout();
            this.SuspendLayout();
            // 
            // chbDecryptTime
            // 
            this.chbDecryptTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.chbDecryptTime.Location = new System.Drawing.Point(22, 23);
            this.chbDecryptTime.Name = "chbDecryptTime";
            this.chbDecryptTime.Size = new System.Drawing.Size(243, 22);
            this.chbDecryptTime.TabIndex = 0;
            this.chbDecryptTime.Text = "Možno odemknout v rozmezí";
            this.chbDecryptTime.UseVisualStyleBackColor = true;
            this.chbDecryptTime.CheckedChanged += new System.EventHandler(this.chbDecryptTime_CheckedChanged);
            // 
            // decryptTimeFrom
            // 
            this.decryptTimeFrom.CustomFormat = "dd.MM.yyyy HH:mm";
            this.decryptTimeFrom.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.decryptTimeFrom.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.decryptTimeFrom.Location = new System.Drawing.Point(62, 8);
            this.decryptTimeFrom.Name = "decryptTimeFrom";
            this.decryptTimeFrom.Size = new System.Drawing.Size(159, 23);
            this.decryptTimeFrom.TabIndex = 1;
            // 
            // lblDecryptTimeFrom
            // 
            this.lblDecryptTimeFrom.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lblDecryptTimeFrom.Location = new System.Drawing.Point(3, 12);
            this.lblDecryptTimeFrom.Name = "lblDecryptTimeFrom";
            this.lblDecryptTimeFrom.Size = new System.Drawing.Size(52, 18);
            this.lblDecryptTimeFrom.TabIndex = 2;
            this.lblDecryptTimeFrom.Text = "od";
            this.lblDecryptTimeFrom.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblDecryptTimeTo
            // 
            this.lblDecryptTimeTo.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lblDecryptTimeTo.Location = new System.Drawing.Point(237, 11);
            this.lblDecryptTimeTo.Name = "lblDecryptTimeTo";
            this.lblDecryptTimeTo.Size = new System.Drawing.Size(31, 18);
            this.lblDecryptTimeTo.TabIndex = 3;
            this.lblDecryptTimeTo.Text = "do";
            // 
            // chbDecryptCount
            // 
            this.chbDecryptCount.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.chbDecryptCount.Location = new System.Drawing.Point(4, 14);
            this.chbDecryptCount.Name = "chbDecryptCount";
            this.chbDecryptCount.Size = new System.Drawing.Size(249, 22);
            this.chbDecryptCount.TabIndex = 5;
            this.chbDecryptCount.Text = "Omezit počet odemknutí na";
            this.chbDecryptCount.UseVisualStyleBackColor = true;
            this.chbDecryptCount.CheckedChanged += new System.EventHandler(this.chbDecryptCount_CheckedChanged);
            // 
            // decryptCount
            // 
            this.decryptCount.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.decryptCount.Location = new System.Drawing.Point(6, 8);
            this.decryptCount.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.decryptCount.Name = "decryptCount";
            this.decryptCount.Size = new System.Drawing.Size(46, 23);
            this.decryptCount.TabIndex = 6;
            this.decryptCount.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.decryptCount.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // buttonOK
            // 
            this.buttonOK.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(21)))), ((int)(((byte)(40)))), ((int)(((byte)(100)))));
            this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.buttonOK.ForeColor = System.Drawing.Color.White;
            this.buttonOK.Location = new System.Drawing.Point(23, 1);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(85, 30);
            this.buttonOK.TabIndex = 7;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = false;
            this.buttonOK.Click += new System.EventHandler(this.button1_Click);
            // 
            // butStorno
            // 
            this.butStorno.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(21)))), ((int)(((byte)(40)))), ((int)(((byte)(100)))));
            this.butStorno.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.butStorno.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.butStorno.ForeColor = System.Drawing.Color.White;
            this.butStorno.Location = new System.Drawing.Point(114, 1);
            this.butStorno.Name = "butStorno";
            this.butStorno.Size = new System.Drawing.Size(75, 30);
            this.butStorno.TabIndex = 8;
            this.butStorno.Text = "Cancel";
            this.butStorno.UseVisualStyleBackColor = false;
            this.butStorno.Click += new System.EventHandler(this.button2_Click);
            // 
            // panelTime
            // 
            this.panelTime.Controls.Add(this.decryptTimeTo);
            this.panelTime.Controls.Add(this.lblDecryptTimeTo);
            this.panelTime.Controls.Add(this.lblDecryptTimeFrom);
            this.panelTime.Controls.Add(this.decryptTimeFrom);
            this.panelTime.Enabled = false;
            this.panelTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.panelTime.Location = new System.Drawing.Point(268, 13);
            this.panelTime.Name = "panelTime";
            this.panelTime.Size = new System.Drawing.Size(441, 43);
            this.panelTime.TabIndex = 12;
            // 
            // decryptTimeTo
            // 
            this.decryptTimeTo.CustomFormat = "dd.MM.yyyy HH:mm";
            this.decryptTimeTo.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.decryptTimeTo.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.decryptTimeTo.Location = new System.Drawing.Point(268, 8);
            this.decryptTimeTo.Name = "decryptTimeTo";
            this.decryptTimeTo.Size = new System.Drawing.Size(159, 23);
            this.decryptTimeTo.TabIndex = 4;
            // 
            // panelDecryptCount
            // 
            this.panelDecryptCount.Controls.Add(this.decryptCount);
            this.panelDecryptCount.Enabled = false;
            this.panelDecryptCount.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.panelDecryptCount.Location = new System.Drawing.Point(253, 6);
            this.panelDecryptCount.Name = "panelDecryptCount";
            this.panelDecryptCount.Size = new System.Drawing.Size(72, 42);
            this.panelDecryptCount.TabIndex = 13;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(223)))), ((int)(((byte)(223)))));
            this.panel2.Location = new System.Drawing.Point(0, -1);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(776, 2);
            this.panel2.TabIndex = 14;
            // 
            // chbDeniableMail
            // 
            this.chbDeniableMail.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.chbDeniableMail.Location = new System.Drawing.Point(10, 0);
            this.chbDeniableMail.Name = "chbDeniableMail";
            this.chbDeniableMail.Size = new System.Drawing.Size(339, 22);
            this.chbDeniableMail.TabIndex = 22;
            this.chbDeniableMail.Text = "Popíratelný email";
            this.chbDeniableMail.UseVisualStyleBackColor = true;
            this.chbDeniableMail.CheckedChanged += new System.EventHandler(this.chbDeniableMail_CheckedChanged);
            // 
            // panelChbDecryptCount
            // 
            this.panelChbDecryptCount.Controls.Add(this.chbDecryptCount);
            this.panelChbDecryptCount.Controls.Add(this.panelDecryptCount);
            this.panelChbDecryptCount.Location = new System.Drawing.Point(6, 3);
            this.panelChbDecryptCount.Name = "panelChbDecryptCount";
            this.panelChbDecryptCount.Size = new System.Drawing.Size(346, 48);
            this.panelChbDecryptCount.TabIndex = 19;
            this.panelChbDecryptCount.Visible = false;
            // 
            // panelButtons
            // 
            this.panelButtons.Controls.Add(this.buttonOK);
            this.panelButtons.Controls.Add(this.butStorno);
            this.panelButtons.Location = new System.Drawing.Point(573, 429);
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new System.Drawing.Size(200, 42);
            this.panelButtons.TabIndex = 17;
            // 
            // deniableMsg
            // 
            this.deniableMsg.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.deniableMsg.Enabled = false;
            this.deniableMsg.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.deniableMsg.Location = new System.Drawing.Point(12, 29);
            this.deniableMsg.Multiline = true;
            this.deniableMsg.Name = "deniableMsg";
            this.deniableMsg.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.deniableMsg.Size = new System.Drawing.Size(738, 78);
            this.deniableMsg.TabIndex = 23;
            // 
            // panelKestrel
            // 
            this.panelKestrel.Controls.Add(this.attTextBox);
            this.panelKestrel.Controls.Add(this.attBox);
            this.panelKestrel.Controls.Add(this.deniableMsg);
            this.panelKestrel.Controls.Add(this.chbDeniableMail);
            this.panelKestrel.Location = new System.Drawing.Point(12, 310);
            this.panelKestrel.Name = "panelKestrel";
            this.panelKestrel.Size = new System.Drawing.Size(761, 118);
            this.panelKestrel.TabIndex = 24;
            // 
            // attTextBox
            // 
            this.attTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.attTextBox.Enabled = false;
            this.attTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.attTextBox.Location = new System.Drawing.Point(364, 0);
            this.attTextBox.Name = "attTextBox";
            this.attTextBox.ReadOnly = true;
            this.attTextBox.Size = new System.Drawing.Size(360, 24);
            this.attTextBox.TabIndex = 25;
            this.attTextBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.attTextBox_click);
            // 
            // attBox
            // 
            this.attBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.attBox.Enabled = false;
            this.attBox.Image = global::MelroNix.Properties.Resources.att;
            this.attBox.InitialImage = null;
            this.attBox.Location = new System.Drawing.Point(730, 0);
            this.attBox.Name = "attBox";
            this.attBox.Size = new System.Drawing.Size(20, 20);
            this.attBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.attBox.TabIndex = 24;
            this.attBox.TabStop = false;
            this.attBox.Click += new System.EventHandler(this.attBox_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.chbDecryptCountForMe);
            this.panel3.Controls.Add(this.panelHard);
            this.panel3.Controls.Add(this.chbDecryptTime);
            this.panel3.Controls.Add(this.panelTime);
            this.panel3.Controls.Add(this.panelButtons);
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(776, 471);
            this.panel3.TabIndex = 25;
            // 
            // panelHard
            // 
            this.panelHard.Controls.Add(this.panelChbDecryptCount);
            this.panelHard.Controls.Add(this.secproGroupBox);
            this.panelHard.Location = new System.Drawing.Point(12, 56);
            this.panelHard.Name = "panelHard";
            this.panelHard.Size = new System.Drawing.Size(761, 186);
            this.panelHard.TabIndex = 4;
            this.panelHard.Visible = false;
            // 
            // chbDecryptCountForMe
            // 
            this.chbDecryptCountForMe.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.chbDecryptCountForMe.Location = new System.Drawing.Point(22, 261);
            this.chbDecryptCountForMe.Name = "chbDecryptCountForMe";
            this.chbDecryptCountForMe.Size = new System.Drawing.Size(342, 22);
            this.chbDecryptCountForMe.TabIndex = 22;
            this.chbDecryptCountForMe.Text = "Omezovat počet odemknutí i pro mne";
            this.chbDecryptCountForMe.UseVisualStyleBackColor = true;
            this.chbDecryptCountForMe.CheckedChanged += new System.EventHandler(this.chDecryptCountForMe_CheckedChanged);
            // 
            // secproGroupBox
            // 
            this.secproGroupBox.Controls.Add(this.secpro3);
            this.secproGroupBox.Controls.Add(this.secpro1);
            this.secproGroupBox.Controls.Add(this.secpro2);
            this.secproGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.secproGroupBox.Location = new System.Drawing.Point(358, 9);
            this.secproGroupBox.Name = "secproGroupBox";
            this.secproGroupBox.Size = new System.Drawing.Size(392, 151);
            this.secproGroupBox.TabIndex = 3;
            this.secproGroupBox.TabStop = false;
            this.secproGroupBox.Text = "Security profile";
            // 
            // secpro3
            // 
            this.secpro3.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.secpro3.Location = new System.Drawing.Point(9, 93);
            this.secpro3.Name = "secpro3";
            this.secpro3.Size = new System.Drawing.Size(377, 48);
            this.secpro3.TabIndex = 2;
            this.secpro3.TabStop = true;
            this.secpro3.Text = "radioButton2";
            this.secpro3.UseVisualStyleBackColor = true;
            // 
            // secpro1
            // 
            this.secpro1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.secpro1.Location = new System.Drawing.Point(9, 33);
            this.secpro1.Name = "secpro1";
            this.secpro1.Size = new System.Drawing.Size(377, 22);
            this.secpro1.TabIndex = 0;
            this.secpro1.TabStop = true;
            this.secpro1.Text = "radioButton1";
            this.secpro1.UseVisualStyleBackColor = true;
            // 
            // secpro2
            // 
            this.secpro2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.secpro2.Location = new System.Drawing.Point(9, 69);
            this.secpro2.Name = "secpro2";
            this.secpro2.Size = new System.Drawing.Size(377, 22);
            this.secpro2.TabIndex = 1;
            this.secpro2.TabStop = true;
            this.secpro2.Text = "radioButton2";
            this.secpro2.UseVisualStyleBackColor = true;
            // 
            // panelCloseWindow
            // 
            this.panelCloseWindow.Controls.Add(this.closeWindow);
            this.panelCloseWindow.Controls.Add(this.label1);
            this.panelCloseWindow.Enabled = false;
            this.panelCloseWindow.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.panelCloseWindow.Location = new System.Drawing.Point(249, 4);
            this.panelCloseWindow.Name = "panelCloseWindow";
            this.panelCloseWindow.Size = new System.Drawing.Size(82, 42);
            this.panelCloseWindow.TabIndex = 14;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label1.Location = new System.Drawing.Point(59, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(15, 17);
            this.label1.TabIndex = 17;
            this.label1.Text = "s";
            // 
            // closeWindow
            // 
            this.closeWindow.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.closeWindow.Location = new System.Drawing.Point(9, 9);
            this.closeWindow.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.closeWindow.Name = "closeWindow";
            this.closeWindow.Size = new System.Drawing.Size(46, 23);
            this.closeWindow.TabIndex = 6;
            this.closeWindow.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.closeWindow.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            // 
            // chbCloseWindow
            // 
            this.chbCloseWindow.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.chbCloseWindow.Location = new System.Drawing.Point(3, 10);
            this.chbCloseWindow.Name = "chbCloseWindow";
            this.chbCloseWindow.Size = new System.Drawing.Size(248, 22);
            this.chbCloseWindow.TabIndex = 18;
            this.chbCloseWindow.Text = "Zavřít okno emailu po";
            this.chbCloseWindow.UseVisualStyleBackColor = true;
            this.chbCloseWindow.CheckedChanged += new System.EventHandler(this.chbCloseWindow_CheckedChanged);
            // 
            // chbNoReply
            // 
            this.chbNoReply.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.chbNoReply.Location = new System.Drawing.Point(9, 55);
            this.chbNoReply.Name = "chbNoReply";
            this.chbNoReply.Size = new System.Drawing.Size(339, 22);
            this.chbNoReply.TabIndex = 16;
            this.chbNoReply.Text = "Zakázat odpověď a přeposlání";
            this.chbNoReply.UseVisualStyleBackColor = true;
            // 
            // chbDestroyableMail
            // 
            this.chbDestroyableMail.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.chbDestroyableMail.Location = new System.Drawing.Point(9, 100);
            this.chbDestroyableMail.Name = "chbDestroyableMail";
            this.chbDestroyableMail.Size = new System.Drawing.Size(342, 22);
            this.chbDestroyableMail.TabIndex = 21;
            this.chbDestroyableMail.Text = "Povolit zničení emailu i u příjemce";
            this.chbDestroyableMail.UseVisualStyleBackColor = true;
            // 
            // panelChbCloseWindow
            // 
            this.panelChbCloseWindow.Controls.Add(this.chbCloseWindow);
            this.panelChbCloseWindow.Controls.Add(this.panelCloseWindow);
            this.panelChbCloseWindow.Location = new System.Drawing.Point(6, -1);
            this.panelChbCloseWindow.Name = "panelChbCloseWindow";
            this.panelChbCloseWindow.Size = new System.Drawing.Size(342, 52);
            this.panelChbCloseWindow.TabIndex = 20;
            // 
            // panelVIP
            // 
            this.panelVIP.Controls.Add(this.chbDestroyableMail);
            this.panelVIP.Controls.Add(this.chbNoReply);
            this.panelVIP.Controls.Add(this.panelChbCloseWindow);
            this.panelVIP.Location = new System.Drawing.Point(13, 113);
            this.panelVIP.Name = "panelVIP";
            this.panelVIP.Size = new System.Drawing.Size(351, 134);
            this.panelVIP.TabIndex = 16;
            this.panelVIP.Visible = false;
            // 
            // SettingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(246)))), ((int)(((byte)(246)))));
            this.ClientSize = new System.Drawing.Size(776, 473);
            this.Controls.Add(this.panelVIP);
            this.Controls.Add(this.panelKestrel);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel3);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingForm";
            this.Text = "Setting";
            this.Load += new System.EventHandler(this.Form1_Load);
            ((System.ComponentModel.ISupportInitialize)(this.decryptCount)).EndInit();
            this.panelTime.ResumeLayout(false);
            this.panelDecryptCount.ResumeLayout(false);
            this.panelChbDecryptCount.ResumeLayout(false);
            this.panelButtons.ResumeLayout(false);
            this.panelKestrel.ResumeLayout(false);
            this.panelKestrel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.attBox)).EndInit();
            this.panel3.ResumeLayout(false);
            this.panelHard.ResumeLayout(false);
            this.secproGroupBox.ResumeLayout(false);
            this.panelCloseWindow.ResumeLayout(false);
            this.panelCloseWindow.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.closeWindow)).EndInit();
            this.panelChbCloseWindow.ResumeLayout(false);
            this.panelVIP.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.CheckBox chbDecryptTime;
        private System.Windows.Forms.DateTimePicker decryptTimeFrom;
        private System.Windows.Forms.Label lblDecryptTimeFrom;
        private System.Windows.Forms.Label lblDecryptTimeTo;
        private System.Windows.Forms.CheckBox chbDecryptCount;
        private System.Windows.Forms.NumericUpDown decryptCount;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button butStorno;
        private System.Windows.Forms.Panel panelTime;
        private System.Windows.Forms.Panel panelDecryptCount;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.DateTimePicker decryptTimeTo;
        private System.Windows.Forms.Panel panelChbDecryptCount;
        private System.Windows.Forms.Panel panelButtons;
        private System.Windows.Forms.CheckBox chbDeniableMail;
        private System.Windows.Forms.TextBox deniableMsg;
        private System.Windows.Forms.Panel panelKestrel;
        private System.Windows.Forms.PictureBox attBox;
        private System.Windows.Forms.TextBox attTextBox;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.GroupBox secproGroupBox;
        private System.Windows.Forms.RadioButton secpro1;
        private System.Windows.Forms.RadioButton secpro2;
        private System.Windows.Forms.RadioButton secpro3;
        private System.Windows.Forms.Panel panelHard;
        private System.Windows.Forms.CheckBox chbDecryptCountForMe;
        private System.Windows.Forms.Panel panelCloseWindow;
        private System.Windows.Forms.NumericUpDown closeWindow;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox chbCloseWindow;
        private System.Windows.Forms.CheckBox chbNoReply;
        private System.Windows.Forms.CheckBox chbDestroyableMail;
        private System.Windows.Forms.Panel panelChbCloseWindow;
        private System.Windows.Forms.Panel panelVIP;
    }
}
