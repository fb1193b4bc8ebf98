/*
 * Holds the application's shared state as static fields and drives two flows: HTTPS calls that log
 * in and fetch the device list, and a relay that moves raw bytes between a local TCP server and an
 * MQTT client. Init must run first. It starts the TCP server, then loads the config file, which
 * supplies the language code, URLs, saved credentials and heartbeat bytes. After that it loads the
 * language file and hooks the receive and timer handlers. While m_bTransmit is true, bytes from
 * the PLC side are wrapped as {"r":1,"gdata":[...]} and published, and incoming messages are
 * unwrapped and sent back to the PLC; a lock and a flag shared by the PLC handler and the
 * heartbeat timer keep heartbeats from being sent right after real traffic.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Globalization;

namespace RemoteTool
{
    public static class GlobalData
    {
        /// <summary>
        /// Passed to ProtectedData as optional entropy, so stored passwords can only be unprotected
        /// with the same bytes and by the same Windows user.
        /// </summary>
        private static string m_strEncryptKey = "CHANGEME";

        public static string m_strCurDevicenum = "";
        public static string m_strCurImeiormac = "";
        /// <summary>
        /// Token returned by login. It is sent with device-list requests and placed in every
        /// transmit envelope, so GetKey must succeed before either is used.
        /// </summary>
        public static string m_strKey = "";
        public static string m_strUser = "";
        public static string m_strPassword = "";

        public static string m_strUrl1 = "https://iot.devicehub.example/api/baselogin/login";
        public static string m_strUrl2 = "https://iot.devicehub.example/api/basedevice/plclist";
        public static string m_strUrl3 = "wss://iot.devicehub.example/PLCCmdSocket";
        public static string m_strUrl4 = "wss://iot.devicehub.example/TransWebSocket";
        public static bool m_bRecordPassword = true;

        public static TCPServer m_tcpServer = new TCPServer();

        public static IniData m_cfgData = new IniData();
        public static IniData m_langData = new IniData();

        public static List<DeviceInfo> m_deviceList = new List<DeviceInfo>();
        public static MyMqttClient m_mqttTransmit = new MyMqttClient();
        /// <summary>
        /// Gate for the relay: the PLC handler, the MQTT handler and the heartbeat timer all return
        /// at once while it is false.
        /// </summary>
        public static bool m_bTransmit = false;

        public static string m_strLan = "";

        public static bool m_bDebug = false;
        public static string m_strDebugFile = "";

        /// <summary>
        /// Fires every 20000 ms on a thread-pool thread. Init only subscribes OnHeartTimer and does
        /// not start the timer.
        /// </summary>
        public static System.Timers.Timer m_heartTimer = new System.Timers.Timer(20000);
        /// <summary>
        /// Serialises PLC forwarding and heartbeat sending, which run on different threads and
        /// share m_bPlcReceive and the MQTT client.
        /// </summary>
        private static Object m_sentLock = new Object();
        /// <summary>
        /// Set when PLC data is forwarded and cleared at each timer tick, so a tick that follows
        /// traffic skips its heartbeat.
        /// </summary>
        private static bool m_bPlcReceive = false;
        public static FrmDevice m_frmDevice = null;
        /// <summary>
        /// Heartbeat payload read from the "heartdata" config entry. It stays empty if that entry
        /// is missing or unparseable, and then SentHeart sends nothing.
        /// </summary>
        private static byte[] m_bHeartBuffer = new byte[0];

        public static bool Init()
        {
            // If the TCP server fails to start, nothing else is initialised and the caller gets
            // false.
            if (!m_tcpServer.Run())
            {
                return false;
            }
            m_tcpServer.OnReceive += OnPlcReceive;
            // Config must load before the language, because LoadLanguage reads the language code
            // that LoadCfgData puts in m_strLan.
            LoadCfgData();
            LoadLanguage();
            m_mqttTransmit.m_strIp = m_cfgData.GetString("mqttip", m_mqttTransmit.m_strIp);
            // int.Parse throws if the port entry is not an integer, and nothing here catches it.
            m_mqttTransmit.m_nPort = int.Parse(m_cfgData.GetString("mrttport"));
            m_mqttTransmit.OnReceive += OnTransmitReceive;
            m_heartTimer.Elapsed += OnHeartTimer;
            return true;
        }

        public static void Release()
        {
            m_tcpServer.Stop();
            m_mqttTransmit.Close();
            // The config is saved last, from the current static values of language, user name and
            // password.
            SaveCfgData();
        }

        private static string EncryptString(string strVal)
        {
            try
            {
                if (string.IsNullOrEmpty(strVal))
                {
                    return "";
                }
                byte[] bPwd = Encoding.Unicode.GetBytes(strVal);
                // The text is encoded as UTF-16 before protecting, and the result is
                // Base64-encoded so it can be stored as text in the config file. Any failure
                // yields an empty string.
                return Convert.ToBase64String(ProtectedData.Protect(bPwd, Encoding.UTF8.GetBytes(m_strEncryptKey), DataProtectionScope.CurrentUser));
            }
            catch (Exception)
            {

            }
            return "";
        }

        private static string DecryptString(string strVal)
        {
            try
            {
                if (string.IsNullOrEmpty(strVal))
                {
                    return "";
                }
                byte[] bPwd = Convert.FromBase64String(strVal);
                // Reverses EncryptString step for step. A value protected by another user or with
                // different entropy fails to unprotect and comes back as an empty string.
                return Encoding.Unicode.GetString(ProtectedData.Unprotect(bPwd, Encoding.UTF8.GetBytes(m_strEncryptKey), DataProtectionScope.CurrentUser));
            }
            catch (Exception)
            {

            }
            return "";
        }

        private static void LoadCfgData()
        {
            string strFile = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "Config.data";
            m_cfgData.LoadIniData(strFile);
            // A language already set before loading takes priority over the one in the config.
            if(string.IsNullOrEmpty(m_strLan))
            {
                m_strLan = m_cfgData.GetString("language");
            }

            m_strUrl1 = m_cfgData.GetString("url1", m_strUrl1);
            m_strUrl2 = m_cfgData.GetString("url2", m_strUrl2);
            m_strUrl3 = m_cfgData.GetString("url3", m_strUrl3);
            m_strUrl4 = m_cfgData.GetString("url4", m_strUrl4);
            m_strUser = m_cfgData.GetString("username");
            m_strPassword = DecryptString(m_cfgData.GetString("password"));
            // Any value other than "1", including a missing entry, turns password recording off.
            // Debug, in contrast, is turned on only by exactly "1".
            if(m_cfgData.GetString("recordpw") != "1")
            {
                m_bRecordPassword = false;
            }

            if(m_cfgData.GetString("debug") == "1")
            {
                m_bDebug = true;
            }
            try
            {
                // The heartbeat entry is a JSON object whose "gdata" array holds the bytes. Parse
                // errors are swallowed and leave the buffer empty.
                m_bHeartBuffer = JsonGetMqttResult(JsonConvert.DeserializeObject<JToken>(m_cfgData.GetString("heartdata"))).ToArray();
            }
            catch (Exception)
            {
            }
        }

        private static void SaveCfgData()
        {
            m_cfgData.SetString("language", m_strLan);
            m_cfgData.SetString("username", m_strUser);
            // With recording off, the stored password is blanked, so a password from an earlier
            // session is not kept.
            if (m_bRecordPassword)
            {
                m_cfgData.SetString("password", EncryptString(m_strPassword));
                m_cfgData.SetString("recordpw", "1");
            }
            else
            {
                m_cfgData.SetString("password", "");
                m_cfgData.SetString("recordpw", "0");
            }
            string strFile = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "Config.data";
            m_cfgData.SaveIniData(strFile);
        }

        public static void LoadLanguage()
        {
            // An unset language falls back to "2052", which is also the file retried if the chosen
            // language file fails to load.
            if(string.IsNullOrEmpty(m_strLan))
            {
                m_strLan = "2052";
            }
            string strFile = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "Language\\" + m_strLan + ".lang";
            bool bRet = m_langData.LoadIniData(strFile);
            // The retry is made only when the failed file was not already the default, so a
            // missing default file is not retried.
            if(!bRet && m_strLan != "2052")
            {
                m_strLan = "2052";
                strFile = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "Language\\" + m_strLan + ".lang";
                m_langData.LoadIniData(strFile);
            }
        }

        public static JToken CheckResponse(string strResponse, bool bShowMsg, bool bDebug)
        {
            if (string.IsNullOrEmpty(strResponse))
            {
                if(bShowMsg)
                {
                    MessageBox.Show(m_langData.GetString("32"), m_langData.GetString("27"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return null;
            }
            // Unlike CheckMqttResponse, this parse is not inside a try, so text that is not JSON
            // throws out of this method.
            JToken json = JsonConvert.DeserializeObject<JToken>(strResponse);
            string strErroCode = JsonGetString(json, "error");
            // The status is read from "error" and, when that is missing or empty, from
            // "errorCode". For {"errorCode":0} the value is "0" and the JSON is returned; a body
            // with neither field gives "" and counts as failure.
            if (string.IsNullOrEmpty(strErroCode))
            {
                strErroCode = JsonGetString(json, "errorCode");
            }
            if(strErroCode != "0")
            {
                if(bShowMsg)
                {
                    MessageBox.Show(JsonGetString(json, "errorInfo"), m_langData.GetString("27"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else if(bDebug && m_bDebug)
                {
                    // The raw response is logged only when no message box is shown and both the
                    // caller and the config enable debugging.
                    DebugMessage("接收数据：" + strResponse);
                }
                return null;
            }
            return json;
        }

        public static JToken CheckMqttResponse(string strResponse, bool bShowMsg, bool bDebug)
        {
            if (string.IsNullOrEmpty(strResponse))
            {
                if (bShowMsg)
                {
                    MessageBox.Show(m_langData.GetString("32"), m_langData.GetString("27"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return null;
            }
            if (bDebug && m_bDebug)
            {
                DebugMessage("接收数据：" + strResponse);
            }
            // No status check is made here: any parseable JSON is returned, and null means the
            // input was empty or not JSON.
            JToken json = null;
            try
            {
                json = JsonConvert.DeserializeObject<JToken>(strResponse);
            }
            catch (Exception)
            {
            }
            return json;
        }

        public static bool GetKey()
        {
            // Credentials are posted as JSON with a fixed logintype of "0". A rejected login shows
            // a warning through CheckResponse and leaves m_strKey unchanged.
            var login = new { username = m_strUser, password = m_strPassword, logintype = "0" };
            string strLoginInfo = JsonConvert.SerializeObject(login);
            JToken jResult = CheckResponse(HttpsRequest.PostJson(m_strUrl1, strLoginInfo), true, false);
            if(jResult == null)
            {
                return false;
            }
            m_strKey = JsonGetString(jResult, "token");
            // This log line is written regardless of m_bDebug.
            DebugMessage("登录账户：" + m_strUser);
            return true;
        }

        private static JToken GetDevice(string devicenum)
        {
            // Example: for devicenum "D01" the URL becomes
            // url2?t=&devicenum=D01&page=-1&rows=-1&name=&onlineflag=. With null the devicenum
            // value is left empty, which GetDeviceList uses to ask for every device.
            string strUrl = m_strUrl2;
            strUrl += "?t=";
            strUrl += "&devicenum=";
            if (!string.IsNullOrEmpty(devicenum))
            {
                strUrl += devicenum;
            }
            strUrl += "&page=-1";
            strUrl += "&rows=-1";
            strUrl += "&name=";
            strUrl += "&onlineflag=";
            return CheckResponse(HttpsRequest.GetJson(strUrl, m_strKey), true, false);
        }

        public static DeviceInfo GetDeviceByNum(string devicenum)
        {
            JToken jResult = GetDevice(devicenum);
            if (jResult == null)
            {
                return null;
            }
            var jArray = jResult.SelectToken("result");
            if (jArray != null)
            {
                // Only the first element of "result" is converted. An empty array gives null, the
                // same as a failed request.
                foreach (var jToken in jArray)
                {
                    return JsonToDevice(jToken);
                }
            }
            return null;
        }

        public static bool GetDeviceList()
        {
            JToken jResult = GetDevice(null);
            if (jResult == null)
            {
                return false;
            }
            // The list is cleared only after the request succeeds, so a failed call keeps the
            // previous list.
            m_deviceList.Clear();
            
            var jArray = jResult.SelectToken("result");
            if (jArray != null)
            {
                foreach (var jToken in jArray)
                {
                    m_deviceList.Add(JsonToDevice(jToken));
                }
            }
            return true;
        }

        public static DeviceInfo JsonToDevice(this JToken jToken)
        {
            DeviceInfo device = new DeviceInfo();
            device.imeiormac = JsonGetString(jToken, "imeiormac");
            device.devicenum = JsonGetString(jToken, "devicenum");
            device.devicename = JsonGetString(jToken, "devicename");
            device.onlineflag = JsonGetValue(jToken, "onlineflag");
            device.transtate = JsonGetValue(jToken, "transtate");
            device.rssi = JsonGetValue(jToken, "rssi");
            // An offline device (onlineflag 0) always reports rssi 0, whatever the server sent.
            if(device.onlineflag == 0)
            {
                device.rssi = 0;
            }
            return device;
        }

        public static string JsonGetString(this JToken jToken, string strKey)
        {
            string strVal = "";
            var jVal = jToken.SelectToken(strKey);
            if (jVal != null)
            {
                strVal = jVal.ToString();
            }
            return strVal;
        }

        public static int JsonGetValue(this JToken jToken, string strKey)
        {
            int nVal = 0;
            var jVal = jToken.SelectToken(strKey);
            if (jVal != null)
            {
                // A missing key gives 0, but a present value that is not an integer makes
                // int.Parse throw.
                nVal = int.Parse(jVal.ToString());
            }
            return nVal;
        }

        /// <summary>
        /// Reads the "result" array as bytes. Integer items are converted directly and string items
        /// are parsed as hex, so [16,"1A"] gives 0x10, 0x1A. An integer above 255 or a string with
        /// a "0x" prefix throws.
        /// </summary>
        public static List<Byte> JsonGetResult(this JToken jToken)
        {
            List<Byte> bBuffer = new List<byte>();
            var jArray = jToken.SelectToken("result");
            if (jArray != null)
            {
                Byte bVal = 0;
                foreach (var jVal in jArray)
                {
                    if (jVal.Type == JTokenType.Integer)
                    {
                        bVal = jVal.ToObject<Byte>();
                    }
                    else
                    {
                        bVal = Byte.Parse(jVal.ToString(), NumberStyles.HexNumber);
                    }
                    bBuffer.Add(bVal);
                }
            }
            return bBuffer;
        }

        /// <summary>
        /// Same conversion as JsonGetResult, but from the "gdata" array, the field used by relay
        /// messages and by the heartbeat config.
        /// </summary>
        public static List<Byte> JsonGetMqttResult(this JToken jToken)
        {
            List<Byte> bBuffer = new List<byte>();
            var jArray = jToken.SelectToken("gdata");
            if (jArray != null)
            {
                Byte bVal = 0;
                foreach (var jVal in jArray)
                {
                    if (jVal.Type == JTokenType.Integer)
                    {
                        bVal = jVal.ToObject<Byte>();
                    }
                    else
                    {
                        bVal = Byte.Parse(jVal.ToString(), NumberStyles.HexNumber);
                    }
                    bBuffer.Add(bVal);
                }
            }
            return bBuffer;
        }

        public static string GetTransmitString(string strAction, JArray jArray)
        {
            // Command envelope tagged with the current device and login token; index is always 1.
            JToken jToken = new JObject
            {
                { "devicenum", m_strCurDevicenum },
                { "imeiormac", m_strCurImeiormac },
                { "action", strAction },
                { "key", m_strKey },
                { "index", 1 },
                { "cmds", jArray }
            };
            return jToken.ToString(Formatting.None);
        }

        public static string GetMqttTransmitString(JArray jArray)
        {
            // Example: bytes 1 and 3 become {"r":1,"gdata":[1,3]}, written without whitespace.
            JToken jToken = new JObject
            {
                { "r", 1 },
                { "gdata", jArray }
            };
            return jToken.ToString(Formatting.None);
        }

        private static void OnPlcReceive(byte[] bBuffer, int nSize)
        {
            if (!m_bTransmit)
            {
                return;
            }
            lock (m_sentLock)
            {
                // Marks traffic so the next heartbeat tick is skipped.
                m_bPlcReceive = true;
                JArray hexArray = new JArray();
                // Only the first nSize bytes are used. Each is added as an integer, so a reader of
                // this format takes them through the integer branch of JsonGetMqttResult.
                for (int i = 0; i < nSize; i++)
                {
                    hexArray.Add(bBuffer.GetValue(i));
                }
                if(m_bDebug)
                {
                    DebugMessage("发送数据：" + JsonConvert.SerializeObject(hexArray));
                }
                string strSend = GetMqttTransmitString(hexArray);
                // The reply string from SendString is not used here.
                m_mqttTransmit.SendString(strSend, 0);
            }
        }
        private static void OnTransmitReceive(string strMsg)
        {
            if (!m_bTransmit)
            {
                return;
            }
            // A message that is empty or not JSON is reported to the device form when one is open.
            // Otherwise its gdata bytes go to the PLC, and a message without gdata sends an empty
            // buffer.
            JToken jResult = CheckMqttResponse(strMsg, false, true);
            if (jResult == null)
            {
                if(m_frmDevice != null)
                {
                    m_frmDevice.TranstateError();
                }
                return;
            }
            List<byte> bBuffer = JsonGetMqttResult(jResult);
            m_tcpServer.SentToPLC(bBuffer.ToArray(), bBuffer.Count);
        }

        public static int SentHeart(int nTimeOut)
        {
            // Returns 0 on a parseable reply or when no heartbeat is configured, 1 when the reply
            // is empty, and 2 when the reply is not JSON.
            if(m_bHeartBuffer.Length == 0)
            {
                return 0;
            }
            JArray hexArray = new JArray();
            for (int i = 0; i < m_bHeartBuffer.Length; i++)
            {
                hexArray.Add(m_bHeartBuffer.GetValue(i));
            }
            string strSend = GetMqttTransmitString(hexArray);
            if(m_bDebug)
            {
                DebugMessage("发送心跳包数据：" + JsonConvert.SerializeObject(hexArray));
            }
            string strRev = m_mqttTransmit.SendString(strSend, nTimeOut);
            if(strRev == "")
            { //超时或发送失败
                return 1;
            }
            else if(CheckMqttResponse(strRev, false, true) != null)
            {
                return 0;//返回成功
            }
            return 2;
        }

        public static bool WaitForTransmit()
        {
            // Clearing the flag first lets the timer's next tick send a heartbeat if no PLC data
            // arrives. Up to five heartbeats with a 3000 timeout each are tried, and the first
            // that returns 0 ends the wait with true.
            m_bPlcReceive = false;
            for(int i = 0; i < 5; i++)
            {
                if(SentHeart(3000) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        public static void DebugMessage(string strMsg)
        {
            try
            {
                // Each call opens the file in append mode and writes one line such as
                // "14:03:07.125: text". Any I/O error is swallowed.
                using (StreamWriter writer = new StreamWriter(m_strDebugFile, true))
                {
                    writer.Write(DateTime.Now.ToString("HH:mm:ss.fff"));
                    writer.Write(": ");
                    writer.Write(strMsg);
                    writer.Write("\r\n");
                }
            }
            catch (Exception)
            {

            }
        }

        private static void OnHeartTimer(object source, System.Timers.ElapsedEventArgs e)
        {
            if (!m_bTransmit)
            {
                return;
            }
            lock (m_sentLock)
            {
                // Only code 2 is reported to the form; an empty reply (code 1) is ignored until a
                // later tick. The flag is cleared after each tick, so the check covers one
                // 20-second window.
                if(!m_bPlcReceive)
                {
                    int nRet = SentHeart(3000);
                    if(nRet == 2)
                    {
                        if (m_frmDevice != null)
                        {
                            m_frmDevice.TranstateError();
                        }
                    }
                }
                m_bPlcReceive = false;
            }
        }
    }
}
