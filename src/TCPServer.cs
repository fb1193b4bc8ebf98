/*
 * Relay endpoint for the PLC programming software that listens only on the loopback address. Run
 * starts a background accept thread, and each accepted connection gets its own receive thread that
 * passes every chunk read to OnReceive. SentToPLC writes back to whichever connection is current.
 * m_clientLock guards that shared m_client against the accept, receive, send and stop paths.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RemoteTool
{
    public delegate void PlcReceiveHandler(byte[] bBuffer, int nSize);

    /// <summary>
    /// Local TCP server for the PLC programming software: one connection at a time, a new one
    /// replaces the old.
    /// </summary>
    public class TCPServer
    {
        public int m_nPort = 6000;
        public event PlcReceiveHandler OnReceive;

        private TcpListener m_listener = null;
        private TcpClient m_client = null;
        private Object m_clientLock = new Object();

        public bool Run()
        {
            try
            {
                // Loopback only, so only processes on this machine can connect; a busy port makes
                // Start throw and Run return false.
                m_listener = new TcpListener(IPAddress.Loopback, m_nPort);
                m_listener.Start();
            }
            catch (Exception)
            {
                m_listener = null;
                return false;
            }
            Thread thread = new Thread(AcceptThread);
            thread.IsBackground = true;
            // The listener is passed in; Stop's listener.Stop makes AcceptTcpClient throw, which
            // ends this thread.
            thread.Start(m_listener);
            return true;
        }

        public void Stop()
        {
            if (m_listener != null)
            {
                m_listener.Stop();
                m_listener = null;
            }
            lock (m_clientLock)
            {
                if (m_client != null)
                {
                    m_client.Close();
                    m_client = null;
                }
            }
        }

        public void SentToPLC(byte[] bBuffer, int nSize)
        {
            lock (m_clientLock)
            {
                // With no connection the data is dropped without notice; write errors are ignored
                // too.
                if (m_client == null)
                {
                    return;
                }
                try
                {
                    m_client.GetStream().Write(bBuffer, 0, nSize);
                }
                catch (Exception)
                {
                }
            }
        }

        private void AcceptThread(object obj)
        {
            TcpListener listener = (TcpListener)obj;
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (m_clientLock)
                    {
                        if (m_client != null)
                        {
                            // Closing the older connection ends its receive thread.
                            m_client.Close();
                        }
                        m_client = client;
                    }
                    Thread thread = new Thread(ReceiveThread);
                    thread.IsBackground = true;
                    thread.Start(client);
                }
            }
            catch (Exception)
            {
            }
        }

        private void ReceiveThread(object obj)
        {
            TcpClient client = (TcpClient)obj;
            // One buffer is reused for every read, so an OnReceive handler must use the bytes
            // before returning.
            byte[] bBuffer = new byte[4096];
            try
            {
                NetworkStream stream = client.GetStream();
                int nSize;
                while ((nSize = stream.Read(bBuffer, 0, bBuffer.Length)) > 0)
                {
                    if (OnReceive != null)
                    {
                        OnReceive(bBuffer, nSize);
                    }
                }
            }
            catch (Exception)
            {
            }
            lock (m_clientLock)
            {
                // The field is cleared only if no newer connection has already taken it over.
                if (m_client == client)
                {
                    m_client = null;
                }
            }
            client.Close();
        }
    }
}
