namespace SELDELOR.Genie.UpdateInstaller
{
    partial class MainForm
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

        private void InitializeComponent()
        {
            this.lblLaunchMain = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblLaunchMain
            // 
            this.lblLaunchMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblLaunchMain.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblLaunchMain.Location = new System.Drawing.Point(0, 0);
            this.lblLaunchMain.Name = "lblLaunchMain";
            this.lblLaunchMain.Size = new System.Drawing.Size(404, 101);
            this.lblLaunchMain.TabIndex = 1;
            this.lblLaunchMain.Text = "Checking for Genie updates...";
            this.lblLaunchMain.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(404, 101);
            this.ControlBox = false;
            this.Controls.Add(this.lblLaunchMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Update";
            this.TopMost = true;
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label lblLaunchMain;
    }
}
