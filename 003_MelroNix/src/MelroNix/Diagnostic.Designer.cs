namespace MelroNix
{
    partial class Diagnostic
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
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxAddress = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxAccounts = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textBoxSent = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.textBoxAtt = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.textBoxRdo = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.textBoxCerts = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(21, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(87, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Account address";
            // 
            // textBoxAddress
            // 
            this.textBoxAddress.Location = new System.Drawing.Point(115, 16);
            this.textBoxAddress.Name = "textBoxAddress";
            this.textBoxAddress.ReadOnly = true;
            this.textBoxAddress.Size = new System.Drawing.Size(461, 20);
            this.textBoxAddress.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(21, 56);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(52, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Accounts";
            // 
            // textBoxAccounts
            // 
            this.textBoxAccounts.Location = new System.Drawing.Point(115, 53);
            this.textBoxAccounts.Multiline = true;
            this.textBoxAccounts.Name = "textBoxAccounts";
            this.textBoxAccounts.ReadOnly = true;
            this.textBoxAccounts.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBoxAccounts.Size = new System.Drawing.Size(461, 110);
            this.textBoxAccounts.TabIndex = 3;
            this.textBoxAccounts.WordWrap = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(21, 214);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(49, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Mail sent";
            // 
            // textBoxSent
            // 
            this.textBoxSent.Location = new System.Drawing.Point(115, 211);
            this.textBoxSent.Name = "textBoxSent";
            this.textBoxSent.ReadOnly = true;
            this.textBoxSent.Size = new System.Drawing.Size(58, 20);
            this.textBoxSent.TabIndex = 5;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(501, 396);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 6;
            this.button1.Text = "Close";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(22, 176);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(83, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Mail Attachment";
            // 
            // textBoxAtt
            // 
            this.textBoxAtt.Location = new System.Drawing.Point(115, 176);
            this.textBoxAtt.Name = "textBoxAtt";
            this.textBoxAtt.ReadOnly = true;
            this.textBoxAtt.Size = new System.Drawing.Size(461, 20);
            this.textBoxAtt.TabIndex = 8;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(22, 248);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(68, 13);
            this.label5.TabIndex = 9;
            this.label5.Text = "RDO version";
            // 
            // textBoxRdo
            // 
            this.textBoxRdo.Location = new System.Drawing.Point(115, 245);
            this.textBoxRdo.Name = "textBoxRdo";
            this.textBoxRdo.ReadOnly = true;
            this.textBoxRdo.Size = new System.Drawing.Size(320, 20);
            this.textBoxRdo.TabIndex = 10;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(22, 280);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(59, 13);
            this.label6.TabIndex = 11;
            this.label6.Text = "Certificates";
            this.label6.Click += new System.EventHandler(this.label6_Click);
            // 
            // textBoxCerts
            // 
            this.textBoxCerts.Location = new System.Drawing.Point(115, 280);
            this.textBoxCerts.Multiline = true;
            this.textBoxCerts.Name = "textBoxCerts";
            this.textBoxCerts.ReadOnly = true;
            this.textBoxCerts.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBoxCerts.Size = new System.Drawing.Size(461, 107);
            this.textBoxCerts.TabIndex = 12;
            this.textBoxCerts.WordWrap = false;
            // 
            // Diagnostic
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(588, 427);
            this.Controls.Add(this.textBoxCerts);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.textBoxRdo);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.textBoxAtt);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.textBoxSent);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textBoxAccounts);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBoxAddress);
            this.Controls.Add(this.label1);
            this.Name = "Diagnostic";
            this.Text = "Diagnostic";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxAddress;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBoxAccounts;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textBoxSent;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox textBoxAtt;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox textBoxRdo;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox textBoxCerts;
    }
}
