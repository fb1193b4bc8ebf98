/*
 * Shows the device list fetched through GlobalData and starts or stops relaying for the selected
 * device. Loading the form registers it in GlobalData and fills the list through
 * GlobalData.GetDeviceList, and Find narrows the view to one device through GetDeviceByNum. Start
 * connects the shared MQTT client to the device's up and down topics, waits for
 * GlobalData.WaitForTransmit, then sets m_bTransmit and starts the heartbeat timer. Stop, and
 * closing the form during a transfer, undo those steps. TranstateError lets code on other threads
 * post an error status onto the form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RemoteTool
{
    public partial class FrmDevice : Form
    {
        public FrmDevice()
        {
            InitializeComponent();
            Text = GlobalData.m_langData.GetString("7");
            m_labelDevicenum.Text = GlobalData.m_langData.GetString("8");
            m_btnFind.Text = GlobalData.m_langData.GetString("14");
            m_btnRefresh.Text = GlobalData.m_langData.GetString("15");
            m_btnStart.Text = GlobalData.m_langData.GetString("16");
            m_btnStop.Text = GlobalData.m_langData.GetString("17");
            // Six column keys whose order must match the six sub-items built in ShowDevices; each
            // column is 110 pixels wide.
            string[] strColumns = { "8", "9", "10", "11", "12", "13" };
            foreach (string strKey in strColumns)
            {
                m_listDevice.Columns.Add(GlobalData.m_langData.GetString(strKey), 110);
            }
            // Stop stays disabled until OnStartClick succeeds, and afterwards the two buttons are
            // always toggled together.
            m_btnStop.Enabled = false;
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
            // Published so code holding GlobalData can reach this form, for example to call
            // TranstateError; OnFormClosing clears it again.
            GlobalData.m_frmDevice = this;
            RefreshDeviceList();
        }

        private void RefreshDeviceList()
        {
            // On failure the list keeps whatever rows it already shows.
            if (GlobalData.GetDeviceList())
            {
                ShowDevices(GlobalData.m_deviceList);
            }
        }

        private void ShowDevices(List<DeviceInfo> deviceList)
        {
            m_listDevice.Items.Clear();
            foreach (DeviceInfo device in deviceList)
            {
                // Only onlineflag 1 counts as online; 0 or any other value takes the offline text.
                string strOnline = GlobalData.m_langData.GetString(device.onlineflag == 1 ? "18" : "19");
                ListViewItem item = new ListViewItem(new string[] { device.devicenum, device.devicename, device.imeiormac, strOnline, device.rssi.ToString(), device.transtate.ToString() });
                // Keeps the record on the row so OnStartClick can read it back from the selection.
                item.Tag = device;
                m_listDevice.Items.Add(item);
            }
        }

        private void ShowMessage(string strKey)
        {
            MessageBox.Show(GlobalData.m_langData.GetString(strKey), GlobalData.m_langData.GetString("27"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private void OnRefreshClick(object sender, EventArgs e)
        {
            RefreshDeviceList();
        }

        private void OnFindClick(object sender, EventArgs e)
        {
            string strDevicenum = m_textDevicenum.Text.Trim();
            // A blank or whitespace-only number falls back to the full list instead of searching.
            if (string.IsNullOrEmpty(strDevicenum))
            {
                RefreshDeviceList();
                return;
            }
            DeviceInfo device = GlobalData.GetDeviceByNum(strDevicenum);
            if (device == null)
            {
                // Unknown number: a warning is shown, and the current rows stay.
                ShowMessage("20");
                return;
            }
            ShowDevices(new List<DeviceInfo> { device });
        }

        private void OnStartClick(object sender, EventArgs e)
        {
            if (m_listDevice.SelectedItems.Count == 0)
            {
                ShowMessage("21");
                return;
            }
            // MultiSelect is off, so the first selected row is the only one.
            DeviceInfo device = (DeviceInfo)m_listDevice.SelectedItems[0].Tag;
            GlobalData.m_strCurDevicenum = device.devicenum;
            GlobalData.m_strCurImeiormac = device.imeiormac;
            Cursor = Cursors.WaitCursor;
            // Subscribes to the device's up topic and publishes to its down topic; this and the
            // wait below block, hence the wait cursor around them.
            bool bConnect = GlobalData.m_mqttTransmit.Connect(device.imeiormac + "/up", device.imeiormac + "/down");
            // Short-circuit: WaitForTransmit runs only after a successful connect.
            bool bReady = bConnect && GlobalData.WaitForTransmit();
            Cursor = Cursors.Default;
            if (!bConnect)
            {
                ShowMessage("22");
                return;
            }
            if (!bReady)
            {
                // The connection is up but the device never got ready, so the connection is closed
                // before reporting.
                GlobalData.m_mqttTransmit.Close();
                ShowMessage("23");
                return;
            }
            // Flag and heartbeat timer are switched on only once the device is ready, and
            // StopTransmit switches them off first.
            GlobalData.m_bTransmit = true;
            GlobalData.m_heartTimer.Start();
            // The status shows the device number and the port of the local TCP server that the
            // programming software connects to.
            m_labelStatus.Text = string.Format(GlobalData.m_langData.GetString("24"), device.devicenum, GlobalData.m_tcpServer.m_nPort);
            m_btnStart.Enabled = false;
            m_btnStop.Enabled = true;
        }

        private void StopTransmit()
        {
            GlobalData.m_bTransmit = false;
            GlobalData.m_heartTimer.Stop();
            GlobalData.m_mqttTransmit.Close();
            m_labelStatus.Text = GlobalData.m_langData.GetString("25");
            m_btnStart.Enabled = true;
            m_btnStop.Enabled = false;
        }

        private void OnStopClick(object sender, EventArgs e)
        {
            StopTransmit();
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a running transfer is torn down; otherwise closing just unregisters the form.
            if (GlobalData.m_bTransmit)
            {
                StopTransmit();
            }
            GlobalData.m_frmDevice = null;
        }

        public void TranstateError()
        {
            // BeginInvoke queues the label change onto the form's UI thread and returns at once,
            // so a caller on a network or timer thread neither touches the control directly nor
            // waits for the UI.
            BeginInvoke((MethodInvoker)delegate
            {
                m_labelStatus.Text = GlobalData.m_langData.GetString("26");
            });
        }
    }
}
