/*
 * End-to-end test of the built program. It runs Executor.exe under mono, with a private copy of
 * the stub registry files and the stub programs first on PATH. It sends a start command to port
 * 7996 and expects the forwarded notification on port 4686. It then checks that each of the two
 * end commands makes the process exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CommonLib;
using Xunit;

namespace Executor.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Four folders above the test output folder, where the stubs folder lives.
        /// </summary>
        static readonly string m_strRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));

        [Theory]
        [InlineData("/Kill Executor")]
        [InlineData("/Release Executor")]
        public void BuiltProgramTakesCommandsOn7996AndEnds(string strEndCmd)
        {
            // A fresh copy per run, so the program's registry writes never change the stub files
            // and no two runs share state.
            string strRegistry = Path.Combine(Path.GetTempPath(), "executor-registry-" + Guid.NewGuid().ToString("N"));
            string strStubRegistry = Path.Combine(m_strRoot, "stubs", "registry");
            foreach (string strFile in Directory.GetFiles(strStubRegistry, "*", SearchOption.AllDirectories))
            {
                string strTarget = strRegistry + strFile.Substring(strStubRegistry.Length);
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
                    // Retries every 100 ms for about 10 seconds until the program is listening.
                    // The expected notification lacks the trailing '#'.
                    for (int i = 0; i < 100 && !TCPConnection.SendTCPMessage("127.0.0.1", 7996, "/StartService #Mgmt#"); i++)
                        Thread.Sleep(100);
                    Assert.Equal("/StartService #Mgmt", notify.Next());

                    Assert.True(TCPConnection.SendTCPMessage("127.0.0.1", 7996, strEndCmd));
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
