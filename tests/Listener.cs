/*
 * Test helper that accepts connections on a loopback port in a background thread. It reads each
 * connection to its end as one message and queues it for Next, which hands messages out in arrival
 * order. Tests share fixed ports and one registry, which is why the assembly attribute turns off
 * parallel test runs.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Executor.Tests
{
    /// <summary>
    /// Takes the messages sent to one port on 127.0.0.1: one message per connection, as the Executor sends them.
    /// </summary>
    sealed class Listener : IDisposable
    {
        readonly TcpListener m_listener;
        readonly BlockingCollection<string> m_messages = new BlockingCollection<string>();

        public Listener(int nPort)
        {
            m_listener = new TcpListener(IPAddress.Loopback, nPort);
            // Lets a new Listener bind the same port right after the previous test's listener
            // closed.
            m_listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            m_listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        void Accept()
        {
            try
            {
                // Runs until Dispose stops the listener, which makes AcceptTcpClient throw. An
                // error on any single connection, such as the 10-second receive timeout, also ends
                // the loop.
                while (true)
                {
                    using (TcpClient client = m_listener.AcceptTcpClient())
                    using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8))
                    {
                        client.ReceiveTimeout = 10000;
                        m_messages.Add(reader.ReadToEnd());
                    }
                }
            }
            catch (Exception)
            {
                // stopped
            }
        }

        /// <summary>The next message, or null when none comes within the time.</summary>
        public string Next(int nTimeoutMs = 10000)
        {
            string strMsg;
            return m_messages.TryTake(out strMsg, nTimeoutMs) ? strMsg : null;
        }

        public void Dispose()
        {
            m_listener.Stop();
        }
    }
}
