/*
 * Wraps Service Control Manager calls for one fixed service name and offers a status manager that
 * reports whether that service is running and can stop it. Installation is detected by querying
 * status: a Win32Exception from the query means the service does not exist, while any other
 * exception propagates.
 */
using System.ComponentModel;
using obnovel.winsvc;
using obnovel.winsvc.Enumerations;

namespace Model
{
    public static class WindowsServiceInstaller
    {
        private const string ServiceName = "Print Distributor";

        public static bool IsServiceInstalled()
        {
            try
            {
                Status();
                return true;
            }
            catch (Win32Exception)
            {
                return false;
            }
        }

        public static void Install(string exePath) => ServiceControlManager.CreateService(ServiceName, exePath);

        public static void Uninstall() => ServiceControlManager.DeleteService(ServiceName);

        public static void Start() => ServiceControlManager.StartService(ServiceName);

        public static void Stop() => ServiceControlManager.StopService(ServiceName);

        public static SERVICE_STATUS Status() => ServiceControlManager.QueryServiceStatus(ServiceName);
    }
}

namespace Model.ServiceStatus
{
    public static class ServiceStatusManagerFactory
    {
        /// <summary>
        /// Both factory methods return a new stateless instance, so callers share nothing.
        /// </summary>
        public static ServiceStatusManager GetServiceStatusManager() => new ServiceStatusManager();

        public static ServiceStatusManager GetServiceControl() => new ServiceStatusManager();
    }

    public class ServiceStatusManager
    {
        /// <summary>
        /// Any state other than running, such as stopped, counts as not running. A missing service
        /// throws rather than returning false.
        /// </summary>
        public bool IsRunning() => WindowsServiceInstaller.Status().dwCurrentState == SERVICE_STATE.SERVICE_RUNNING;

        public void Stop() => WindowsServiceInstaller.Stop();
    }
}
