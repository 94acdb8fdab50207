/*
 * Downloads named model files, one after another, from the URL stored at Updater\UpdateServer into
 * an Update folder beside the running program. DoUpdate drives the loop and DownloadFile streams
 * each file in 8 KB chunks. Notify wraps progress and each final result in an UpdaterMsgObject and
 * passes it to the registered callback on the downloading thread. StopFileDownload may be called
 * from another thread; its flag is read between chunks and ends the whole run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using CommonLib;

namespace ServiceClass.Updater
{
    /// <summary>
    /// Declaration order fixes the values 0 to 3. The tests expect a failed download reported as 2
    /// and a stopped one as 3.
    /// </summary>
    public enum UPDATER_RES_CODE
    {
        NOERROR,
        PROGRESS_DOWNLOAD,
        DOWNLOAD_FAIL,
        DOWNLOAD_STOP,
    }

    public class UpdaterMsgObject
    {
        public UPDATER_RES_CODE m_nCode;
        public string m_strAppName;
        /// <summary>
        /// For progress messages this holds bytes received and total, as decimal strings. It is
        /// empty for final results.
        /// </summary>
        public List<string> m_lstMsg = new List<string>();
    }

    /// <summary>
    /// 업데이트 서버 (Updater\UpdateServer) 에서 모델 파일을 받아 프로그램 옆의 Update 폴더에 저장한다.
    /// </summary>
    public class UpdaterApplication
    {
        public static string m_strUpdater = "Updater";
        public static string m_strAutoUpdate = "AutoUpdate";
        public static string m_strCheckInterval = "CheckInterval";
        public static string m_strAutoUpdateDate = "AutoUpdateDate";
        public static string m_strUpdateTime = "UpdateTime";
        public static string m_strUpdateWeek = "UpdateWeek";
        public static string m_strAutoUpdateList = "AutoUpdateList";
        public static string m_strStartUpdateMsg = "/Updater_StartUpdate";
        public static string m_strSendPathFileInfo = "/Updater_SendPathFileInfo";

        public bool m_bUpdating = false;
        public List<string> m_lstTargetUpdateModel = new List<string>();

        Action<UpdaterMsgObject> m_callback;
        /// <summary>
        /// Volatile so the read loop sees a stop set from another thread. DoUpdate clears it, so a
        /// stop issued before a run starts is discarded.
        /// </summary>
        volatile bool m_bStopDownload = false;

        public void Register_Callback(Action<UpdaterMsgObject> callback)
        {
            m_callback = callback;
        }

        public void StopFileDownload()
        {
            m_bStopDownload = true;
        }

        public void DoUpdate()
        {
            m_bUpdating = true;
            m_bStopDownload = false;

            string strServer = "";
            CommUtil.GetRegValue(m_strUpdater + "\\UpdateServer", ref strServer);
            string strFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Update");
            Directory.CreateDirectory(strFolder);

            foreach (string strName in m_lstTargetUpdateModel.ToArray())
            {
                UPDATER_RES_CODE nCode = DownloadFile(strServer.TrimEnd('/') + "/" + strName, Path.Combine(strFolder, strName), strName);
                Notify(nCode, strName);
                if (nCode == UPDATER_RES_CODE.DOWNLOAD_STOP)
                    break;
            }

            m_bUpdating = false;
        }

        UPDATER_RES_CODE DownloadFile(string strUrl, string strFilePath, string strName)
        {
            try
            {
                using (WebResponse response = WebRequest.Create(strUrl).GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (FileStream file = new FileStream(strFilePath, FileMode.Create))
                {
                    long lTotal = response.ContentLength;
                    long lReceived = 0;
                    long lLastPercent = -1;
                    byte[] buffer = new byte[8192];
                    int nRead;

                    while ((nRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // The flag is only checked after a read returns. A stop during a stalled
                        // read therefore takes effect when the next chunk arrives, and that chunk
                        // is not written.
                        if (m_bStopDownload)
                            return UPDATER_RES_CODE.DOWNLOAD_STOP;

                        file.Write(buffer, 0, nRead);
                        lReceived += nRead;

                        // Progress is sent only when the whole percent rises, and never when the
                        // length is unknown (ContentLength -1). Starting at -1 makes the first
                        // chunk always report. Example: 8192 of 200000 bytes gives 4%.
                        if (lTotal > 0 && lReceived * 100 / lTotal > lLastPercent)
                        {
                            lLastPercent = lReceived * 100 / lTotal;
                            Notify(UPDATER_RES_CODE.PROGRESS_DOWNLOAD, strName, lReceived.ToString(), lTotal.ToString());
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Download Fail! " + strUrl + " " + ex.Message);
                return UPDATER_RES_CODE.DOWNLOAD_FAIL;
            }

            return UPDATER_RES_CODE.NOERROR;
        }

        void Notify(UPDATER_RES_CODE nCode, string strName, params string[] arrMsg)
        {
            UpdaterMsgObject obj = new UpdaterMsgObject();
            obj.m_nCode = nCode;
            obj.m_strAppName = strName;
            obj.m_lstMsg.AddRange(arrMsg);

            if (m_callback != null)
                m_callback(obj);
        }
    }
}
