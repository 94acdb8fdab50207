/*
 * A service fixed to the name WatchService, with an empty setup program path.
 */
namespace ServiceClass.WatchService
{
    public class WatchService : BaseServiceClass
    {
        public WatchService() : base("WatchService", "")
        {
        }

        public string m_strWatchService
        {
            get { return GetServiceName; }
        }
    }
}
