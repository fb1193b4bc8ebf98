namespace RemoteTool
{
    partial class FrmDevice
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
            this.m_labelDevicenum = new System.Windows.Forms.Label();
            this.m_textDevicenum = new System.Windows.Forms.TextBox();
            this.m_btnFind = new System.Windows.Forms.Button();
            this.m_btnRefresh = new System.Windows.Forms.Button();
            this.m_listDevice = new System.Windows.Forms.ListView();
            this.m_btnStart = new System.Windows.Forms.Button();
            this.m_btnStop = new System.Windows.Forms.Button();
            this.m_labelStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            this.m_labelDevicenum.Location = new System.Drawing.Point(12, 15);
            this.m_labelDevicenum.Size = new System.Drawing.Size(80, 20);
            this.m_textDevicenum.Location = new System.Drawing.Point(95, 12);
            this.m_textDevicenum.Size = new System.Drawing.Size(160, 21);
            this.m_btnFind.Location = new System.Drawing.Point(265, 10);
            this.m_btnFind.Size = new System.Drawing.Size(90, 26);
            this.m_btnFind.Click += new System.EventHandler(this.OnFindClick);
            this.m_btnRefresh.Location = new System.Drawing.Point(365, 10);
            this.m_btnRefresh.Size = new System.Drawing.Size(90, 26);
            this.m_btnRefresh.Click += new System.EventHandler(this.OnRefreshClick);
            this.m_listDevice.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_listDevice.Location = new System.Drawing.Point(12, 45);
            this.m_listDevice.Size = new System.Drawing.Size(676, 300);
            this.m_listDevice.View = System.Windows.Forms.View.Details;
            this.m_listDevice.FullRowSelect = true;
            this.m_listDevice.MultiSelect = false;
            this.m_listDevice.HideSelection = false;
            this.m_btnStart.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.m_btnStart.Location = new System.Drawing.Point(12, 355);
            this.m_btnStart.Size = new System.Drawing.Size(100, 28);
            this.m_btnStart.Click += new System.EventHandler(this.OnStartClick);
            this.m_btnStop.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.m_btnStop.Location = new System.Drawing.Point(122, 355);
            this.m_btnStop.Size = new System.Drawing.Size(100, 28);
            this.m_btnStop.Click += new System.EventHandler(this.OnStopClick);
            this.m_labelStatus.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_labelStatus.Location = new System.Drawing.Point(235, 361);
            this.m_labelStatus.Size = new System.Drawing.Size(453, 20);
            this.ClientSize = new System.Drawing.Size(700, 395);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.m_labelDevicenum, this.m_textDevicenum, this.m_btnFind, this.m_btnRefresh, this.m_listDevice, this.m_btnStart, this.m_btnStop, this.m_labelStatus });
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.OnFormLoad);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label m_labelDevicenum;
        private System.Windows.Forms.TextBox m_textDevicenum;
        private System.Windows.Forms.Button m_btnFind;
        private System.Windows.Forms.Button m_btnRefresh;
        private System.Windows.Forms.ListView m_listDevice;
        private System.Windows.Forms.Button m_btnStart;
        private System.Windows.Forms.Button m_btnStop;
        private System.Windows.Forms.Label m_labelStatus;
    }
}
