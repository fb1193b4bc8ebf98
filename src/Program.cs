/*
 * Entry point: sets the debug log path, runs GlobalData.Init, shows the login dialog and, only
 * after a successful login, runs the device form as the main window.
 */
using System;
using System.Windows.Forms;

namespace RemoteTool
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            GlobalData.m_strDebugFile = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "Debug.txt";
            if (!GlobalData.Init())
            {
                // The language table is loaded here so the error text can be looked up even though
                // Init failed.
                GlobalData.LoadLanguage();
                MessageBox.Show(GlobalData.m_langData.GetString("6"), GlobalData.m_langData.GetString("27"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            FrmLogin frmLogin = new FrmLogin();
            if (frmLogin.ShowDialog() == DialogResult.OK)
            {
                Application.Run(new FrmDevice());
            }
            GlobalData.Release();
        }
    }
}
