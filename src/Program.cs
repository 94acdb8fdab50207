using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Executor
{
    static class Program
    {
        /// <summary>
        /// 127.0.0.1:7996 에서 접속 하나에 명령 하나를 받아 SystemControl.DoAction 으로 넘긴다.
        /// </summary>
        [STAThread]
        static void Main()
        {
            SystemControl systemControl = new SystemControl();
            systemControl.init();

            TcpListener listener = new TcpListener(IPAddress.Parse("127.0.0.1"), 7996);
            listener.Start();

            // The flag is only checked before each accept, so while AcceptTcpClient is blocked a
            // change takes effect only after another connection arrives.
            while (!SystemControl.KILL_ORDER)
            {
                string strCmd;
                using (TcpClient client = listener.AcceptTcpClient())
                using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8))
                {
                    strCmd = reader.ReadToEnd();
                }

                try
                {
                    systemControl.DoAction(strCmd);
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }

                // The comparison is exact, so any trailing newline or space keeps these from
                // ending the loop. DoAction has already received them either way.
                if (strCmd == "/Release Executor")
                {
                    systemControl.Relase();
                    break;
                }
                if (strCmd == "/Kill Executor")
                {
                    SystemControl.KILL_ORDER = true;
                }
            }

            listener.Stop();
        }
    }
}
