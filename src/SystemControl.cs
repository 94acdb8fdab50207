/*
 * Runs text commands against this machine. The commands control a list of installed services and a
 * watch service, Windows Time (W32Time) registry settings and the NTP server list, registry
 * configuration values, and an updater. DoAction is the single entry point: it matches a command
 * prefix, splits the rest on '#' and then writes registry values, starts or stops services, or
 * starts worker threads. Results go back as plain text over local TCP connections, through
 * SendMessageToServiceManager or TCPConnection. init must run before DoAction or Relase because it
 * creates the updater and the NTP name list. The NTP helpers share the fields that ReadNTPServers
 * fills, so AddNTPServer and DeleteNTPServer re-read the registry before they change anything.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using System.Management;
using System.ServiceProcess;
using System.Net;
using System.Runtime.InteropServices;


using ServiceClass;
using CommonLib;
using ServiceClass.Updater;

namespace Executor
{
    class SystemControl
    {
        #region 멤버 변수

        /// <summary>
        /// Services that StartService and StopService walk in list order. init replaces this list
        /// with the result of GetInstalledServices.
        /// </summary>
        List<BaseServiceClass> m_lstBaseService = new List<BaseServiceClass>();
        /// <summary>
        /// Started after all listed services and stopped before them. Its m_strWatchService name is
        /// also the Windows service that SetServiceStartMode reconfigures.
        /// </summary>
        ServiceClass.WatchService.WatchService m_watchService = new ServiceClass.WatchService.WatchService();
        /// <summary>
        /// Created in init, which registers RequestFromUpdater as its callback. Relase and the
        /// updater commands use it without a null check, so init must have run first.
        /// </summary>
        UpdaterApplication m_Updater;
        /// <summary>
        /// Server names from the numbered registry values, in ascending name order starting at
        /// m_nNTPmin. Position i here matches registry value name (i + m_nNTPmin).
        /// </summary>
        List<string> NTPServerName;
        /// <summary>
        /// -100 is a sentinel meaning no numbered NTP value has been read yet. ReadNTPServers
        /// otherwise sets it to the smallest numeric value name, which is the base for all
        /// index-to-name arithmetic.
        /// </summary>
        int m_nNTPmin = -100;
        /// <summary>
        /// Text of the registry default (empty-named) value under the Servers key, which holds the
        /// number of the selected server, for example "2".
        /// </summary>
        string m_strSelectedNTPServer = "";
        #endregion

        #region 변수 선언 부분
        /// <summary>
        /// Used for Windows 5.1 and later so that a 32-bit process on a 64-bit OS still sees the
        /// real processor architecture.
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern void GetNativeSystemInfo(ref SystemControl.SYSTEM_INFO lpSystemInfo);

        /// <summary>
        /// Fallback for older Windows. It reports the architecture as seen by the calling process.
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern void GetSystemInfo(ref SystemControl.SYSTEM_INFO lpSystemInfo);

        /// <summary>
        /// Static, so it is shared by every instance. init resets it to false.
        /// </summary>
        public static bool KILL_ORDER;

        /// <summary>
        /// Values of SYSTEM_INFO.wProcessorArchitecture from the Windows API that GetPlatform maps
        /// onto Platform. Any other value, including 65535, maps to Unknown.
        /// </summary>
        internal const ushort PROCESSOR_ARCHITECTURE_INTEL = 0;
        internal const ushort PROCESSOR_ARCHITECTURE_IA64 = 6;
        internal const ushort PROCESSOR_ARCHITECTURE_AMD64 = 9;
        internal const ushort PROCESSOR_ARCHITECTURE_UNKNOWN = 65535;
        #endregion

        #region 구조체

        /// <summary>
        /// Marshaled by field order into the native SYSTEM_INFO, so the order, types and count of
        /// fields must not change. A mismatch corrupts every field after it.
        /// </summary>
        internal struct SYSTEM_INFO
        {
            public ushort wProcessorArchitecture;
            public ushort wReserved;
            public uint dwPageSize;
            public IntPtr lpMinimumApplicationAddress;
            public IntPtr lpMaximumApplicationAddress;
            public UIntPtr dwActiveProcessorMask;
            public uint dwNumberOfProcessors;
            public uint dwProcessorType;
            public uint dwAllocationGranularity;
            public ushort wProcessorLevel;
            public ushort wProcessorRevision;
        }
        #endregion

        #region enum 
        /// <summary>
        /// Result of GetPlatform. IA64 and AMD64 both map to X64.
        /// </summary>
        public enum Platform
        {
            X86,
            X64,
            Unknown,
        }
        #endregion

        public static bool m_isStart = false;
        /// <summary>
        /// Names of configuration values. Most are written through SystemConfig by the
        /// /ChangeMediagatewayIPPort command; reg_SMAddress is also written under "MediaGateway\"
        /// by /Set_SMAddress.
        /// </summary>
        public static string reg_MGAddress = "MGNIC1";
        public static string reg_MGPort = "MGPort";
        public static string reg_SMAddress = "SMAddress";
        public static string reg_SMPort = "SMPort";
        public static string reg_MGAddress2 = "MGNIC2";
        public static string reg_MulticastPort = "MulticastPort";
        public static string reg_MulticastStart = "MulticastStart";
        public static string reg_MulticastEnd = "MulticastEnd";
        public static string reg_HTTPPort = "HttpPort";
        public static string reg_RTSPPort = "RtspPort";
        public static string reg_SSLPort = "SSLPort";

        /// <summary>
        /// Must be called once before any other instance method. It loads the service list, clears
        /// the shared sync flag and creates the NTP list and the updater.
        /// </summary>
        public void init()
        {
            m_lstBaseService = ServiceClass.SystemControl.GetInstalledServices();
            KILL_ORDER = false;

            //NTP Server 제어 관련
            flag_Sync = false;
            NTPServerName = new List<string>();
            m_Updater = new UpdaterApplication();
            // From here on, updater progress and results arrive in RequestFromUpdater, which may
            // run on the updater's own thread.
            m_Updater.Register_Callback(RequestFromUpdater);
        }

        /// <summary>
        /// Thread running m_Updater.DoUpdate, started by /Updater_Execute. It is kept so that
        /// Relase can end it.
        /// </summary>
        Thread m_thUpdateThread;
        #region 소멸자
        /// <summary>
        /// Teardown order: the updater download is asked to stop first, then the update thread is
        /// ended, then each listed service is released, and the watch service is released last.
        /// </summary>
        public void Relase()
        {
            m_Updater.StopFileDownload();
            // Gives the download a short moment to react to the stop request before the thread is
            // aborted.
            Thread.Sleep(100);
            if (m_thUpdateThread != null && m_thUpdateThread.IsAlive)
            {
                // Join after Abort waits until the thread has actually ended, so services are not
                // released while the update is still running.
                m_thUpdateThread.Abort();
                m_thUpdateThread.Join();
                m_thUpdateThread = null;
            }
            for (int i = 0; i < m_lstBaseService.Count; ++i)
            {
                m_lstBaseService[i].Release();
            }
            m_watchService.Release();
        }
        #endregion

        // 업데이터 통지.
        public void RequestFromUpdater(UpdaterMsgObject obj)
        {
            // Turns an updater notice into one '#'-separated command and sends it on. For example,
            // app "A" with progress messages ["10","200"] gives "/Updater_NOTIC_PROGRESS_DOWNLOAD
            // #A#10#200#". Any code other than progress or success is sent as its integer value
            // after the app name.
            string strSendCmd = "";

            if (obj.m_nCode == UPDATER_RES_CODE.PROGRESS_DOWNLOAD)
            {
                strSendCmd = "/Updater_NOTIC_PROGRESS_DOWNLOAD #" + obj.m_strAppName + "#";
                for (int i = 0; i < obj.m_lstMsg.Count; i++)
                {
                    strSendCmd += obj.m_lstMsg[i] + "#";
                }
            }
            else if (obj.m_nCode == UPDATER_RES_CODE.NOERROR)
            {
                strSendCmd = "/Updater_NOERROR #" + obj.m_strAppName + "#";
            }
            else
            {
                strSendCmd = "/Updater_MESSAGE_EE #" + obj.m_strAppName + "#" + ((int)(obj.m_nCode)).ToString();
            }

            {
                if (strSendCmd != "")
                {
                    SendMessageToServiceManager(strSendCmd);
                }
            }
        }

        #region 서비스 시작 / 중지

        /// <summary>
        /// Starts each listed service in order with a 500 ms pause between them, then the watch
        /// service. An exception is swallowed, so a failure skips every remaining service and the
        /// watch service.
        /// </summary>
        public void StartService()
        {
            try
            {
                for (int i = 0; i < m_lstBaseService.Count; ++i)
                {
                    m_lstBaseService[i].StartService();
                    Thread.Sleep(500);
                }
                m_watchService.StartService();
            }
            catch (System.Exception /*e*/)
            {

            }
        }


        /// <summary>
        /// The object parameter matches the ThreadPool WaitCallback signature, so DoAction can
        /// queue a single service. A non-BaseServiceClass argument is ignored.
        /// </summary>
        public void StartService(object baseServiceClass)
        {
            BaseServiceClass baseService = baseServiceClass as BaseServiceClass;

            if (baseService != null)
                baseService.StartService();
        }

        /// <summary>
        /// The ThreadPool counterpart of StartService(object), used by the /StopService command.
        /// </summary>
        public void StopService(object baseServiceClass)
        {
            BaseServiceClass baseService = baseServiceClass as BaseServiceClass;

            if (baseService != null)
                baseService.StopService();
        }

        /// <summary>
        /// Stops in the reverse role order of StartService: the watch service first, then each
        /// listed service with a 500 ms pause before each one. The first exception ends the loop
        /// silently.
        /// </summary>
        public void StopService( Boolean StopMgmt )
        {
            try
            {
                m_watchService.StopService();                

                for (int i = 0; i < m_lstBaseService.Count; ++i)
                {
                    Thread.Sleep(500);
                    m_lstBaseService[i].StopService();
                }
            }
            catch (System.Exception /*e*/)
            {

            }
        }
        #endregion

        /// <summary>
        /// With Automatic, it writes a Windows Run entry that points at ServiceManager.exe in the
        /// folder stored under "ServiceManager\Path". With any other mode, it deletes that entry.
        /// </summary>
        void SetServiceManagerToStartReg(System.ServiceProcess.ServiceStartMode mode)
        {
            Microsoft.Win32.RegistryKey subkey = null;
            try
            {
                string subKeyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
                if (mode == System.ServiceProcess.ServiceStartMode.Automatic)
                {
                    string strRegVal = "";
                    CommonLib.CommUtil.GetRegValue("ServiceManager\\Path", ref strRegVal);
                    // Registry.SetValue takes the full key path including the hive and creates the
                    // key if it does not exist.
                    Microsoft.Win32.Registry.SetValue(subKeyPath, "SSM Service Manager", strRegVal + "\\ServiceManager.exe");
                }
                else
                {
                    subKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
                    using (subkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKeyPath, true))
                    {
                        if (subkey != null)
                        {
                            // DeleteValue throws when the value does not exist. That exception
                            // lands in the catch below and is only traced.
                            subkey.DeleteValue("SSM Service Manager");
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (subkey != null)
                {
                    subkey.Close();
                    subkey.Dispose();
                }

                System.Diagnostics.Trace.WriteLine("SetRegValue Fail!" + ex.Message);

            }
        }

        /// <summary>
        /// 서비스를 자동 시작 또는 수동 시작으로 설정한다.
        /// </summary>
        /// <param name="svcStartMode"></param>
        /// <returns></returns>
        public bool SetServiceStartMode(System.ServiceProcess.ServiceStartMode svcStartMode)
        {
            // The target is the service named by the watch service. WMI Win32_Service.Change is
            // called with only StartMode, and any mode other than Automatic is sent as "Manual".
            // The method returns true only when Change reports ReturnValue 0; any exception gives
            // false.
            string service = m_watchService.m_strWatchService;//서비스명변수               
            try
            {
                ManagementPath wmiSrvcPath = new ManagementPath(string.Format("Win32_Service.Name='{0}'", service));    //서비스 경로

                if (wmiSrvcPath != null)
                {
                    ManagementObject wmiService = new ManagementObject(wmiSrvcPath);
                    ManagementBaseObject inputParams = wmiService.GetMethodParameters("Change");
                    inputParams["StartMode"] = svcStartMode == System.ServiceProcess.ServiceStartMode.Automatic ? "Automatic" : "Manual";
                    ManagementBaseObject returnValue = wmiService.InvokeMethod("Change", inputParams, null);
                    int nErrorCode = Convert.ToInt32(returnValue.Properties["ReturnValue"].Value);
                    if (nErrorCode != 0)
                    {
                        wmiService.Dispose();
                        return false;
                    }

                    wmiService.Dispose();

                    return true;
                }

                return false;
            }
            catch (System.Exception e)
            {
                return false;
            }
        }

        #region  처리루틴

        /// <summary>
        /// Dispatches one command string. Exact matches are tested first, then substring matches
        /// with IndexOf in the order written, so a string that contains several prefixes takes the
        /// first branch that matches. After Replace and Trim, many commands start with '#'. For
        /// example, "/ChangeLanguage #en#" splits into ["", "en", ""], which is why their first
        /// field is at index 1. A missing field throws IndexOutOfRangeException and a non-numeric
        /// port throws in Convert.ToInt32; neither is caught here.
        /// </summary>
        public void DoAction(string strCmd)
        {
            // iPOLiS 시작 요청
            if (strCmd == "/start_iPOLiS")
            {
                // The local listener on port 4686 is told first, then the services are started on
                // the calling thread, which includes the 500 ms pauses.
                TCPConnection.SendTCPMessage("127.0.0.1", 4686, "/start_iPOLiS");

                StartService();
            }
            else if (strCmd == "/stop_iPOLiS")
            {
                TCPConnection.SendTCPMessage("127.0.0.1", 4686, "/stop_iPOLiS");
                StopService(true);
            }
            // iPOLiS 서비스 설정 요청
            else if (strCmd == "/service:auto_iPOLiS")
            {
                SetServiceStartMode(System.ServiceProcess.ServiceStartMode.Automatic);
                SetServiceManagerToStartReg(System.ServiceProcess.ServiceStartMode.Automatic);
            }
            else if (strCmd == "/service:manual_iPOLiS")
            {
                SetServiceStartMode(System.ServiceProcess.ServiceStartMode.Manual);
                SetServiceManagerToStartReg(System.ServiceProcess.ServiceStartMode.Manual);
            }
            else if (strCmd == "/Popup:Reboot_iPOLiS")
            {
                string strMsg = "Before you can use the iPOLiS, You must restart your computer.";
                // Yes runs "shutdown -r -f -t 0", an immediate forced restart. No stops all
                // services instead.
                if (MessageBox.Show(strMsg, "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    System.Diagnostics.Process.Start("shutdown", "-r -f -t 0");
                }
                else
                {
                    StopService(true);
                }
            }
            
            else if (strCmd.IndexOf("/StartService") >= 0)
            {
                string strParsing;
                string[] strTemp;

                // "/StartService #name#" becomes ["name", ""], so the service name is at index 0
                // here, unlike the index-1 commands further down.
                strParsing = strCmd.Replace("/StartService #", "").Trim();
                strTemp = strParsing.Split('#');//StartService 서비스명#
                if (strTemp[0] != null)
                {
                    for (int nIndex = 0; nIndex < m_lstBaseService.Count; nIndex++)
                    {
                        if (m_lstBaseService[nIndex].GetServiceName == strTemp[0])
                        {
                            // Only the first service with a matching name is queued. The start
                            // runs on a pool thread, and the notice below is sent right away
                            // without waiting for it.
                            ThreadPool.QueueUserWorkItem(StartService, m_lstBaseService[nIndex]);

                            // iPOLiS 서비스가 시작되었다고 통지.
                            TCPConnection.SendTCPMessage("127.0.0.1", 4686, "/StartService #" + strTemp[0]);

                            break;
                        }
                    }
                }
            }
            else if (strCmd.IndexOf("/StopService") >= 0)
            {
                string strParsing;
                string[] strTemp;

                strParsing = strCmd.Replace("/StopService #", "").Trim();
                strTemp = strParsing.Split('#');//StopService 서비스명#
                if (strTemp[0] != null)
                {
                    for (int nIndex = 0; nIndex < m_lstBaseService.Count; nIndex++)
                    {
                        if (m_lstBaseService[nIndex].GetServiceName == strTemp[0])
                        {
                            // As with start, the stop is queued and the notice is sent before the
                            // service has actually stopped.
                            ThreadPool.QueueUserWorkItem(StopService, m_lstBaseService[nIndex]);

                            // iPOLiS 서비스가 중지되었다고 통지.
                            TCPConnection.SendTCPMessage("127.0.0.1", 4686, "/StopService #" + strTemp[0]);

                            break;
                        }
                    }
                }
            }
            else if (strCmd.IndexOf("/ExecuteSetupForm ") >= 0)
            {
                string strParsing;
                string[] strTemp;

                strParsing = strCmd.Replace("/ExecuteSetupForm #", "");
                strTemp = strParsing.Split('#');//ExecuteSetupForm 서비스명#
                if (strTemp[0] == null)
                    return;

                // Unlike start and stop, there is no break, so every service with this name opens
                // its setup dialog, synchronously on the calling thread.
                for (int nIndex = 0; nIndex < m_lstBaseService.Count; nIndex++)
                {
                    if (m_lstBaseService[nIndex].GetServiceName == strTemp[0])
                    {
                        m_lstBaseService[nIndex].ExecuteSetupDialog();
                    }
                }
            }
            else if (strCmd.IndexOf("/ChangeMediagatewayIPPort #") >= 0)
            {
                // The model type is EX while the values are written and UX afterwards. If a
                // Convert.ToInt32 below throws, the switch back to UX is skipped.
                CommUtil.SetModelType(MODEL_TYPE.EX);
                string strParsing = strCmd.Replace("/ChangeMediagatewayIPPort #", "");
                // Expects eleven fields after the prefix: address, port, second address, port,
                // second NIC, multicast start and end, multicast port, then HTTP, RTSP and SSL
                // ports. Empty fields are skipped.
                string[] arrayResult = strParsing.Split('#');//POLiS 서비스명#
                int nValue = 0;

                if (arrayResult[0] != null && arrayResult[0] != "")
                {
                    SystemConfig.SetValue(reg_MGAddress, arrayResult[0]);
                }

                if (arrayResult[1] != null && arrayResult[1] != "")
                {
                    nValue = Convert.ToInt32(arrayResult[1]);
                    SystemConfig.SetValue(reg_MGPort, nValue);
                }

                if (arrayResult[2] != null && arrayResult[2] != "")
                {
                    SystemConfig.SetValue(reg_SMAddress, arrayResult[2]);
                }
                
                if (arrayResult[3] != null && arrayResult[3] != "")
                {
                    nValue = Convert.ToInt32(arrayResult[3]);
                    SystemConfig.SetValue(reg_SMPort, nValue);
                }

                // No empty check here, so an empty field writes an empty string for the second NIC
                // address.
                if (arrayResult[4] != null)
                {
                    SystemConfig.SetValue(reg_MGAddress2, arrayResult[4]);
                }

                // The multicast addresses are skipped when the field is exactly "...", not when it
                // is empty.
                if (arrayResult[5] != null && arrayResult[5] != "...")
                {
                    SystemConfig.SetValue(reg_MulticastStart, arrayResult[5]);
                }

                if (arrayResult[6] != null && arrayResult[6] != "...")
                {
                    SystemConfig.SetValue(reg_MulticastEnd, arrayResult[6]);
                }

                if (arrayResult[7] != null && arrayResult[7] != "")
                {
                    nValue = Convert.ToInt32(arrayResult[7]);
                    SystemConfig.SetValue(reg_MulticastPort, nValue);
                }

                if (arrayResult[8] != null && arrayResult[8] != "")
                {
                    nValue = Convert.ToInt32(arrayResult[8]);
                    SystemConfig.SetValue(reg_HTTPPort, nValue);
                }

                if (arrayResult[9] != null && arrayResult[9] != "")
                {
                    nValue = Convert.ToInt32(arrayResult[9]);
                    SystemConfig.SetValue(reg_RTSPPort, nValue);
                }

                if (arrayResult[10] != null && arrayResult[10] != "")
                {
                    nValue = Convert.ToInt32(arrayResult[10]);
                    SystemConfig.SetValue(reg_SSLPort, nValue);
                }

                CommUtil.SetModelType(MODEL_TYPE.UX);
            }
            else if (strCmd.IndexOf("/ChnageSystemManagerIPPort ") >= 0)
            {
                // Fields 0 and 1 are the two port numbers, written as integers under "Mgmt".
                string strParsing = strCmd.Replace("/ChnageSystemManagerIPPort #", "");
                string[] arrayResult = strParsing.Split('#');//SystemManagerIPPort
                int nValue = 0;

                if (arrayResult[0] != null && arrayResult[0] != "")
                {
                    nValue = Convert.ToInt32(arrayResult[0]);
                    CommUtil.SetRegValue("Mgmt\\SMPort", nValue);
                }

                if (arrayResult[1] != null && arrayResult[1] != "")
                {
                    nValue = Convert.ToInt32(arrayResult[1]);
                    CommUtil.SetRegValue("Mgmt\\SMSSLPort", nValue);
                }
            }
            else if (strCmd == "/Release Executor")
            {
            }
            else if (strCmd == "/Kill Executor")
            {
                return;
            }
            
            else if (strCmd.IndexOf("/ChangeLanguage") >= 0) //다국어 적용
            {
                string strParsing = strCmd.Replace("/ChangeLanguage", "").Trim();
                string[] arrayResult = strParsing.Split('#');

                // Index 1 is the language field, because the text after the prefix starts with
                // '#'.
                CommUtil.SetRegValueEx("COMMON", "Language", arrayResult[1]);
            }
            #region NTP 제어관련
            else if (strCmd.IndexOf("/StartSyncTime_EE") >= 0) 
            {
                // Format: "/StartSyncTime_EE #server#flag". Only the exact spellings True, true
                // and TRUE set the shared flag, so "tRue" counts as false.
                string strParsing = strCmd.Replace("/StartSyncTime_EE", "").Trim();
                string[] arrayResult = strParsing.Split('#');
                if (arrayResult[2].Equals("True") || arrayResult[2].Equals("true") || arrayResult[2].Equals("TRUE"))
                {
                    flag_Sync = true;
                }
                else 
                {
                    flag_Sync = false;
                }
                // The query runs on its own thread so DoAction returns at once. The result comes
                // back later as /Result_Sync or /Result_Fail_Sync.
                Thread th = new Thread(new ParameterizedThreadStart(StartSyncTime));
                th.Start(arrayResult[1]);
            }
            else if (strCmd.IndexOf("/SetLastNTPSync_NOW") >= 0)
            {
                //여기서는 마지막 마지막 시간만 설정한다. 
                DateTime dtTime = DateTime.Now;

                // This timestamp uses the same format that StartSyncTime writes.
                CommUtil.SetRegValue("ServiceManager\\LastNTPSync", dtTime.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            else if (strCmd.IndexOf("/Change_Sync_Time") >= 0)
            {
                //여기서 동기주기만 바꿔 줌 
                string strParsing = strCmd.Replace("/Change_Sync_Time", "").Trim();
                string[] arrayResult = strParsing.Split('#');

                // The new interval is written as an integer to SpecialPollInterval under the
                // NtpClient key. W32Time is not restarted on this path, unlike
                // /Sync_SetEveryThing.
                Set_SpecialPollInterval_RegValue("SpecialPollInterval", Convert.ToInt32(arrayResult[1]));
            }
            #endregion
            else if (strCmd.IndexOf("/DeleteNTP") >= 0)   //NTP Server 삭제 루틴
            {
                string strParsing = strCmd.Replace("/DeleteNTP", "").Trim();
                string[] arrayResult = strParsing.Split('#');

                // Field 1 is the server name to remove from the Servers registry list.
                DeleteNTPServer(arrayResult[1]);
            }

            else if (strCmd.IndexOf("/Set_SMAddress") >=0)
            {
                string strParsing = strCmd.Replace("/Set_SMAddress", "").Trim();
                string[] arrayResult = strParsing.Split('#');

                // This is written under "MediaGateway\" with CommUtil, not through SystemConfig
                // like the /ChangeMediagatewayIPPort values.
                CommUtil.SetRegValue(@"MediaGateway\" + reg_SMAddress, arrayResult[1]);
            }
            else if (strCmd.IndexOf("/Updater_Setting") >= 0)
            {
                string strParsing = strCmd.Replace("/Updater_Setting", "").Trim();
                // Fields 1 to 6 go, in this fixed order, to the updater's auto-update flag, check
                // interval, date, time, weekday and model list.
                string[] arrayResult = strParsing.Split('#');

                CommUtil.SetRegValue(UpdaterApplication.m_strUpdater + @"\" + UpdaterApplication.m_strAutoUpdate, arrayResult[1]);
                CommUtil.SetRegValue(UpdaterApplication.m_strUpdater + @"\" + UpdaterApplication.m_strCheckInterval, arrayResult[2]);
                CommUtil.SetRegValue(UpdaterApplication.m_strUpdater + @"\" + UpdaterApplication.m_strAutoUpdateDate, arrayResult[3]);
                CommUtil.SetRegValue(UpdaterApplication.m_strUpdater + @"\" + UpdaterApplication.m_strUpdateTime, arrayResult[4]);
                CommUtil.SetRegValue(UpdaterApplication.m_strUpdater + @"\" + UpdaterApplication.m_strUpdateWeek, arrayResult[5]);
                CommUtil.SetRegValue(UpdaterApplication.m_strUpdater + @"\" + UpdaterApplication.m_strAutoUpdateList, arrayResult[6]);
            }
            else if (strCmd.IndexOf("/Updater_Execute") >= 0)
            {
                // Ignored while an update is in progress. Otherwise fields 1 onward replace the
                // target model list and a new thread runs DoUpdate. The thread is stored so that
                // Relase can end it.
                if (m_Updater.m_bUpdating == false)
                {
                    string strParsing = strCmd.Replace("/Updater_Execute", "").Trim();
                    string[] arrayResult = strParsing.Split('#');

                    m_Updater.m_lstTargetUpdateModel.Clear();
                    
                    for (int i = 1; i < arrayResult.Length; i++)
                    {
                        m_Updater.m_lstTargetUpdateModel.Add(arrayResult[i]);
                    }

                    m_thUpdateThread = new Thread(m_Updater.DoUpdate);
                    m_thUpdateThread.Start();
                }
            }
            else if (strCmd.IndexOf("/Updater_StopFileDownload") >= 0)
            {
                m_Updater.StopFileDownload();
            }
            else if (strCmd.IndexOf(UpdaterApplication.m_strStartUpdateMsg) >= 0)
            {
                // Field 1 is an address. The updater's file-info request is sent to port 7043 at
                // that address.
                string strParsing = strCmd.Replace( UpdaterApplication.m_strStartUpdateMsg, "").Trim();
                string[] arrayResult = strParsing.Split('#');

                String strEMIP = arrayResult[1];

                // 여기에 접속해서 파일을 압축해서 보낸다.
                TCPConnection.SendTCPMessage(strEMIP, 7043, UpdaterApplication.m_strSendPathFileInfo);

            }
            else if (strCmd.IndexOf("/Sync_SetEveryThing") >= 0)
            {
                string strParsing = strCmd.Replace("/Sync_SetEveryThing", "").Trim();
                // Format: "#interval#serveFlag#syncFlag#server". The serve flag chooses between
                // two paired writes: AnnounceFlags 5 with NtpServer Enabled 1, or AnnounceFlags 10
                // with Enabled 0. The sync flag sets Parameters Type to NTP or NoSync.
                string[] arrayResult = strParsing.Split('#');

                Set_SpecialPollInterval_RegValue("SpecialPollInterval", Convert.ToInt32(arrayResult[1]));

                if (arrayResult[2].Equals("True") || arrayResult[2].Equals("true") || arrayResult[2].Equals("TRUE"))
                {
                    Set_W32Time_Config_RegValue("AnnounceFlags", 5);
                    Set_W32Time_NTPSERVER_RegValue("Enabled", 1);
                }
                else
                {
                    Set_W32Time_Config_RegValue("AnnounceFlags", 10);
                    Set_W32Time_NTPSERVER_RegValue("Enabled", 0);
                }

                if (arrayResult[3].Equals("True") || arrayResult[3].Equals("true") || arrayResult[3].Equals("TRUE"))
                {
                    Set_W32Time_Parameters_RegValue("Type", "NTP");
                }
                else
                {
                    Set_W32Time_Parameters_RegValue("Type", "NoSync");
                }

                // Adds the server to the list, or selects it if it is already there, before
                // W32Time is restarted so that the restart picks up every write above.
                AddNTPServer(arrayResult[4]);

                // Both branches call StartWin32Service, so W32Time is started whether or not the
                // stop was confirmed within its wait.
                if (SystemControl.StopWin32Service("W32Time") == true)
                {
                    SystemControl.StartWin32Service("W32Time");
                }
                else
                {
                    SystemControl.StartWin32Service("W32Time");
                }
            }
        }
        #endregion

        #region * NTP Server 관련 동기화 START
        /// <summary>
        /// Runs on its own thread with the server name as the argument. The loop body runs exactly
        /// once because of the break. When the shared flag is true, Connect(true) is called, which
        /// the inline comment says changes the clock. Either way, the last-sync time is recorded
        /// and a result is sent. On an exception it records the time and sends /Result_Fail_Sync
        /// instead, with the timestamp in the default DateTime format.
        /// </summary>
        private void StartSyncTime(object objNTPServer)
        {
            TimeSync.NTPClient ntpClient;
            try
            {
                ntpClient = new TimeSync.NTPClient(objNTPServer.ToString());
                while (true)
                {
                    if (flag_Sync)
                        ntpClient.Connect(true); //시간 변경
                    else
                        ntpClient.Connect(false);
                    DateTime dtTime = DateTime.Now;

                    CommUtil.SetRegValue("ServiceManager\\LastNTPSync", dtTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    SystemControl.SendMessageToServiceManager("/Result_Sync #" + dtTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    break;
                }


            }
            catch
            {
                DateTime dtTime = DateTime.Now;

                CommUtil.SetRegValue("ServiceManager\\LastNTPSync", dtTime.ToString("yyyy-MM-dd HH:mm:ss"));
                SystemControl.SendMessageToServiceManager("/Result_Fail_Sync #" + dtTime);
                return;
            }
            Console.Write(ntpClient.ToString());
        }




        #endregion

        #region 공통 함수

        #region NTP 서버 시간 동기화를 위한 변수 값 수정.
        
        /// <summary>
        /// 프로세스 종료
        /// </summary>
        /// <param name="strPathName"></param>
        /// <returns></returns>
        public static bool KillWin32Process(string strPathName)
        {
            // Takes the text after the last backslash and before the last dot as the process name;
            // for example, "C:\app\svc.exe" gives "svc". A name without a dot makes Substring
            // throw, so the method returns false. Each matching process gets up to 10 Kill
            // attempts, 100 ms apart.
            try
            {
                string strFileNameExt = strPathName.Substring(strPathName.LastIndexOf("\\") + 1);
                string strFileName = strFileNameExt.Substring(0, strFileNameExt.LastIndexOf("."));

                Process[] proc = Process.GetProcessesByName(strFileName);

                for (int i = 0; i < proc.Length; i++)
                {
                    Process p = proc[i];

                    int x = 0;
                    if (!p.HasExited)
                    {
                        //그냥 If 말고 While 쓴이유는 DeadLock 방지. 
                        //DeadLock이 발생하더라도 프로그램 종료에 영향을 미치지 않음.
                        while (!p.HasExited)
                        {
                            if (x == 10)
                                break;
                            
                            p.Kill();
                            System.Threading.Thread.Sleep(100);
                            x = x + 1;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// 윈도우 버전을 구한다.
        /// </summary>
        /// <returns>버전 정보</returns>
        public static Platform GetPlatform()
        {
            // Windows 5.1 and later use GetNativeSystemInfo. On a 64-bit OS, a 32-bit process
            // therefore still gets X64 rather than X86.
            SYSTEM_INFO infoSys = new SYSTEM_INFO();

            if (Environment.OSVersion.Version.Major > 5 ||
                (Environment.OSVersion.Version.Major == 5 &&
                 Environment.OSVersion.Version.Minor >= 1))
            {
                GetNativeSystemInfo(ref infoSys);
            }
            else
            {
                GetSystemInfo(ref infoSys);
            }

            // GetSystemInfo returns an eunm
            switch (infoSys.wProcessorArchitecture)
            {
                case PROCESSOR_ARCHITECTURE_INTEL:
                    return Platform.X86;
                case PROCESSOR_ARCHITECTURE_IA64:
                case PROCESSOR_ARCHITECTURE_AMD64:
                    return Platform.X64;
                default:
                    return Platform.Unknown;
            }
        }

        /// <summary>
        /// W32Time Service의 SpecialPollInterval 변수에 대한 값을 설정합니다.
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="nValue"></param>
        /// <returns></returns>
        public static bool Set_SpecialPollInterval_RegValue(string strName, object nValue)
        {
            // Writes one value under the W32Time NtpClient key. Any exception, such as a lack of
            // rights to HKLM, gives false.
            try
            {
                string subKeyPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\W32Time\TimeProviders\NtpClient";

                Registry.SetValue(subKeyPath, strName, nValue);
            }
            catch (System.Exception ex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// W32Time Service의 Type 변수에 대한 값을 설정합니다.
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="nValue"></param>
        /// <returns></returns>
        public static bool Set_W32Time_Parameters_RegValue(string strName, object nValue)
        {
            // Same pattern as above, for the W32Time Parameters key.
            try
            {
                string subKeyPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\W32Time\Parameters";

                Registry.SetValue(subKeyPath, strName, nValue);
            }
            catch (System.Exception ex)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// W32Time Service의 AnnounceFlags 변수에 대한 값을 설정합니다.
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="nValue"></param>
        /// <returns></returns>
        public static bool Set_W32Time_Config_RegValue(string strName, object nValue)
        {
            // Same pattern, for the W32Time Config key.
            try
            {
                string subKeyPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\W32Time\Config";

                Registry.SetValue(subKeyPath, strName, nValue);
            }
            catch (System.Exception ex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// W32Time Service의 Enabled 변수에 대한 값을 설정합니다.
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="nValue"></param>
        /// <returns></returns>
        public static bool Set_W32Time_NTPSERVER_RegValue(string strName, object nValue)
        {
            // Same pattern, for the W32Time NtpServer time provider key.
            try
            {
                string subKeyPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\W32Time\TimeProviders\NTPServer";

                Registry.SetValue(subKeyPath, strName, nValue);
            }
            catch (System.Exception ex)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// 서비스 상태를 구한다.
        /// </summary>
        /// <param name="strServiceName">서비스 이름</param>
        public static System.ServiceProcess.ServiceControllerStatus GetStatusWin32Service(string strServiceName)
        {
            // Any failure, including a service name that does not exist, is reported as Stopped,
            // so callers cannot tell a missing service from a stopped one.
            System.ServiceProcess.ServiceController svc = null;
            try
            {
                svc = new System.ServiceProcess.ServiceController(strServiceName);

                System.ServiceProcess.ServiceControllerStatus status = svc.Status;

                svc.Dispose();

                return status;
            }
            catch (System.Exception ex)
            {
                if (svc != null)
                    svc.Dispose();
                return System.ServiceProcess.ServiceControllerStatus.Stopped ;
            }
        }

        /// <summary>
        /// Rebuilds the shared NTP state from the Servers key. The empty-named default value gives
        /// m_strSelectedNTPServer. Every other value name must be numeric; the smallest number
        /// becomes m_nNTPmin, and nNTP_Server_Length counts them. Names are then looked up in
        /// sequence from m_nNTPmin. For example, names "", "1", "2", "3" give min 1, length 3 and
        /// list [v1, v2, v3]. With names "1" and "3", only "1" and "2" are looked up, so the list
        /// holds only v1. A non-numeric name throws in Convert, which is caught and printed, and
        /// the list stays partly built.
        /// </summary>
        public void ReadNTPServers()
        {
            string subkey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\DateTime\Servers"; //설정할 Value가 있는 경로
            Microsoft.Win32.RegistryKey serversKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subkey, false);

            int nCountNTP = 0;
            // The sentinel is reset so that a missing key, or a key with no numbered values,
            // leaves -100 for AddNTPServer to detect.
            m_nNTPmin = -100;

            System.Collections.SortedList sortedNTP = new System.Collections.SortedList();

            NTPServerName.Clear();
            sortedNTP.Clear();

            try
            {
                #region NTP Server 읽어들이기

                if (serversKey == null)
                    return;

                string[] names = serversKey.GetValueNames();

                // 기본 101, 그래서 20012 에러를 내는거였음.
                //     (0을 입력하면 안된다는 것,-1부터 시작하겠다면 시작 자체가 0이 되면 안되는 것)     
                nNTP_Server_Length = names.Length;

                for (int i = 0; i < (names.Length); i++)
                {
                    if (names[i] != "" && names[i]!=null)
                    {
                        if (m_nNTPmin == -100)
                        {
                            m_nNTPmin = Convert.ToInt32(names[i]);
                        }
                        if (m_nNTPmin >= Convert.ToInt32(names[i]))
                        {
                            m_nNTPmin = Convert.ToInt32(names[i]);
                        }
                    }
                }

                



                for (int i = 0; i < (names.Length); i++)
                {
                    if (names[i] == "")
                    {
                        nNTP_Server_Length = nNTP_Server_Length - 1;
                        m_strSelectedNTPServer = serversKey.GetValue(names[i]).ToString();
                    }
                    else
                    {
                        sortedNTP.Add(names[i], serversKey.GetValue(names[i]));
                        nCountNTP++;
                    }
                }



                int j = 0;
                if (sortedNTP != null)
                {
                    for (int i = 0; i < sortedNTP.Count; i++)
                    {


                        // The lookup uses consecutive numbers rather than the stored keys, so a
                        // gap in the numbering cuts the list short at the first missing number.
                        Object itNTP = sortedNTP[(m_nNTPmin + i).ToString()];

                        string itemData;

                        if (itNTP != null)
                        {
                            itemData = itNTP.ToString();
                            if (itemData != null)
                            {
                                NTPServerName.Insert(j, itemData);
                                j = j + 1;
                            }
                        }
                    }
                }
                

                #endregion
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                if (serversKey != null)
                {
                    serversKey.Close();
                    serversKey.Dispose();
                    serversKey = null;
                }
            }
        }
        /// <summary>
        /// 입력된 NTP Server의 이름을 바탕으로 NTP Server를 비교하여 일치하면 지워준다.
        /// </summary>
        /// <param name="strServerName">입력된 NTP 서버 이름</param>
        private void DeleteNTPServer(string strServerName)
        {
            // Re-reads the list, remembers the name of the currently selected server, and deletes
            // every numbered value. It then drops the first entry equal to strServerName and
            // rewrites the rest renumbered from m_nNTPmin. The selection is moved to the
            // previously selected name at its new position, or to the first entry if that name is
            // gone. For example, 1:a, 2:b, 3:c with "3" selected, minus "b", gives 1:a, 2:c with
            // "2" selected. It returns early if the default value is not an integer.
            RegistryKey serversKey = null;

            try
            {
                ReadNTPServers();

                int nSelectedIndex = -100;
                if (! int.TryParse(m_strSelectedNTPServer, out nSelectedIndex)  )
                    return;

                // The selected number is turned into a list position; for example, selected "3"
                // with min 1 gives position 2.
                string tempString = NTPServerName[nSelectedIndex - m_nNTPmin];

                nSelectedIndex = -100;

                string subkey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\DateTime\Servers"; //설정할 Value가 있는 경로
                serversKey = Registry.LocalMachine.OpenSubKey(subkey, true);

                if (serversKey == null)
                    return;

                #region 현재 모든 Value 삭제
                
                for (int i = 0; i < (NTPServerName.Count); i++)
                {
                    serversKey.DeleteValue((i + m_nNTPmin).ToString());
                }

                #endregion

                #region 선택된 것 제외 리스트에 다시 넣기

                for (int i = 0; i < (NTPServerName.Count); i++)
                {
                    if (NTPServerName[i] == strServerName)
                    {
                        NTPServerName.RemoveAt(i);
                        break;
                    }
                }

                #endregion

                for (int i = 0; i < (NTPServerName.Count); i++)
                {
                    if (NTPServerName[i] == tempString)
                    {
                        nSelectedIndex = i;
                    }
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\DateTime\Servers",
                        (i + m_nNTPmin).ToString(), NTPServerName[i]);
                }

                if (nSelectedIndex == -100)
                {
                    nSelectedIndex=0;
                }

                nSelectedIndex = nSelectedIndex + m_nNTPmin;

                SetNTPServerIndex(nSelectedIndex.ToString());

                SystemControl.SendMessageToServiceManager("/Update_NTP_CONTROL");

            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                if (serversKey != null)
                {
                    serversKey.Close();
                    serversKey.Dispose();
                    serversKey = null;
                }
            }
        }
        /// <summary>
        /// Static and written by DoAction, then read by the StartSyncTime thread, so the last
        /// /StartSyncTime_EE command decides for any sync that has not yet read it.
        /// </summary>
        private static bool flag_Sync = false;

        /// <summary>
        /// Count of numbered server values set by ReadNTPServers. AddNTPServer adds m_nNTPmin to it
        /// to name the next value.
        /// </summary>
        public static int nNTP_Server_Length = -1;
        /// <summary>
        /// NTP Server를 입력한다.
        /// </summary>
        /// <param name="name">서버의 이름</param>
        /// <returns></returns>
        private bool AddNTPServer(string name)
        {
            // Re-reads the list first. An existing name is only selected, and false is returned. A
            // new name is written at number nNTP_Server_Length + m_nNTPmin; for example, min 1
            // with 3 servers gives "4". With no numbered values the base falls back to 1. The new
            // entry is selected and announced with /Add_NTP_SERVER.
            ReadNTPServers();

            //기존 입력된 NTP Server와 비교하여
            for (int i = 0; i < NTPServerName.Count; i++)
            {
                //존재하면 false를 리턴한다.
                if (NTPServerName[i].Equals(name))
                {
                    SetNTPServerIndex((i + m_nNTPmin).ToString());
                    return false;
                }
            }

            //입력된 Value가 없으면 추가한다.
            string subkey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\DateTime\Servers"; //설정할 Value가 있는 경로
            RegistryKey serversKey = Registry.LocalMachine.OpenSubKey(subkey, false);

            try
            {
                if (m_nNTPmin == -100)
                {
                    m_nNTPmin = 1;
                }
                int i = nNTP_Server_Length + m_nNTPmin;
                Console.WriteLine(i.ToString() + "번째에 박을 예정임");
                Registry.SetValue(subkey, (nNTP_Server_Length + m_nNTPmin).ToString(), name);
                SetNTPServerIndex((nNTP_Server_Length + m_nNTPmin).ToString());
                SystemControl.SendMessageToServiceManager("/Add_NTP_SERVER #" + name);
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (serversKey != null)
                {
                    serversKey.Close();
                    serversKey.Dispose();
                    serversKey = null;
                }
            }
        }

        /// <summary>
        /// NTP Server Index를 설정
        /// </summary>
        /// <param name="number">설정값</param>
        public  void SetNTPServerIndex(string number)
        {
            // Writes the number into the default (empty-named) value only if that value already
            // exists under the Servers key. Otherwise nothing is written and no error is reported.
            string subkey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\DateTime\Servers"; //설정할 Value가 있는 경로
            RegistryKey serversKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subkey, false);

            string subkey2 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\DateTime\Servers"; //설정할 Value가 있는 경로

            try
            {
                if (serversKey == null)
                    return;

                string[] names = serversKey.GetValueNames();

                for (int i = 0; i < (names.Length); i++)
                {
                    if (names[i] == "")
                    {
                        Registry.SetValue(subkey2, names[i], number);
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                if (serversKey != null)
                {
                    serversKey.Close();
                    serversKey.Dispose();
                    serversKey = null;
                }
            }
        
        }
        /// <summary>
        /// 윈도우 서비스를 시작한다.
        /// </summary>
        /// <param name="strServiceName"></param>
        /// <returns></returns>
        public static bool StartWin32Service(string strServiceName)
        {
            // Only Stopped or StopPending triggers Start. Any other state returns true at once.
            // After Start, the status is polled 10 times at 200 ms intervals, about 2 s in all. If
            // the service is not Running by then, nCounter ends at 10 and the method returns
            // false.
            System.ServiceProcess.ServiceController svc = new System.ServiceProcess.ServiceController(strServiceName);
            int nCounter = 0;
            try
            {
                if (svc.Status.Equals(System.ServiceProcess.ServiceControllerStatus.Stopped) ||
                    svc.Status.Equals(System.ServiceProcess.ServiceControllerStatus.StopPending)
                )
                {
                    svc.Start();

                    for (nCounter = 0; nCounter < 10; nCounter++)
                    {
                        if (svc.Status.Equals(System.ServiceProcess.ServiceControllerStatus.Running))
                        {
                            svc.Dispose();
                            return true;
                        }

                        System.Threading.Thread.Sleep(200);
                        svc.Refresh();
                    }
                }
                else
                {
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                return false;
            }
            finally
            {
                svc.Dispose();
            }

            if (nCounter < 10)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 윈도우 서비스를 중지한다.
        /// </summary>
        /// <param name="strServiceName"></param>
        /// <returns></returns>
        public static bool StopWin32Service(string strServiceName)
        {
            // Stops the service unless it is already Stopped or StopPending; those two states
            // return true at once. It then polls for Stopped 10 times at 200 ms intervals and
            // returns false if the wait runs out. Any exception, including an unknown service
            // name, returns false.
            System.ServiceProcess.ServiceController svc = new System.ServiceProcess.ServiceController(strServiceName);
            int nCounter = 0;
            try
            {
                //------------------
                // 서비스가 시작중이거나, 시작 대기중인 경우
                if (!svc.Status.Equals(System.ServiceProcess.ServiceControllerStatus.Stopped) &&
                    !svc.Status.Equals(System.ServiceProcess.ServiceControllerStatus.StopPending))
                {
                    svc.Stop();
                    
                    for (nCounter = 0; nCounter < 10; nCounter++)
                    {
                        if (svc.Status.Equals(System.ServiceProcess.ServiceControllerStatus.Stopped))
                        {
                            svc.Dispose();
                            return true;
                        }

                        System.Threading.Thread.Sleep(200);
                        svc.Refresh();
                    }
                }
                //--------------- 
                // 서비스가 중지중이거나, 중지 대기중인 경우. 
                else
                {
                    svc.Dispose();
                    return true;
                }

                //--------------- 
            }
            catch
            {
                svc.Dispose();
                return false;
            }
            finally
            {
                svc.Dispose();
            }

            if (nCounter < 10)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Mediagateway에 Service Manager에 Request를 보낸다.
        /// </summary>
        /// <param name="strCmd"> Request 내용 </param>
        /// <returns></returns>
        public static int SendMessageToServiceManager(string strCmd)
        {
            try
            {
                IPEndPoint sendRecvIpEndPoint = null;
                Socket SendRecvSocket = null;
                try
                {
                    sendRecvIpEndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 7995);
                    SendRecvSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                    SendRecvSocket.Connect(sendRecvIpEndPoint);

                    //　자의 배열을 바이트 배열로 인코딩하는 UTF8Encoding
                    //　개체를 초기화합니다.
                    System.Text.UTF8Encoding objUTF8 = new System.Text.UTF8Encoding();

                    //　지정된 문자열 전체를 포함한 바이트 배열을
                    //　반환하는 ToByte 메서드 호출
                    byte[] arrSendMsg = objUTF8.GetBytes(strCmd);

                    SendRecvSocket.Send(arrSendMsg);

                    SendRecvSocket.Close();
                }
                catch (System.Exception e1)
                {
                    if (SendRecvSocket != null)
                    {
                        SendRecvSocket.Close();
                    }
                    SendRecvSocket = null;
                    return 0;
                }
            }
            catch
            {
                return 2;
                
            }

            return 1;
        }
        #endregion
        #endregion
    }
}
