/*
 * Runs SystemControl.DoAction inside the test process against a file-based registry under the temp
 * folder and checks what it produces. Results are read as registry values, as messages caught by
 * listeners on ports 7995 and 4686, and through a fake NTP server on UDP 123 and a fake HTTP
 * update server. xUnit builds a new instance per test, so the constructor resets the registry,
 * binds the listeners and calls init() before every test, and Dispose undoes that.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CommonLib;
using Microsoft.Win32;
using Xunit;

namespace Executor.Tests
{
    /// <summary>
    /// Each job of SystemControl.DoAction, as the program joins it: init(), then the command text.
    /// </summary>
    public class SystemControlTests : IDisposable
    {
        /// <summary>
        /// One folder per test process, holding the registry files, the setup script and its
        /// output.
        /// </summary>
        static readonly string m_strTemp = Path.Combine(Path.GetTempPath(), "executor-tests-" + Process.GetCurrentProcess().Id);
        /// <summary>
        /// Filled from a fixed seed, so every run serves the same 200,000 bytes and the saved file
        /// can be compared byte for byte.
        /// </summary>
        static readonly byte[] m_arrModel = new byte[200000];
        /// <summary>
        /// Once set it stays set, so the stop test resets it before use.
        /// </summary>
        static readonly ManualResetEvent m_releaseSlow = new ManualResetEvent(false);

        readonly Listener m_manager = new Listener(7995);
        readonly Listener m_notify = new Listener(4686);
        readonly SystemControl m_control = new SystemControl();

        static SystemControlTests()
        {
            Directory.CreateDirectory(m_strTemp);
            // Runs before any registry access in this process, so both the tests and the code
            // under test use the files under m_strTemp.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(m_strTemp, "registry"));
            new Random(1).NextBytes(m_arrModel);
        }

        // An update server on a free port of 127.0.0.1, set as Updater\UpdateServer, until it is disposed.
        static HttpListener StartUpdateServer()
        {
            // Port 0 lets the system pick a free port. It is released at once so HttpListener can
            // take the same number.
            TcpListener freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            string strUrl = "http://127.0.0.1:" + ((IPEndPoint)freePort.LocalEndpoint).Port + "/";
            freePort.Stop();

            HttpListener server = new HttpListener();
            server.Prefixes.Add(strUrl);
            server.Start();
            // Stored with a trailing slash; DoUpdate trims it and puts one slash before each model
            // name.
            Registry.SetValue(Key(@"Executor\UX\Updater"), "UpdateServer", strUrl);
            new Thread(() => ServeUpdates(server)) { IsBackground = true }.Start();
            return server;
        }

        // Serves m_arrModel under any name but "Missing"; "Slow" waits halfway until m_releaseSlow is set.
        static void ServeUpdates(HttpListener server)
        {
            try
            {
                while (server.IsListening)
                {
                    HttpListenerContext context = server.GetContext();
                    string strName = context.Request.Url.AbsolutePath.Trim('/');
                    try
                    {
                        if (strName == "Missing")
                        {
                            context.Response.StatusCode = 404;
                        }
                        else
                        {
                            // Sending the length lets the client compute percentages. Flushing the
                            // first half makes a progress message go out before a "Slow" response
                            // pauses.
                            context.Response.ContentLength64 = m_arrModel.Length;
                            int nHalf = m_arrModel.Length / 2;
                            context.Response.OutputStream.Write(m_arrModel, 0, nHalf);
                            context.Response.OutputStream.Flush();
                            if (strName == "Slow")
                                m_releaseSlow.WaitOne(10000);
                            context.Response.OutputStream.Write(m_arrModel, nHalf, m_arrModel.Length - nHalf);
                        }
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                        // the client went away
                    }
                }
            }
            catch (Exception)
            {
                // the server was closed
            }
        }

        public SystemControlTests()
        {
            // Clears what earlier tests wrote; false means an absent subtree is no error.
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
            Registry.LocalMachine.DeleteSubKeyTree("SYSTEM", false);
            Registry.SetValue(Key(@"Executor\UX\ServiceManager"), "Services", "MediaGateway#Mgmt");
            Registry.SetValue(Key(@"Executor\UX\ServiceManager"), "Path", "/opt/ServiceManager");
            Registry.SetValue(Key(@"Executor\UX\MediaGateway"), "SetupPath", Path.Combine(m_strTemp, "setup.sh"));
            m_control.init();
        }

        public void Dispose()
        {
            m_control.Relase();
            m_manager.Dispose();
            m_notify.Dispose();
        }

        static string Key(string strKey)
        {
            return @"HKEY_LOCAL_MACHINE\SOFTWARE\" + strKey;
        }

        const string m_strServers = @"Microsoft\Windows\CurrentVersion\DateTime\Servers";
        const string m_strW32Time = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\W32Time\";

        static string Value(string strKey, string strName)
        {
            // Null for a missing key or value name. Other values come back as text, so a DWORD
            // 1000 reads "1000".
            object objValue = Registry.GetValue(strKey, strName, null);
            return objValue == null ? null : objValue.ToString();
        }

        [Fact]
        public void StartAllServicesNotifies()
        {
            // Each of these two commands is expected to reach the 4686 listener word for word.
            m_control.DoAction("/start_iPOLiS");
            Assert.Equal("/start_iPOLiS", m_notify.Next());
        }

        [Fact]
        public void StopAllServicesNotifies()
        {
            m_control.DoAction("/stop_iPOLiS");
            Assert.Equal("/stop_iPOLiS", m_notify.Next());
        }

        [Fact]
        public void AutomaticStartPutsServiceManagerIntoRunKey()
        {
            m_control.DoAction("/service:auto_iPOLiS");
            // The Run value is the ServiceManager Path from the constructor with
            // \ServiceManager.exe appended.
            Assert.Equal("/opt/ServiceManager\\ServiceManager.exe", Value(Key(@"Microsoft\Windows\CurrentVersion\Run"), "SSM Service Manager"));
        }

        [Fact]
        public void ManualStartTakesServiceManagerOutOfRunKey()
        {
            // Putting a value there first shows removal rather than mere absence.
            Registry.SetValue(Key(@"Microsoft\Windows\CurrentVersion\Run"), "SSM Service Manager", "x");
            m_control.DoAction("/service:manual_iPOLiS");
            Assert.Null(Value(Key(@"Microsoft\Windows\CurrentVersion\Run"), "SSM Service Manager"));
        }

        [Theory]
        [InlineData("/StartService")]
        [InlineData("/StopService")]
        public void StartOrStopOneServiceNotifiesOnlyForAnInstalledName(string strCmd)
        {
            // The unknown name goes first. Next returns the oldest queued message, so the test
            // fails if that name produced one.
            m_control.DoAction(strCmd + " #NotInstalled#");
            m_control.DoAction(strCmd + " #Mgmt#");
            Assert.Equal(strCmd + " #Mgmt", m_notify.Next());
        }

        [Fact]
        public void ExecuteSetupFormStartsTheServicesSetupProgram()
        {
            string strOut = Path.Combine(m_strTemp, "setup.out");
            File.Delete(strOut);
            // The script writes its first argument to setup.out, which shows the setup program
            // receives the service name.
            File.WriteAllText(Path.Combine(m_strTemp, "setup.sh"), "#!/bin/sh\necho \"$1\" > " + strOut + "\n");
            Process.Start("chmod", "+x " + Path.Combine(m_strTemp, "setup.sh")).WaitForExit(5000);

            m_control.DoAction("/ExecuteSetupForm #MediaGateway#");

            // Waits about 10 seconds for the script, plus 100 ms so echo has finished writing.
            for (int i = 0; i < 100 && !File.Exists(strOut); i++)
                Thread.Sleep(100);
            Thread.Sleep(100);
            Assert.Equal("MediaGateway\n", File.ReadAllText(strOut));
        }

        [Fact]
        public void MediagatewayFieldsLandUnderEXAndLaterWritesUnderUX()
        {
            // Existing EX values the command must keep, because the empty field and the "..."
            // field leave a value unchanged.
            Registry.SetValue(Key(@"Executor\EX\MediaGateway"), "MGPort", 1000);
            Registry.SetValue(Key(@"Executor\EX\MediaGateway"), "MulticastStart", "239.0.0.1");

            m_control.DoAction("/ChangeMediagatewayIPPort #mg1.test##sm.test#7001#mg2.test#...#239.0.0.9#5000#80#554#443");

            string strEX = Key(@"Executor\EX\MediaGateway");
            // Fields after the first '#' map in order to these names. For example, the fourth,
            // "7001", becomes SMPort, while MGPort keeps 1000.
            Assert.Equal(new[] { "mg1.test", "1000", "sm.test", "7001", "mg2.test", "239.0.0.1", "239.0.0.9", "5000", "80", "554", "443" },
                new[] { "MGNIC1", "MGPort", "SMAddress", "SMPort", "MGNIC2", "MulticastStart", "MulticastEnd", "MulticastPort", "HttpPort", "RtspPort", "SSLPort" }
                    .Select(strName => Value(strEX, strName)));

            // This write lands under UX and EX keeps the old value, so the model is back to UX
            // after the previous command.
            m_control.DoAction("/Set_SMAddress #sm2.test");
            Assert.Equal("sm2.test", Value(Key(@"Executor\UX\MediaGateway"), "SMAddress"));
            Assert.Equal("sm.test", Value(strEX, "SMAddress"));
        }

        [Fact]
        public void SystemManagerPortsAreWritten()
        {
            m_control.DoAction("/ChnageSystemManagerIPPort #7100#7101");
            Assert.Equal("7100", Value(Key(@"Executor\UX\Mgmt"), "SMPort"));
            Assert.Equal("7101", Value(Key(@"Executor\UX\Mgmt"), "SMSSLPort"));
        }

        [Fact]
        public void LanguageIsWritten()
        {
            m_control.DoAction("/ChangeLanguage #ko#");
            Assert.Equal("ko", Value(Key(@"Executor\UX\COMMON"), "Language"));
        }

        [Theory]
        [InlineData(0x24, "/Result_Sync #")]      // a server's reply
        [InlineData(0x23, "/Result_Fail_Sync #")] // a client's packet is no valid answer
        public void SyncNowAsksTheServerAndReportsTheResult(byte nFirstByte, string strExpected)
        {
            using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 123)))
            {
                server.Client.ReceiveTimeout = 10000;
                m_control.DoAction("/StartSyncTime_EE #127.0.0.1#false");

                IPEndPoint client = null;
                byte[] arrRequest = server.Receive(ref client);
                byte[] arrReply = new byte[48];
                arrReply[0] = nFirstByte;
                // Copies the request's transmit timestamp into the originate, receive and transmit
                // fields, so NTPClient's echo check passes and offset and delay come out small.
                // The low three bits of the first byte decide the mode check: 4 for 0x24, 3 for
                // 0x23.
                for (int nOffset = 24; nOffset <= 40; nOffset += 8)
                    Array.Copy(arrRequest, 40, arrReply, nOffset, 8);
                server.Send(arrReply, arrReply.Length, client);

                // The outcome arrives at the 7995 listener, and only the start of its text is
                // fixed.
                Assert.StartsWith(strExpected, m_manager.Next());
            }
        }

        [Fact]
        public void LastSyncTimeIsRecorded()
        {
            m_control.DoAction("/SetLastNTPSync_NOW");
            // Stored as text that DateTime.Parse reads in local time; it must fall within the last
            // minute.
            DateTime dtLast = DateTime.Parse(Value(Key(@"Executor\UX\ServiceManager"), "LastNTPSync"));
            Assert.InRange(dtLast, DateTime.Now.AddMinutes(-1), DateTime.Now);
        }

        [Fact]
        public void SyncIntervalIsWritten()
        {
            m_control.DoAction("/Change_Sync_Time #30");
            Assert.Equal("30", Value(m_strW32Time + @"TimeProviders\NtpClient", "SpecialPollInterval"));
        }

        [Fact]
        public void DeleteNTPServerKeepsTheOthersAndTheSelection()
        {
            // Servers are the numbered values "1" to "3". The default value "" holds the number of
            // the selected one, here b.test.
            Registry.SetValue(Key(m_strServers), "", "2");
            Registry.SetValue(Key(m_strServers), "1", "a.test");
            Registry.SetValue(Key(m_strServers), "2", "b.test");
            Registry.SetValue(Key(m_strServers), "3", "c.test");

            m_control.DoAction("/DeleteNTP #a.test");

            // a.test goes and the others move down to "1" and "2". "3" disappears, and the
            // selection follows b.test from "2" to "1".
            Assert.Equal(new[] { "1", "b.test", "c.test", null }, new[] { "", "1", "2", "3" }.Select(strName => Value(Key(m_strServers), strName)));
            Assert.Equal("/Update_NTP_CONTROL", m_manager.Next());
        }

        [Fact]
        public void SetEveryThingWritesW32TimeAndAddsOrSelectsTheServer()
        {
            Registry.SetValue(Key(m_strServers), "", "1");
            Registry.SetValue(Key(m_strServers), "1", "a.test");

            // The fields are the poll interval, two flags and a server. Both flags true give
            // AnnounceFlags 5, an enabled NTP server and type NTP. b.test is appended as "2",
            // selected, and announced to the manager.
            m_control.DoAction("/Sync_SetEveryThing #60#true#true#b.test");
            Assert.Equal("60", Value(m_strW32Time + @"TimeProviders\NtpClient", "SpecialPollInterval"));
            Assert.Equal("5", Value(m_strW32Time + "Config", "AnnounceFlags"));
            Assert.Equal("1", Value(m_strW32Time + @"TimeProviders\NTPServer", "Enabled"));
            Assert.Equal("NTP", Value(m_strW32Time + "Parameters", "Type"));
            Assert.Equal(new[] { "2", "a.test", "b.test" }, new[] { "", "1", "2" }.Select(strName => Value(Key(m_strServers), strName)));
            Assert.Equal("/Add_NTP_SERVER #b.test", m_manager.Next());

            // Both flags false give AnnounceFlags 10 and type NoSync. a.test already exists, so it
            // is only selected again: no entry is added and no message comes within a second.
            m_control.DoAction("/Sync_SetEveryThing #60#false#false#a.test");
            Assert.Equal("10", Value(m_strW32Time + "Config", "AnnounceFlags"));
            Assert.Equal("NoSync", Value(m_strW32Time + "Parameters", "Type"));
            Assert.Equal(new[] { "1", "a.test", "b.test", null }, new[] { "", "1", "2", "3" }.Select(strName => Value(Key(m_strServers), strName)));
            Assert.Null(m_manager.Next(1000));
        }

        [Fact]
        public void UpdaterSettingsAreWritten()
        {
            m_control.DoAction("/Updater_Setting #1#24#2026-12-01#03:00#0#ModelA");
            // The six fields are stored in order under the six value names.
            Assert.Equal(new[] { "1", "24", "2026-12-01", "03:00", "0", "ModelA" },
                new[] { "AutoUpdate", "CheckInterval", "AutoUpdateDate", "UpdateTime", "UpdateWeek", "AutoUpdateList" }
                    .Select(strName => Value(Key(@"Executor\UX\Updater"), strName)));
        }

        [Fact]
        public void UpdaterDownloadsEachModelAndReportsAMissingOneAsFailed()
        {
            // The download goes to this process's base folder, so the old file is deleted first to
            // make the final comparison meaningful.
            string strFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Update", "ModelA");
            File.Delete(strFile);

            using (StartUpdateServer())
            {
                // ModelA is tried first. A failure does not stop the run, so Missing is still
                // fetched after it, gets a 404 and is reported as 2.
                m_control.DoAction("/Updater_Execute #ModelA#Missing");

                string strMsg = m_manager.Next();
                Assert.StartsWith("/Updater_NOTIC_PROGRESS_DOWNLOAD #ModelA#", strMsg);
                while (strMsg != null && strMsg.StartsWith("/Updater_NOTIC_PROGRESS_DOWNLOAD"))
                    strMsg = m_manager.Next();
                Assert.Equal("/Updater_NOERROR #ModelA#", strMsg);
                Assert.Equal("/Updater_MESSAGE_EE #Missing#2", m_manager.Next());
            }
            Assert.Equal(m_arrModel, File.ReadAllBytes(strFile));
        }

        [Fact]
        public void UpdaterStopReportsStoppedAndTakesNoFurtherModel()
        {
            m_releaseSlow.Reset();
            using (StartUpdateServer())
            {
                m_control.DoAction("/Updater_Execute #Slow#ModelA");
                // The server has now sent half the file and waits on the gate, so the stop arrives
                // while the download is in progress.
                Assert.StartsWith("/Updater_NOTIC_PROGRESS_DOWNLOAD #Slow#", m_manager.Next());

                m_control.DoAction("/Updater_StopFileDownload");
                // Releasing the gate lets the next chunk arrive. The read loop then sees the stop
                // flag and ends the whole run.
                m_releaseSlow.Set();

                string strMsg = m_manager.Next();
                while (strMsg != null && strMsg.StartsWith("/Updater_NOTIC_PROGRESS_DOWNLOAD #Slow#"))
                    strMsg = m_manager.Next();
                // 3 is DOWNLOAD_STOP. Since the run ends there, ModelA is never fetched and
                // nothing more comes within a second.
                Assert.Equal("/Updater_MESSAGE_EE #Slow#3", strMsg);
                Assert.Null(m_manager.Next(1000));
            }
        }

        [Fact]
        public void StartUpdateRequestSendsPathFileInfoToTheGivenAddress()
        {
            using (Listener sender = new Listener(7043))
            {
                // The reply is expected on port 7043 of the address given in the command.
                m_control.DoAction("/Updater_StartUpdate #127.0.0.1");
                Assert.Equal("/Updater_SendPathFileInfo", sender.Next());
            }
        }

        [Fact]
        public void GetRegValueOfMissingValueAnswersFalse()
        {
            string strValue = "";
            // The ServiceManager key exists from the constructor but has no Missing value, so
            // Registry.GetValue returns the null default.
            Assert.False(CommUtil.GetRegValue(@"ServiceManager\Missing", ref strValue));
        }
    }
}
