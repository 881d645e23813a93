using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LanraDor 
{
    public partial class FormPlugToken 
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPlugToken));

            this.butClose = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.labPT_Info = new System.Windows.Forms.Label();
            this.panImgToken = new System.Windows.Forms.Panel();

            this.SuspendLayout();

            // 
            // butClose
            // 
            this.butClose.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(194, 199, 203);
            this.butClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.butClose.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));

            this.butClose.Location = new System.Drawing.Point(67, 165);
            this.butClose.Name = "butClose";
            this.butClose.Size = new System.Drawing.Size(156, 27);
            this.butClose.TabIndex = 1;
            this.butClose.Text = "OK";
            this.butClose.UseVisualStyleBackColor = true;
            this.butClose.Click += new System.EventHandler(this.butOk_Click);


            // 
            // labPT_Info
            // 
            this.labPT_Info.BackColor = System.Drawing.Color.Transparent;
            this.labPT_Info.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labPT_Info.Location = new System.Drawing.Point(12, 102);
            this.labPT_Info.Name = "labPT_Info";
            this.labPT_Info.Size = new System.Drawing.Size(271, 51);
            this.labPT_Info.TabIndex = 52;
            this.labPT_Info.Text = "Váš bezpečnostní myWellemex klíč musí být zasunut v počítači";
            this.labPT_Info.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // panImgToken
            // 
            this.panImgToken.BackColor = System.Drawing.Color.Transparent;
            this.panImgToken.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.panImgToken.Location = new System.Drawing.Point(123, 37);
            this.panImgToken.Name = "panImgToken";
            this.panImgToken.Size = new System.Drawing.Size(46, 46);
            this.panImgToken.TabIndex = 55;

            // 
            // FormPlugToken
            // 
            this.BackColor = System.Drawing.Color.White;

            this.ClientSize = new System.Drawing.Size(295, 218);

            this.Controls.Add(this.panImgToken);
            this.Controls.Add(this.labPT_Info);

            this.Controls.Add(this.butClose);

            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormPlugToken";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Upozornění";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormPlugToken_FormClosing);

            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pMain;
        private TalkeyGroupBox talkgbSettings;
        private System.Windows.Forms.Label labSetLang;

        private System.Windows.Forms.Button butChangePin;
        private System.Windows.Forms.Label labSetChangePin;

        private TalkeyComboBox talkcbSetLang;
        private System.Windows.Forms.Button butClose;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label labPT_Info;
        private System.Windows.Forms.Panel panImgToken;

    }
}
