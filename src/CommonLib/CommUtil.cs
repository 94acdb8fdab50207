/*
 * Reads and writes registry values under HKEY_LOCAL_MACHINE\SOFTWARE\Executor\<model>, where the
 * model is a static value that SetModelType changes for every later call in the process. Callers
 * pass paths relative to that subtree, and GetKeyPath prefixes them. GetRegValue and SetRegValue
 * split a "key\name" path at its last backslash. Failures are traced and returned as false.
 */
using System;
using Microsoft.Win32;

namespace CommonLib
{
    public enum MODEL_TYPE
    {
        UX,
        EX,
    }

    /// <summary>
    /// HKEY_LOCAL_MACHINE\SOFTWARE\Executor\모델 타입\ 아래의 레지스트리 값을 읽고 쓴다.
    /// </summary>
    public static class CommUtil
    {
        /// <summary>
        /// Shared by all callers. With the default UX, the key "Mgmt" resolves to
        /// HKEY_LOCAL_MACHINE\SOFTWARE\Executor\UX\Mgmt.
        /// </summary>
        static MODEL_TYPE m_modelType = MODEL_TYPE.UX;

        public static void SetModelType(MODEL_TYPE modelType)
        {
            m_modelType = modelType;
        }

        static string GetKeyPath(string strKey)
        {
            return @"HKEY_LOCAL_MACHINE\SOFTWARE\Executor\" + m_modelType.ToString() + @"\" + strKey;
        }

        /// <summary>
        /// "키\값이름" 형식의 경로에서 값을 읽는다.
        /// </summary>
        public static bool GetRegValue(string strPath, ref string strValue)
        {
            try
            {
                // Only the last backslash splits the path, so "A\B\C" reads value C of key A\B. A
                // path with no backslash gives -1, Substring throws, and the catch turns that into
                // false.
                int nIndex = strPath.LastIndexOf('\\');
                object objValue = Registry.GetValue(GetKeyPath(strPath.Substring(0, nIndex)), strPath.Substring(nIndex + 1), null);
                // Null means either the key or the value name is missing, because null is also the
                // default passed in. In that case strValue keeps whatever the caller put in it.
                if (objValue == null)
                    return false;

                strValue = objValue.ToString();
                return true;
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("GetRegValue Fail!" + ex.Message);
                return false;
            }
        }

        public static bool SetRegValue(string strPath, object value)
        {
            int nIndex = strPath.LastIndexOf('\\');
            return SetRegValueEx(strPath.Substring(0, nIndex), strPath.Substring(nIndex + 1), value);
        }

        public static bool SetRegValueEx(string strKey, string strName, object value)
        {
            try
            {
                Registry.SetValue(GetKeyPath(strKey), strName, value);
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("SetRegValue Fail!" + ex.Message);
                return false;
            }

            return true;
        }
    }
}
