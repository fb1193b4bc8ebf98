using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using RemoteTool;
using Xunit;

// GlobalData is static: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RemoteTool.Tests
{
    static class TestData
    {
        /// <summary>
        /// Key = value pairs, one per line; the keys are kept as they stand.
        /// </summary>
        public const string m_strMqttConfig = "mqttip = 127.0.0.1\nmrttport = 1883\ndebug = 1\nheartdata = {\"gdata\":[\"AA\",\"55\"]}\n";

        // The same expression as GlobalData's, so the file lands where Init reads it.
        public static string m_strConfigFile = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "Config.data";

        /// <summary>
        /// Runs once, before TestData is first used, so the language file is in place under the
        /// application base.
        /// </summary>
        static TestData()
        {
            string strBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            if (!File.Exists(strBase + "Language\\2052.lang"))
            {
                Directory.CreateDirectory(strBase + "Language");
                File.Copy(Path.Combine(strBase, "Language", "2052.lang"), strBase + "Language\\2052.lang");
            }
        }

        public static void WriteConfig(string strText)
        {
            File.WriteAllText(m_strConfigFile, strText);
        }

        // A device on the broker that answers each message on <imeiormac>/down on <imeiormac>/up.
        public static MyMqttClient StartDevice(string strImei, Func<string, string> answer)
        {
            MyMqttClient device = new MyMqttClient();
            device.m_strIp = "127.0.0.1";
            device.OnReceive += strMsg => device.SendString(answer(strMsg), 0);
            // The device subscribes to <imei>/down and publishes to <imei>/up; a failed connect
            // fails the test here.
            Assert.True(device.Connect(strImei + "/down", strImei + "/up"));
            return device;
        }

        public static T Field<T>(Form frm, string strName)
        {
            // Reads a private instance field by name; a wrong name makes GetField return null so
            // GetValue throws, and a wrong T throws on the cast.
            return (T)frm.GetType().GetField(strName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frm);
        }
    }

    // Answers every request with one body and keeps {query, Authorization, body} of each request.
    class FakeCloud : IDisposable
    {
        public string m_strUrl;
        public List<string[]> m_listRequest = new List<string[]>();
        private string m_strBody;
        private HttpListener m_listener = new HttpListener();

        public FakeCloud(string strBody)
        {
            // Port 0 lets the OS pick a free port, which is read back and released so HttpListener
            // can bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            m_strUrl = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            m_strBody = strBody;
            m_listener.Prefixes.Add(m_strUrl);
            m_listener.Start();
            Thread thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    // GetContext blocks; once Dispose closes the listener it throws, the catch
                    // swallows that and the thread ends.
                    HttpListenerContext context = m_listener.GetContext();
                    string strRequest = new StreamReader(context.Request.InputStream).ReadToEnd();
                    lock (m_listRequest)
                    {
                        // Query keeps its leading '?' or is empty; the header entry is null when
                        // the request sends none.
                        m_listRequest.Add(new string[] { context.Request.Url.Query, context.Request.Headers["Authorization"], strRequest });
                    }
                    byte[] bBody = Encoding.UTF8.GetBytes(m_strBody);
                    context.Response.OutputStream.Write(bBody, 0, bBody.Length);
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            m_listener.Close();
        }
    }
}
