using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Executor.Tests
{
    public class ProgramTests
    {
        static readonly string m_strRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));

        static void Send(string strCmd)
        {
            using (TcpClient client = new TcpClient())
            {
                client.Connect("127.0.0.1", 7996);
                byte[] arrMsg = Encoding.UTF8.GetBytes(strCmd);
                client.GetStream().Write(arrMsg, 0, arrMsg.Length);
            }
        }

        [Theory]
        [InlineData("/Kill Executor")]
        [InlineData("/Release Executor")]
        public void BuiltProgramTakesCommandsOn7996AndEnds(string strEndCmd)
        {
            string strRegistry = Path.Combine(Path.GetTempPath(), "executor-registry-" + Guid.NewGuid().ToString("N"));
            foreach (string strFile in Directory.GetFiles(Path.Combine(m_strRoot, "stubs", "registry"), "*", SearchOption.AllDirectories))
            {
                string strTarget = strRegistry + strFile.Substring(Path.Combine(m_strRoot, "stubs", "registry").Length);
                Directory.CreateDirectory(Path.GetDirectoryName(strTarget));
                File.Copy(strFile, strTarget);
            }

            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Executor.exe") + "\"");
            info.UseShellExecute = false;
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = strRegistry;
            info.EnvironmentVariables["PATH"] = Path.Combine(m_strRoot, "stubs") + ":" + info.EnvironmentVariables["PATH"];

            using (Listener notify = new Listener(4686))
            using (Process executor = Process.Start(info))
            {
                try
                {
                    for (int i = 0; ; i++)
                    {
                        try
                        {
                            Send("/StartService #Mgmt#");
                            break;
                        }
                        catch (SocketException)
                        {
                            if (i == 100)
                                throw;
                            Thread.Sleep(100);
                        }
                    }
                    Assert.Equal("/StartService #Mgmt", notify.Next());

                    Send(strEndCmd);
                    Assert.True(executor.WaitForExit(10000));
                }
                finally
                {
                    if (!executor.HasExited)
                        executor.Kill();
                    Directory.Delete(strRegistry, true);
                }
            }
        }
    }
}
