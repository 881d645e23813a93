namespace LanraDor
{
    partial class FormWait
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormWait));
            this.waitFormLabel = new System.Windows.Forms.Label();
            this.labProgress = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.logoBox = new System.Windows.Forms.PictureBox();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.logoBox)).BeginInit();
            this.SuspendLayout();
            // 
            // waitFormLabel
            // 
            this.waitFormLabel.AllowDrop = true;
            this.waitFormLabel.Font = new System.Drawing.Font("Microsoft MHei", 27.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.waitFormLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(79)))), ((int)(((byte)(159)))));
            this.waitFormLabel.Location = new System.Drawing.Point(-6, 0);
            this.waitFormLabel.Name = "waitFormLabel";
            this.waitFormLabel.Size = new System.Drawing.Size(824, 111);
            this.waitFormLabel.TabIndex = 0;
            this.waitFormLabel.Text = "Please wait ...";
            this.waitFormLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.waitFormLabel.Click += new System.EventHandler(this.label1_Click);
            // 
            // labProgress
            // 
            this.labProgress.AllowDrop = true;
            this.labProgress.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labProgress.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(7)))), ((int)(((byte)(126)))), ((int)(((byte)(168)))));
            this.labProgress.Location = new System.Drawing.Point(723, 38);
            this.labProgress.Name = "labProgress";
            this.labProgress.Size = new System.Drawing.Size(87, 40);
            this.labProgress.TabIndex = 1;
            this.labProgress.Text = "0 %";
            this.labProgress.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.labProgress.Visible = false;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.logoBox);
            this.panel1.Controls.Add(this.labProgress);
            this.panel1.Controls.Add(this.waitFormLabel);
            this.panel1.Location = new System.Drawing.Point(1, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(823, 113);
            this.panel1.TabIndex = 3;
            // 
            // logoBox
            // 
            this.logoBox.Image = Icons.wellemex_ikona_logo;
            this.logoBox.Location = new System.Drawing.Point(33, 31);
            this.logoBox.Name = "logoBox";
            this.logoBox.Size = new System.Drawing.Size(185, 51);
            this.logoBox.TabIndex = 2;
            this.logoBox.TabStop = false;
            // 
            // FormWait
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(246)))), ((int)(((byte)(246)))));
            this.ClientSize = new System.Drawing.Size(826, 115);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormWait";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "myTalkey";
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.logoBox)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label waitFormLabel;
        private System.Windows.Forms.Label labProgress;
        private System.Windows.Forms.PictureBox logoBox;
        private System.Windows.Forms.Panel panel1;
    }
}
