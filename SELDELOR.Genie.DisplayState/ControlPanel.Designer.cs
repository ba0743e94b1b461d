#nullable disable
namespace SELDELOR.Genie.DisplayState;

partial class ControlPanel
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
        this.cboResident = new System.Windows.Forms.ComboBox();
        this.btnKill = new System.Windows.Forms.Button();
        this.btnResidentKeyIn = new System.Windows.Forms.Button();
        this.btnGo = new System.Windows.Forms.Button();
        this.btnNext = new System.Windows.Forms.Button();
        this.btnKeyOut = new System.Windows.Forms.Button();
        this.btnPhoneUp = new System.Windows.Forms.Button();
        this.btnPhoneDown = new System.Windows.Forms.Button();
        this.statusStrip = new System.Windows.Forms.StatusStrip();
        this.toolStripStatusStatus = new System.Windows.Forms.ToolStripStatusLabel();
        this.toolStripStatusApiUrl = new System.Windows.Forms.ToolStripStatusLabel();
        this.groupBoxKeyInOut = new System.Windows.Forms.GroupBox();
        this.btnManagerKeyIn = new System.Windows.Forms.Button();
        this.label3 = new System.Windows.Forms.Label();
        this.btnPhoneBook = new System.Windows.Forms.Button();
        this.btnAlbums = new System.Windows.Forms.Button();
        this.chkDebugVersion = new System.Windows.Forms.CheckBox();
        this.btnInfo = new System.Windows.Forms.Button();
        this.pnlTitle = new System.Windows.Forms.Panel();
        this.tbMachineName = new System.Windows.Forms.TextBox();
        this.label1 = new System.Windows.Forms.Label();
        this.label2 = new System.Windows.Forms.Label();
        this.tbKiosk = new System.Windows.Forms.TextBox();
        this.btnLaunch = new System.Windows.Forms.Button();
        this.statusStrip.SuspendLayout();
        this.groupBoxKeyInOut.SuspendLayout();
        this.pnlTitle.SuspendLayout();
        this.SuspendLayout();
        // 
        // cboResident
        // 
        this.cboResident.Enabled = false;
        this.cboResident.FormattingEnabled = true;
        this.cboResident.Location = new System.Drawing.Point(176, 46);
        this.cboResident.Margin = new System.Windows.Forms.Padding(4);
        this.cboResident.Name = "cboResident";
        this.cboResident.Size = new System.Drawing.Size(357, 33);
        this.cboResident.TabIndex = 4;
        this.cboResident.SelectedIndexChanged += new System.EventHandler(this.cboResident_SelectedIndexChanged);
        // 
        // btnKill
        // 
        this.btnKill.BackColor = System.Drawing.Color.Red;
        this.btnKill.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
        this.btnKill.ForeColor = System.Drawing.SystemColors.ButtonHighlight;
        this.btnKill.Location = new System.Drawing.Point(13, 102);
        this.btnKill.Margin = new System.Windows.Forms.Padding(4);
        this.btnKill.Name = "btnKill";
        this.btnKill.Size = new System.Drawing.Size(380, 153);
        this.btnKill.TabIndex = 2;
        this.btnKill.Text = "Kill Display";
        this.btnKill.UseVisualStyleBackColor = false;
        this.btnKill.Click += new System.EventHandler(this.btnKillDisplay_Click);
        // 
        // btnResidentKeyIn
        // 
        this.btnResidentKeyIn.BackColor = System.Drawing.SystemColors.Control;
        this.btnResidentKeyIn.Enabled = false;
        this.btnResidentKeyIn.Location = new System.Drawing.Point(552, 24);
        this.btnResidentKeyIn.Margin = new System.Windows.Forms.Padding(4);
        this.btnResidentKeyIn.Name = "btnResidentKeyIn";
        this.btnResidentKeyIn.Size = new System.Drawing.Size(136, 74);
        this.btnResidentKeyIn.TabIndex = 0;
        this.btnResidentKeyIn.Text = "Key In";
        this.btnResidentKeyIn.UseVisualStyleBackColor = false;
        this.btnResidentKeyIn.Click += new System.EventHandler(this.btnResidentKeyIn_Click);
        // 
        // btnGo
        // 
        this.btnGo.BackColor = System.Drawing.SystemColors.Control;
        this.btnGo.Enabled = false;
        this.btnGo.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        this.btnGo.ForeColor = System.Drawing.SystemColors.ActiveBorder;
        this.btnGo.Location = new System.Drawing.Point(13, 473);
        this.btnGo.Margin = new System.Windows.Forms.Padding(4);
        this.btnGo.Name = "btnGo";
        this.btnGo.Size = new System.Drawing.Size(239, 202);
        this.btnGo.TabIndex = 10;
        this.btnGo.Text = "Go";
        this.btnGo.UseVisualStyleBackColor = false;
        this.btnGo.Click += new System.EventHandler(this.btnGo_Click);
        // 
        // btnNext
        // 
        this.btnNext.BackColor = System.Drawing.SystemColors.Control;
        this.btnNext.Enabled = false;
        this.btnNext.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        this.btnNext.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
        this.btnNext.Location = new System.Drawing.Point(260, 473);
        this.btnNext.Margin = new System.Windows.Forms.Padding(4);
        this.btnNext.Name = "btnNext";
        this.btnNext.Size = new System.Drawing.Size(191, 182);
        this.btnNext.TabIndex = 11;
        this.btnNext.Text = "Next";
        this.btnNext.UseVisualStyleBackColor = false;
        this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
        // 
        // btnKeyOut
        // 
        this.btnKeyOut.BackColor = System.Drawing.SystemColors.Control;
        this.btnKeyOut.Enabled = false;
        this.btnKeyOut.Location = new System.Drawing.Point(552, 106);
        this.btnKeyOut.Margin = new System.Windows.Forms.Padding(4);
        this.btnKeyOut.Name = "btnKeyOut";
        this.btnKeyOut.Size = new System.Drawing.Size(136, 72);
        this.btnKeyOut.TabIndex = 14;
        this.btnKeyOut.Text = "Key Out";
        this.btnKeyOut.UseVisualStyleBackColor = false;
        this.btnKeyOut.Click += new System.EventHandler(this.btnKeyOut_Click);
        // 
        // btnPhoneUp
        // 
        this.btnPhoneUp.BackColor = System.Drawing.SystemColors.Control;
        this.btnPhoneUp.Location = new System.Drawing.Point(458, 473);
        this.btnPhoneUp.Margin = new System.Windows.Forms.Padding(4);
        this.btnPhoneUp.Name = "btnPhoneUp";
        this.btnPhoneUp.Size = new System.Drawing.Size(178, 100);
        this.btnPhoneUp.TabIndex = 16;
        this.btnPhoneUp.Text = "Handset Up";
        this.btnPhoneUp.UseVisualStyleBackColor = false;
        this.btnPhoneUp.Click += new System.EventHandler(this.btnPhoneUp_Click);
        // 
        // btnPhoneDown
        // 
        this.btnPhoneDown.BackColor = System.Drawing.SystemColors.Control;
        this.btnPhoneDown.Location = new System.Drawing.Point(459, 581);
        this.btnPhoneDown.Margin = new System.Windows.Forms.Padding(4);
        this.btnPhoneDown.Name = "btnPhoneDown";
        this.btnPhoneDown.Size = new System.Drawing.Size(178, 100);
        this.btnPhoneDown.TabIndex = 17;
        this.btnPhoneDown.Text = "Handset Down";
        this.btnPhoneDown.UseVisualStyleBackColor = false;
        this.btnPhoneDown.Click += new System.EventHandler(this.btnPhoneDown_Click);
        // 
        // statusStrip
        // 
        this.statusStrip.AllowItemReorder = true;
        this.statusStrip.BackColor = System.Drawing.SystemColors.Control;
        this.statusStrip.ImageScalingSize = new System.Drawing.Size(24, 24);
        this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.toolStripStatusStatus, this.toolStripStatusApiUrl });
        this.statusStrip.Location = new System.Drawing.Point(0, 735);
        this.statusStrip.Name = "statusStrip";
        this.statusStrip.Padding = new System.Windows.Forms.Padding(1, 0, 19, 0);
        this.statusStrip.Size = new System.Drawing.Size(850, 42);
        this.statusStrip.TabIndex = 19;
        this.statusStrip.Text = "statusStrip1";
        // 
        // toolStripStatusStatus
        // 
        this.toolStripStatusStatus.BackColor = System.Drawing.SystemColors.Control;
        this.toolStripStatusStatus.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.toolStripStatusStatus.ForeColor = System.Drawing.Color.Red;
        this.toolStripStatusStatus.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
        this.toolStripStatusStatus.Name = "toolStripStatusStatus";
        this.toolStripStatusStatus.Size = new System.Drawing.Size(209, 32);
        this.toolStripStatusStatus.Text = "Display Not Ready";
        this.toolStripStatusStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // toolStripStatusApiUrl
        // 
        this.toolStripStatusApiUrl.ForeColor = System.Drawing.Color.Blue;
        this.toolStripStatusApiUrl.Name = "toolStripStatusApiUrl";
        this.toolStripStatusApiUrl.Size = new System.Drawing.Size(46, 32);
        this.toolStripStatusApiUrl.Text = "api";
        this.toolStripStatusApiUrl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // groupBoxKeyInOut
        // 
        this.groupBoxKeyInOut.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
        this.groupBoxKeyInOut.Controls.Add(this.btnManagerKeyIn);
        this.groupBoxKeyInOut.Controls.Add(this.label3);
        this.groupBoxKeyInOut.Controls.Add(this.cboResident);
        this.groupBoxKeyInOut.Controls.Add(this.btnResidentKeyIn);
        this.groupBoxKeyInOut.Controls.Add(this.btnKeyOut);
        this.groupBoxKeyInOut.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.875F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        this.groupBoxKeyInOut.Location = new System.Drawing.Point(68, 272);
        this.groupBoxKeyInOut.Margin = new System.Windows.Forms.Padding(4);
        this.groupBoxKeyInOut.Name = "groupBoxKeyInOut";
        this.groupBoxKeyInOut.Padding = new System.Windows.Forms.Padding(4);
        this.groupBoxKeyInOut.Size = new System.Drawing.Size(713, 193);
        this.groupBoxKeyInOut.TabIndex = 24;
        this.groupBoxKeyInOut.TabStop = false;
        this.groupBoxKeyInOut.Text = "Keys";
        // 
        // btnManagerKeyIn
        // 
        this.btnManagerKeyIn.BackColor = System.Drawing.SystemColors.ButtonFace;
        this.btnManagerKeyIn.Enabled = false;
        this.btnManagerKeyIn.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
        this.btnManagerKeyIn.Location = new System.Drawing.Point(356, 103);
        this.btnManagerKeyIn.Margin = new System.Windows.Forms.Padding(4);
        this.btnManagerKeyIn.Name = "btnManagerKeyIn";
        this.btnManagerKeyIn.Size = new System.Drawing.Size(188, 75);
        this.btnManagerKeyIn.TabIndex = 19;
        this.btnManagerKeyIn.Text = "BOSS Key In";
        this.btnManagerKeyIn.UseVisualStyleBackColor = false;
        this.btnManagerKeyIn.Click += new System.EventHandler(this.btnManagerKeyIn_Click);
        // 
        // label3
        // 
        this.label3.AutoSize = true;
        this.label3.Location = new System.Drawing.Point(40, 54);
        this.label3.Name = "label3";
        this.label3.Size = new System.Drawing.Size(105, 25);
        this.label3.TabIndex = 16;
        this.label3.Text = "Resident";
        // 
        // btnPhoneBook
        // 
        this.btnPhoneBook.BackColor = System.Drawing.SystemColors.Control;
        this.btnPhoneBook.Enabled = false;
        this.btnPhoneBook.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        this.btnPhoneBook.ForeColor = System.Drawing.SystemColors.ControlLight;
        this.btnPhoneBook.Location = new System.Drawing.Point(654, 473);
        this.btnPhoneBook.Margin = new System.Windows.Forms.Padding(4);
        this.btnPhoneBook.Name = "btnPhoneBook";
        this.btnPhoneBook.Size = new System.Drawing.Size(175, 100);
        this.btnPhoneBook.TabIndex = 25;
        this.btnPhoneBook.Text = "Phone Book";
        this.btnPhoneBook.UseVisualStyleBackColor = false;
        this.btnPhoneBook.Click += new System.EventHandler(this.btnPhoneBook_Click);
        // 
        // btnAlbums
        // 
        this.btnAlbums.BackColor = System.Drawing.SystemColors.Control;
        this.btnAlbums.Enabled = false;
        this.btnAlbums.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        this.btnAlbums.ForeColor = System.Drawing.SystemColors.ControlLight;
        this.btnAlbums.Location = new System.Drawing.Point(656, 581);
        this.btnAlbums.Margin = new System.Windows.Forms.Padding(4);
        this.btnAlbums.Name = "btnAlbums";
        this.btnAlbums.Size = new System.Drawing.Size(175, 88);
        this.btnAlbums.TabIndex = 26;
        this.btnAlbums.Text = "Albums";
        this.btnAlbums.UseVisualStyleBackColor = false;
        this.btnAlbums.Click += new System.EventHandler(this.btnAlbums_Click);
        // 
        // chkDebugVersion
        // 
        this.chkDebugVersion.AutoSize = true;
        this.chkDebugVersion.Location = new System.Drawing.Point(415, 210);
        this.chkDebugVersion.Name = "chkDebugVersion";
        this.chkDebugVersion.Size = new System.Drawing.Size(186, 29);
        this.chkDebugVersion.TabIndex = 27;
        this.chkDebugVersion.Text = "Debug Version";
        this.chkDebugVersion.UseVisualStyleBackColor = true;
        // 
        // btnInfo
        // 
        this.btnInfo.BackColor = System.Drawing.SystemColors.Control;
        this.btnInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.875F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        this.btnInfo.Location = new System.Drawing.Point(687, 114);
        this.btnInfo.Name = "btnInfo";
        this.btnInfo.Size = new System.Drawing.Size(108, 93);
        this.btnInfo.TabIndex = 28;
        this.btnInfo.Text = "Info";
        this.btnInfo.UseVisualStyleBackColor = false;
        this.btnInfo.Click += new System.EventHandler(this.btnInfo_Click);
        // 
        // pnlTitle
        // 
        this.pnlTitle.BackColor = System.Drawing.SystemColors.ButtonFace;
        this.pnlTitle.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.pnlTitle.Controls.Add(this.tbMachineName);
        this.pnlTitle.Controls.Add(this.label1);
        this.pnlTitle.Controls.Add(this.label2);
        this.pnlTitle.Controls.Add(this.tbKiosk);
        this.pnlTitle.Location = new System.Drawing.Point(35, 12);
        this.pnlTitle.Name = "pnlTitle";
        this.pnlTitle.Size = new System.Drawing.Size(822, 64);
        this.pnlTitle.TabIndex = 30;
        // 
        // tbMachineName
        // 
        this.tbMachineName.BackColor = System.Drawing.SystemColors.Control;
        this.tbMachineName.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.tbMachineName.Enabled = false;
        this.tbMachineName.ForeColor = System.Drawing.Color.Blue;
        this.tbMachineName.Location = new System.Drawing.Point(127, 22);
        this.tbMachineName.Margin = new System.Windows.Forms.Padding(4);
        this.tbMachineName.Name = "tbMachineName";
        this.tbMachineName.Size = new System.Drawing.Size(265, 24);
        this.tbMachineName.TabIndex = 0;
        this.tbMachineName.Text = "unknown";
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        this.label1.Location = new System.Drawing.Point(18, 21);
        this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(101, 26);
        this.label1.TabIndex = 1;
        this.label1.Text = "Machine";
        // 
        // label2
        // 
        this.label2.AutoSize = true;
        this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        this.label2.Location = new System.Drawing.Point(392, 19);
        this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(78, 26);
        this.label2.TabIndex = 3;
        this.label2.Text = "Kiosk ";
        // 
        // tbKiosk
        // 
        this.tbKiosk.BackColor = System.Drawing.SystemColors.Control;
        this.tbKiosk.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.tbKiosk.Enabled = false;
        this.tbKiosk.ForeColor = System.Drawing.Color.Blue;
        this.tbKiosk.Location = new System.Drawing.Point(492, 19);
        this.tbKiosk.Margin = new System.Windows.Forms.Padding(4);
        this.tbKiosk.Name = "tbKiosk";
        this.tbKiosk.Size = new System.Drawing.Size(313, 24);
        this.tbKiosk.TabIndex = 2;
        this.tbKiosk.Text = "unknown";
        // 
        // btnLaunch
        // 
        this.btnLaunch.BackColor = System.Drawing.Color.MediumSeaGreen;
        this.btnLaunch.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.125F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        this.btnLaunch.ForeColor = System.Drawing.Color.White;
        this.btnLaunch.Location = new System.Drawing.Point(433, 102);
        this.btnLaunch.Margin = new System.Windows.Forms.Padding(4);
        this.btnLaunch.Name = "btnLaunch";
        this.btnLaunch.Size = new System.Drawing.Size(222, 89);
        this.btnLaunch.TabIndex = 15;
        this.btnLaunch.Text = "Re Launch Display";
        this.btnLaunch.UseVisualStyleBackColor = false;
        this.btnLaunch.Click += new System.EventHandler(this.btnLaunch_Click);
        // 
        // ControlPanel
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(850, 777);
        this.Controls.Add(this.pnlTitle);
        this.Controls.Add(this.btnInfo);
        this.Controls.Add(this.chkDebugVersion);
        this.Controls.Add(this.btnAlbums);
        this.Controls.Add(this.btnPhoneBook);
        this.Controls.Add(this.groupBoxKeyInOut);
        this.Controls.Add(this.statusStrip);
        this.Controls.Add(this.btnPhoneDown);
        this.Controls.Add(this.btnPhoneUp);
        this.Controls.Add(this.btnLaunch);
        this.Controls.Add(this.btnNext);
        this.Controls.Add(this.btnGo);
        this.Controls.Add(this.btnKill);
        this.Margin = new System.Windows.Forms.Padding(4);
        this.Name = "ControlPanel";
        this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
        this.Text = "Display State Control Panel";
        this.TopMost = true;
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ControlPanel_FormClosing);
        this.Shown += new System.EventHandler(this.ControlPanel_Shown);
        this.statusStrip.ResumeLayout(false);
        this.statusStrip.PerformLayout();
        this.groupBoxKeyInOut.ResumeLayout(false);
        this.groupBoxKeyInOut.PerformLayout();
        this.pnlTitle.ResumeLayout(false);
        this.pnlTitle.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #endregion
    private System.Windows.Forms.ComboBox cboResident;
    private System.Windows.Forms.Button btnKill;
    private System.Windows.Forms.Button btnResidentKeyIn;
    private System.Windows.Forms.Button btnGo;
    private System.Windows.Forms.Button btnNext;
    private System.Windows.Forms.Button btnKeyOut;
    private System.Windows.Forms.Button btnPhoneUp;
    private System.Windows.Forms.Button btnPhoneDown;
    private System.Windows.Forms.StatusStrip statusStrip;
    private System.Windows.Forms.ToolStripStatusLabel toolStripStatusStatus;
    private System.Windows.Forms.GroupBox groupBoxKeyInOut;
    private System.Windows.Forms.Button btnPhoneBook;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Button btnManagerKeyIn;
    private System.Windows.Forms.Button btnAlbums;
    private System.Windows.Forms.CheckBox chkDebugVersion;
    private System.Windows.Forms.Button btnInfo;
    private System.Windows.Forms.Panel pnlTitle;
    private System.Windows.Forms.TextBox tbMachineName;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.TextBox tbKiosk;
    private System.Windows.Forms.ToolStripStatusLabel toolStripStatusApiUrl;
    private System.Windows.Forms.Button btnLaunch;
}
