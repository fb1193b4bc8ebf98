/*
 * UI tests that drive FrmDevice against a FakeCloud that records each request, reading private
 * controls through TestData.Field. The first test checks listing, finding one device and listing
 * all again. The second connects through the broker from the test config to a simulated device
 * that echoes messages, pushes PLC bytes through the local TCP server and back, and checks the
 * status after an unexpected message.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;
using RemoteTool;
using Xunit;

namespace RemoteTool.Tests
{
    public class DeviceWindowTests
    {
        [Fact]
        public void ListsFindsAndListsAllAgain()
        {
            string strDevices = "{\"error\":\"0\",\"result\":[{\"devicenum\":\"1001\",\"imeiormac\":\"A1\",\"onlineflag\":1,\"rssi\":20},{\"devicenum\":\"1002\",\"imeiormac\":\"A2\",\"onlineflag\":0,\"rssi\":9}]}";
            using (FakeCloud cloud = new FakeCloud(strDevices))
            using (FrmDevice frm = new FrmDevice())
            {
                // Show triggers OnFormLoad, which fetches the list at once, so the endpoint and
                // token must be set before it.
                GlobalData.m_strUrl2 = cloud.m_strUrl + "api/basedevice/plclist";
                GlobalData.m_strKey = "tok-9";
                frm.Show();
                ListView list = TestData.Field<ListView>(frm, "m_listDevice");
                Assert.Equal(2, list.Items.Count);
                Assert.Equal("0", list.Items[1].SubItems[4].Text);
                // The first recorded request carries the token as its second field.
                Assert.Equal("tok-9", cloud.m_listRequest[0][1]);

                TestData.Field<TextBox>(frm, "m_textDevicenum").Text = "1002";
                TestData.Field<Button>(frm, "m_btnFind").PerformClick();
                Assert.Single(list.Items);
                // The second request is the search, with the number in its query string.
                Assert.Contains("&devicenum=1002&", cloud.m_listRequest[1][0]);

                TestData.Field<TextBox>(frm, "m_textDevicenum").Text = "";
                TestData.Field<Button>(frm, "m_btnFind").PerformClick();
                // Clearing the text and pressing Find again falls back to the full list.
                Assert.Equal(2, list.Items.Count);
                frm.Close();
                // Closing the form unregisters it from GlobalData.
                Assert.Null(GlobalData.m_frmDevice);
            }
        }

        [Fact]
        public void StartRelaysPlcBytesShowsTransmitErrorAndStops()
        {
            // A unique identifier per run keeps the MQTT topics apart from other runs on the
            // broker.
            string strImei = "T" + Guid.NewGuid().ToString("N");
            TestData.WriteConfig(TestData.m_strMqttConfig);
            GlobalData.m_strDebugFile = Path.GetTempFileName();
            Assert.True(GlobalData.Init());
            // Simulated device on the same topics whose reply function returns each message
            // unchanged.
            MyMqttClient device = TestData.StartDevice(strImei, strMsg => strMsg);
            try
            {
                using (FakeCloud cloud = new FakeCloud("{\"error\":\"0\",\"result\":[{\"devicenum\":\"7\",\"imeiormac\":\"" + strImei + "\",\"onlineflag\":1}]}"))
                using (FrmDevice frm = new FrmDevice())
                {
                    GlobalData.m_strUrl2 = cloud.m_strUrl;
                    frm.Show();
                    TestData.Field<ListView>(frm, "m_listDevice").Items[0].Selected = true;
                    TestData.Field<Button>(frm, "m_btnStart").PerformClick();
                    Assert.True(GlobalData.m_bTransmit);

                    // Acts as the programming software: bytes written here travel over MQTT to the
                    // device and back to this socket.
                    using (TcpClient plc = new TcpClient("127.0.0.1", GlobalData.m_tcpServer.m_nPort))
                    {
                        NetworkStream stream = plc.GetStream();
                        stream.ReadTimeout = 5000;
                        stream.Write(new byte[] { 1, 2, 255 }, 0, 3);
                        byte[] bReply = new byte[3];
                        // Reads until all three bytes arrive, since one Read may return fewer; the
                        // 5-second timeout bounds a missing reply.
                        for (int nRead = 0; nRead < 3; )
                        {
                            nRead += stream.Read(bReply, nRead, 3 - nRead);
                        }
                        Assert.Equal(new byte[] { 1, 2, 255 }, bReply);
                    }
                    // The debug log records both the bytes sent and the reply received.
                    string strLog = File.ReadAllText(GlobalData.m_strDebugFile);
                    Assert.Contains("发送数据：[1,2,255]", strLog);
                    Assert.Contains("接收数据：{\"r\":1,\"gdata\":[1,2,255]}", strLog);

                    Label status = TestData.Field<Label>(frm, "m_labelStatus");
                    // An unsolicited message that is not a proper reply should lead to
                    // TranstateError.
                    device.SendString("x", 0);
                    // Polls for up to 100 × 50 ms = 5 s, pumping the message loop because
                    // TranstateError updates the label through BeginInvoke.
                    for (int i = 0; i < 100 && status.Text != GlobalData.m_langData.GetString("26"); i++)
                    {
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(50);
                    }
                    Assert.Equal(GlobalData.m_langData.GetString("26"), status.Text);

                    TestData.Field<Button>(frm, "m_btnStop").PerformClick();
                    Assert.False(GlobalData.m_bTransmit);
                }
            }
            finally
            {
                device.Close();
                GlobalData.Release();
            }
        }
    }
}
