namespace RemoteTool
{
    partial class FrmLogin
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
            this.m_labelUser = new System.Windows.Forms.Label();
            this.m_textUser = new System.Windows.Forms.TextBox();
            this.m_labelPassword = new System.Windows.Forms.Label();
            this.m_textPassword = new System.Windows.Forms.TextBox();
            this.m_checkRecord = new System.Windows.Forms.CheckBox();
            this.m_btnLogin = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.m_labelUser.Location = new System.Drawing.Point(20, 23);
            this.m_labelUser.Size = new System.Drawing.Size(70, 20);
            this.m_textUser.Location = new System.Drawing.Point(95, 20);
            this.m_textUser.Size = new System.Drawing.Size(180, 21);
            this.m_labelPassword.Location = new System.Drawing.Point(20, 58);
            this.m_labelPassword.Size = new System.Drawing.Size(70, 20);
            this.m_textPassword.Location = new System.Drawing.Point(95, 55);
            this.m_textPassword.Size = new System.Drawing.Size(180, 21);
            this.m_textPassword.PasswordChar = '*';
            this.m_checkRecord.Location = new System.Drawing.Point(95, 88);
            this.m_checkRecord.Size = new System.Drawing.Size(180, 22);
            this.m_btnLogin.Location = new System.Drawing.Point(95, 120);
            this.m_btnLogin.Size = new System.Drawing.Size(100, 28);
            this.m_btnLogin.Click += new System.EventHandler(this.OnLoginClick);
            this.AcceptButton = this.m_btnLogin;
            this.ClientSize = new System.Drawing.Size(300, 170);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.m_labelUser, this.m_textUser, this.m_labelPassword, this.m_textPassword, this.m_checkRecord, this.m_btnLogin });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label m_labelUser;
        private System.Windows.Forms.TextBox m_textUser;
        private System.Windows.Forms.Label m_labelPassword;
        private System.Windows.Forms.TextBox m_textPassword;
        private System.Windows.Forms.CheckBox m_checkRecord;
        private System.Windows.Forms.Button m_btnLogin;
    }
}
