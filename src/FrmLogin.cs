/*
 * Login dialog that shows the remembered user, password and record flag from GlobalData and, on
 * Login, copies the edited values back before calling GlobalData.GetKey. Only a successful GetKey
 * closes the dialog with OK, which Program waits for before opening the device form.
 */
using System;
using System.Windows.Forms;

namespace RemoteTool
{
    public partial class FrmLogin : Form
    {
        public FrmLogin()
        {
            InitializeComponent();
            Text = GlobalData.m_langData.GetString("1");
            m_labelUser.Text = GlobalData.m_langData.GetString("2");
            m_labelPassword.Text = GlobalData.m_langData.GetString("3");
            m_checkRecord.Text = GlobalData.m_langData.GetString("4");
            m_btnLogin.Text = GlobalData.m_langData.GetString("5");
            m_textUser.Text = GlobalData.m_strUser;
            m_textPassword.Text = GlobalData.m_strPassword;
            m_checkRecord.Checked = GlobalData.m_bRecordPassword;
        }

        private void OnLoginClick(object sender, EventArgs e)
        {
            GlobalData.m_strUser = m_textUser.Text;
            GlobalData.m_strPassword = m_textPassword.Text;
            GlobalData.m_bRecordPassword = m_checkRecord.Checked;
            // On failure the dialog stays open for another try.
            if (GlobalData.GetKey())
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }
    }
}
