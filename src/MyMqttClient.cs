/*
 * Speaks the MQTT packet format directly over a TcpClient. Connect sends CONNECT and SUBSCRIBE and
 * checks each acknowledgement under a 5-second read timeout, then hands the stream to a background
 * receive thread and starts a keep-alive ping timer. Incoming publish payloads go either to a
 * pending SendString call waiting for a reply or to the OnReceive event, with m_replyLock deciding
 * which. Writes from callers, the timer and Close share m_writeLock so packets never interleave.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RemoteTool
{
    /// <summary>
    /// Raised on the receive thread with the UTF-8 payload of each publish that no SendString call
    /// claimed.
    /// </summary>
    public delegate void MqttReceiveHandler(string strMsg);

    /// <summary>
    /// MQTT 3.1.1 client over TcpClient: subscribes to one topic and publishes to another, QoS 0.
    /// </summary>
    public class MyMqttClient
    {
        public string m_strIp = "iot.devicehub.example";
        public int m_nPort = 1883;
        public event MqttReceiveHandler OnReceive;

        private const int m_nKeepAlive = 60;
        private TcpClient m_client = null;
        private NetworkStream m_stream = null;
        private string m_strPubTopic = "";
        private Timer m_pingTimer = null;
        private Object m_writeLock = new Object();
        /// <summary>
        /// m_bWaitReply, m_strReply and m_replyEvent hand one reply from the receive thread to
        /// SendString and are set together under this lock.
        /// </summary>
        private Object m_replyLock = new Object();
        private ManualResetEvent m_replyEvent = new ManualResetEvent(false);
        private bool m_bWaitReply = false;
        private string m_strReply = "";

        public bool Connect(string strSubTopic, string strPubTopic)
        {
            // Drops any earlier connection and ping timer, so Connect can be called again for
            // another device.
            Close();
            try
            {
                m_client = new TcpClient();
                m_client.Connect(m_strIp, m_nPort);
                m_stream = m_client.GetStream();
                // Bounds the wait for CONNACK and SUBACK; a timeout throws into the catch below
                // and Connect returns false.
                m_stream.ReadTimeout = 5000;

                List<byte> bBody = new List<byte>();
                AddString(bBody, "MQTT");
                bBody.Add(4);       //协议版本3.1.1
                bBody.Add(0x02);    //清除会话
                bBody.Add(0);
                // Keep-alive as a 16-bit big-endian value: high byte 0, low byte 60.
                bBody.Add(m_nKeepAlive);
                // A fresh client id on each connect: the prefix plus the first twelve hex digits
                // of a new GUID.
                AddString(bBody, "RemoteTool_" + Guid.NewGuid().ToString("N").Substring(0, 12));
                WritePacket(0x10, bBody);
                byte bType;
                byte[] bAck = ReadPacket(m_stream, out bType);
                // CONNACK (0x20) carries a flags byte then the return code; anything but 0 means
                // the broker refused.
                if (bType != 0x20 || bAck.Length < 2 || bAck[1] != 0)
                {
                    Close();
                    return false;
                }

                bBody.Clear();
                bBody.Add(0);
                bBody.Add(1);       //报文标识符
                AddString(bBody, strSubTopic);
                bBody.Add(0);       //QoS 0
                // 0x82 is SUBSCRIBE with the flag bits MQTT requires for that packet.
                WritePacket(0x82, bBody);
                bAck = ReadPacket(m_stream, out bType);
                // SUBACK (0x90) holds the two-byte packet identifier followed by one return code
                // per topic; 0x80 marks a failed subscription.
                if (bType != 0x90 || bAck.Length < 3 || bAck[2] == 0x80)
                {
                    Close();
                    return false;
                }
                // Once subscribed, the receive thread must wait indefinitely for publishes, so the
                // timeout is lifted.
                m_stream.ReadTimeout = Timeout.Infinite;
                m_strPubTopic = strPubTopic;
            }
            catch (Exception)
            {
                Close();
                return false;
            }
            Thread thread = new Thread(ReceiveThread);
            thread.IsBackground = true;
            // The thread gets this stream as its argument and keeps reading it even after Close
            // resets the fields; a failing read ends it.
            thread.Start(m_stream);
            // The period is 60 × 500 = 30000 ms, half the keep-alive, so a ping reaches the broker
            // well inside its window.
            m_pingTimer = new Timer(OnPingTimer, null, m_nKeepAlive * 500, m_nKeepAlive * 500);
            return true;
        }

        /// <summary>
        /// Publishes strMsg; with nTimeOut > 0 waits that many ms for the next message and returns
        /// it instead of raising OnReceive. Returns "" on a timeout, a failure or nTimeOut 0.
        /// </summary>
        public string SendString(string strMsg, int nTimeOut)
        {
            // Reply state is armed before publishing so a fast reply is not lost to OnReceive.
            if (nTimeOut > 0)
            {
                lock (m_replyLock)
                {
                    m_strReply = "";
                    m_bWaitReply = true;
                    m_replyEvent.Reset();
                }
            }
            try
            {
                List<byte> bBody = new List<byte>();
                AddString(bBody, m_strPubTopic);
                bBody.AddRange(Encoding.UTF8.GetBytes(strMsg));
                // 0x30 is PUBLISH at QoS 0: the body is the length-prefixed topic then the raw
                // payload, with no packet identifier.
                WritePacket(0x30, bBody);
            }
            catch (Exception)
            {
                m_bWaitReply = false;
                return "";
            }
            if (nTimeOut <= 0)
            {
                // With a zero or negative timeout nothing waits, so any reply is raised through
                // OnReceive.
                return "";
            }
            // The receive thread sets this event when it stores a reply.
            m_replyEvent.WaitOne(nTimeOut);
            lock (m_replyLock)
            {
                // Cleared under the lock so a message arriving after a timeout goes to OnReceive
                // instead.
                m_bWaitReply = false;
                return m_strReply;
            }
        }

        public void Close()
        {
            if (m_pingTimer != null)
            {
                m_pingTimer.Dispose();
                m_pingTimer = null;
            }
            if (m_client == null)
            {
                return;
            }
            try
            {
                // DISCONNECT (0xE0, empty body); failures are ignored because the link may already
                // be broken.
                WritePacket(0xE0, new List<byte>());
            }
            catch (Exception)
            {
            }
            // Closing the socket makes the receive thread's blocked read fail, which ends that
            // thread.
            m_client.Close();
            m_client = null;
            m_stream = null;
        }

        private void OnPingTimer(object state)
        {
            try
            {
                // PINGREQ (0xC0, empty body); write failures are ignored.
                WritePacket(0xC0, new List<byte>());
            }
            catch (Exception)
            {
            }
        }

        private void ReceiveThread(object obj)
        {
            NetworkStream stream = (NetworkStream)obj;
            try
            {
                while (true)
                {
                    byte bType;
                    byte[] bBody = ReadPacket(stream, out bType);
                    // Only PUBLISH packets (type nibble 3, any flags) carry messages; ping
                    // responses and other packets are skipped.
                    if ((bType & 0xF0) != 0x30)
                    {
                        continue;
                    }
                    // The payload starts after the two-byte topic length and the topic: a 7-byte
                    // topic gives nStart 9.
                    int nStart = 2 + ((bBody[0] << 8) | bBody[1]);
                    string strMsg = Encoding.UTF8.GetString(bBody, nStart, bBody.Length - nStart);
                    lock (m_replyLock)
                    {
                        // A waiting SendString takes the message and OnReceive is not raised for
                        // it; one message is handed over per wait.
                        if (m_bWaitReply)
                        {
                            m_strReply = strMsg;
                            m_bWaitReply = false;
                            m_replyEvent.Set();
                            continue;
                        }
                    }
                    if (OnReceive != null)
                    {
                        OnReceive(strMsg);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void WritePacket(byte bType, List<byte> bBody)
        {
            List<byte> bPacket = new List<byte>();
            bPacket.Add(bType);
            int nLength = bBody.Count;
            // Remaining length as MQTT's variable-length integer, 7 bits per byte, low group
            // first, top bit set while more follow: 200 becomes 0xC8 0x01, and 0 still writes one
            // byte.
            do
            {
                byte bVal = (byte)(nLength % 128);
                nLength /= 128;
                if (nLength > 0)
                {
                    bVal |= 0x80;
                }
                bPacket.Add(bVal);
            } while (nLength > 0);
            bPacket.AddRange(bBody);
            // Callers, the ping timer and Close may write at once; the lock keeps whole packets
            // apart.
            lock (m_writeLock)
            {
                m_stream.Write(bPacket.ToArray(), 0, bPacket.Count);
            }
        }

        private static byte[] ReadPacket(NetworkStream stream, out byte bType)
        {
            bType = ReadBytes(stream, 1)[0];
            int nLength = 0;
            int nShift = 0;
            byte bVal;
            // Reverses the encoding in WritePacket: 0xC8 then 0x01 gives 72 + (1 << 7) = 200.
            do
            {
                bVal = ReadBytes(stream, 1)[0];
                nLength |= (bVal & 0x7F) << nShift;
                nShift += 7;
            } while ((bVal & 0x80) != 0);
            return ReadBytes(stream, nLength);
        }

        private static byte[] ReadBytes(NetworkStream stream, int nSize)
        {
            byte[] bBuffer = new byte[nSize];
            int nRead = 0;
            // Read can return fewer bytes than asked, so it loops; nSize 0 returns an empty array
            // without reading.
            while (nRead < nSize)
            {
                int nCount = stream.Read(bBuffer, nRead, nSize - nRead);
                // Zero means the peer closed the connection; the IOException fails Connect or ends
                // the receive loop.
                if (nCount <= 0)
                {
                    throw new IOException();
                }
                nRead += nCount;
            }
            return bBuffer;
        }

        private static void AddString(List<byte> bBody, string strVal)
        {
            byte[] bVal = Encoding.UTF8.GetBytes(strVal);
            // Two-byte big-endian length prefix then the UTF-8 bytes: "MQTT" becomes 00 04 4D 51
            // 54 54.
            bBody.Add((byte)(bVal.Length >> 8));
            bBody.Add((byte)(bVal.Length & 0xFF));
            bBody.AddRange(bVal);
        }
    }
}
