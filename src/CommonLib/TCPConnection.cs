/*
 * Sends one UTF-8 message per TCP connection: connect, write, then close on dispose. Closing ends
 * the stream, so a receiver that reads to the end gets exactly this text. Any failure, including a
 * refused connection, is traced and returns false, which callers use to retry.
 */
using System.Net.Sockets;
using System.Text;

namespace CommonLib
{
    public static class TCPConnection
    {
        /// <summary>
        /// 접속해서 메시지를 UTF-8로 보내고 닫는다. 접속이 안 되면 false.
        /// </summary>
        public static bool SendTCPMessage(string strIP, int nPort, string strMsg)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(strIP, nPort);
                    byte[] arrSendMsg = Encoding.UTF8.GetBytes(strMsg);
                    client.GetStream().Write(arrSendMsg, 0, arrSendMsg.Length);
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("SendTCPMessage Fail!" + ex.Message);
                return false;
            }

            return true;
        }
    }
}
