namespace LanraDor
{
    partial class FormEnterPin
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormEnterPin));
            this.panGuiLeft = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panWarn = new System.Windows.Forms.Panel();
            this.labEnterPinWarn = new System.Windows.Forms.Label();
            this.panWarnImage = new System.Windows.Forms.Panel();
            this.butBack = new System.Windows.Forms.Button();
            this.tbPin = new System.Windows.Forms.TextBox();
            this.labGuiEnterPin = new System.Windows.Forms.Label();
            this.butLogin = new System.Windows.Forms.Button();
            this.panGuiTop = new System.Windows.Forms.Panel();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.logoBox = new System.Windows.Forms.PictureBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.panWarn.SuspendLayout();
            this.panGuiTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.logoBox)).BeginInit();
            this.SuspendLayout();
            // 
            // panGuiLeft
            // 
            this.panGuiLeft.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.panGuiLeft.Location = new System.Drawing.Point(158, 30);
            this.panGuiLeft.Name = "panGuiLeft";
            this.panGuiLeft.Size = new System.Drawing.Size(26, 236);
            this.panGuiLeft.TabIndex = 1;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(246)))), ((int)(((byte)(246)))));
            this.panel1.Controls.Add(this.panWarn);
            this.panel1.Controls.Add(this.butBack);
            this.panel1.Controls.Add(this.tbPin);
            this.panel1.Controls.Add(this.labGuiEnterPin);
            this.panel1.Controls.Add(this.butLogin);
            this.panel1.Location = new System.Drawing.Point(0, 111);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(520, 227);
            this.panel1.TabIndex = 2;
            // 
            // panWarn
            // 
            this.panWarn.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panWarn.Controls.Add(this.labEnterPinWarn);
            this.panWarn.Controls.Add(this.panWarnImage);
            this.panWarn.Controls.Add(this.panGuiLeft);
            this.panWarn.Location = new System.Drawing.Point(24, 89);
            this.panWarn.Name = "panWarn";
            this.panWarn.Size = new System.Drawing.Size(468, 60);
            this.panWarn.TabIndex = 12;
            this.panWarn.Visible = false;
            // 
            // labEnterPinWarn
            // 
            this.labEnterPinWarn.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labEnterPinWarn.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labEnterPinWarn.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(7)))), ((int)(((byte)(57)))));
            this.labEnterPinWarn.Location = new System.Drawing.Point(61, 6);
            this.labEnterPinWarn.Name = "labEnterPinWarn";
            this.labEnterPinWarn.Size = new System.Drawing.Size(394, 46);
            this.labEnterPinWarn.TabIndex = 10;
            this.labEnterPinWarn.Text = "Varovani ...";
            // 
            // panWarnImage
            // 
            this.panWarnImage.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panWarnImage.Location = new System.Drawing.Point(3, 6);
            this.panWarnImage.Name = "panWarnImage";
            this.panWarnImage.Size = new System.Drawing.Size(52, 46);
            this.panWarnImage.TabIndex = 11;
            // 
            // butBack
            // 
            this.butBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.butBack.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(7)))), ((int)(((byte)(126)))), ((int)(((byte)(168)))));
            this.butBack.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.butBack.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.butBack.ForeColor = System.Drawing.Color.White;
            this.butBack.Location = new System.Drawing.Point(24, 166);
            this.butBack.Name = "butBack";
            this.butBack.Size = new System.Drawing.Size(111, 38);
            this.butBack.TabIndex = 9;
            this.butBack.Text = "<< Zpět";
            this.butBack.UseVisualStyleBackColor = false;
            this.butBack.Click += new System.EventHandler(this.butBack_Click);
            // 
            // tbPin
            // 
            this.tbPin.Font = new System.Drawing.Font("Verdana", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.tbPin.Location = new System.Drawing.Point(279, 47);
            this.tbPin.MaxLength = 15;
            this.tbPin.Name = "tbPin";
            this.tbPin.PasswordChar = '*';
            this.tbPin.Size = new System.Drawing.Size(213, 31);
            this.tbPin.TabIndex = 8;
            this.tbPin.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.tbPin.TextChanged += new System.EventHandler(this.tbPin_TextChanged);
            this.tbPin.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbPin_KeyDown);
            // 
            // labGuiEnterPin
            // 
            this.labGuiEnterPin.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labGuiEnterPin.Location = new System.Drawing.Point(31, 50);
            this.labGuiEnterPin.Name = "labGuiEnterPin";
            this.labGuiEnterPin.Size = new System.Drawing.Size(174, 27);
            this.labGuiEnterPin.TabIndex = 7;
            this.labGuiEnterPin.Text = "Zadejte heslo";
            // 
            // butLogin
            // 
            this.butLogin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.butLogin.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(7)))), ((int)(((byte)(126)))), ((int)(((byte)(168)))));
            this.butLogin.Enabled = false;
            this.butLogin.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.butLogin.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.butLogin.ForeColor = System.Drawing.Color.White;
            this.butLogin.Location = new System.Drawing.Point(297, 166);
            this.butLogin.Name = "butLogin";
            this.butLogin.Size = new System.Drawing.Size(195, 38);
            this.butLogin.TabIndex = 6;
            this.butLogin.Text = "Přihlásit se do Talkey";
            this.butLogin.UseVisualStyleBackColor = false;
            this.butLogin.Click += new System.EventHandler(this.butGo_Click);
            // 
            // panGuiTop
            // 
            this.panGuiTop.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panGuiTop.BackColor = System.Drawing.Color.White;
            this.panGuiTop.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panGuiTop.Controls.Add(this.pictureBox2);
            this.panGuiTop.Controls.Add(this.logoBox);
            this.panGuiTop.Location = new System.Drawing.Point(0, 0);
            this.panGuiTop.Name = "panGuiTop";
            this.panGuiTop.Size = new System.Drawing.Size(520, 110);
            this.panGuiTop.TabIndex = 0;
            this.panGuiTop.Paint += new System.Windows.Forms.PaintEventHandler(this.panGuiTop_Paint);
            this.panGuiTop.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panGuiTop_MouseDown);
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.Location = new System.Drawing.Point(265, 39);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(227, 39);
            this.pictureBox2.TabIndex = 11;
            this.pictureBox2.TabStop = false;
            // 
            // logoBox
            // 
            this.logoBox.Image = ((System.Drawing.Image)(resources.GetObject("logoBox.Image")));
            this.logoBox.InitialImage = null;
            this.logoBox.Location = new System.Drawing.Point(24, 30);
            this.logoBox.Name = "logoBox";
            this.logoBox.Size = new System.Drawing.Size(185, 50);
            this.logoBox.TabIndex = 10;
            this.logoBox.TabStop = false;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(223)))), ((int)(((byte)(223)))));
            this.panel2.Location = new System.Drawing.Point(0, 111);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(520, 2);
            this.panel2.TabIndex = 3;
            // 
            // FormEnterPin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(243)))), ((int)(((byte)(245)))));
            this.ClientSize = new System.Drawing.Size(518, 338);
            this.ControlBox = false;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panGuiTop);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormEnterPin";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panWarn.ResumeLayout(false);
            this.panGuiTop.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.logoBox)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panGuiLeft;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label labGuiEnterPin;
        private System.Windows.Forms.TextBox tbPin;
        private System.Windows.Forms.Button butBack;
        private System.Windows.Forms.Button butLogin;
        private System.Windows.Forms.Panel panWarn;
        private System.Windows.Forms.Label labEnterPinWarn;
        private System.Windows.Forms.Panel panWarnImage;
        private System.Windows.Forms.Panel panGuiTop;
        private System.Windows.Forms.PictureBox logoBox;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Panel panel2;
    }
}
