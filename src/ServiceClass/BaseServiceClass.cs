/*
 * Wraps one Windows service, by name, together with the path of its setup program. Start, stop and
 * setup launch each catch and trace their own exceptions, so callers get no sign of failure.
 * Release disposes the ServiceController made in the constructor.
 */
using System.Diagnostics;
using System.ServiceProcess;

namespace ServiceClass
{
    /// <summary>
    /// 제품의 윈도우 서비스 하나. 스레드 풀에서도 불리므로 예외는 각자 잡는다.
    /// </summary>
    public class BaseServiceClass
    {
        string m_strServiceName;
        string m_strSetupPath;
        ServiceController m_svcController;

        public BaseServiceClass(string strServiceName, string strSetupPath)
        {
            m_strServiceName = strServiceName;
            m_strSetupPath = strSetupPath;
            // Creating the controller does not check that the service exists. A wrong name only
            // shows up as a traced exception from StartService or StopService.
            m_svcController = new ServiceController(strServiceName);
        }

        public string GetServiceName
        {
            get { return m_strServiceName; }
        }

        public void StartService()
        {
            try
            {
                m_svcController.Start();
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("StartService Fail! " + m_strServiceName + " " + ex.Message);
            }
        }

        public void StopService()
        {
            try
            {
                m_svcController.Stop();
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("StopService Fail! " + m_strServiceName + " " + ex.Message);
            }
        }

        /// <summary>
        /// 서비스의 설정 프로그램을 실행한다 (인자: 서비스명).
        /// </summary>
        public void ExecuteSetupDialog()
        {
            try
            {
                // The service name is the only command-line argument. An empty setup path, as
                // WatchService passes, makes Process.Start throw, and that is only traced.
                Process.Start(m_strSetupPath, m_strServiceName);
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("ExecuteSetupDialog Fail! " + m_strSetupPath + " " + ex.Message);
            }
        }

        public void Release()
        {
            m_svcController.Dispose();
        }
    }
}
