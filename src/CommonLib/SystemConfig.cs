namespace CommonLib
{
    /// <summary>
    /// 미디어 게이트웨이 설정 (레지스트리 MediaGateway 키).
    /// </summary>
    public static class SystemConfig
    {
        public static bool SetValue(string strName, object value)
        {
            return CommUtil.SetRegValueEx("MediaGateway", strName, value);
        }
    }
}
