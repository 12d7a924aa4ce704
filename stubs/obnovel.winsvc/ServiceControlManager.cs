// Stand-in for the obnovel.winsvc library over the Windows Service Control Manager, which these machines lack.
// A service is a file in one folder holding its program's path; it runs under Mono's mono-service while its lock file exists.
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using obnovel.winsvc.Enumerations;

namespace obnovel.winsvc.Enumerations
{
    public enum SERVICE_STATE
    {
        SERVICE_STOPPED = 1,
        SERVICE_RUNNING = 4
    }
}

namespace obnovel.winsvc
{
    public struct SERVICE_STATUS
    {
        public SERVICE_STATE dwCurrentState;
    }

    public static class ServiceControlManager
    {
        private const string Folder = "/var/lib/winsvc";

        private static string LockFile(string name) => Path.Combine(Folder, name.Replace(' ', '_') + ".lock");

        public static void CreateService(string name, string binaryPath)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, name), binaryPath);
        }

        public static void DeleteService(string name) => File.Delete(Path.Combine(Folder, name));

        public static void StartService(string name)
        {
            Process.Start("mono-service", "-l:" + LockFile(name) + " " + File.ReadAllText(Path.Combine(Folder, name))).WaitForExit();
        }

        public static void StopService(string name) => Process.Start("kill", File.ReadAllText(LockFile(name)).Trim()).WaitForExit();

        public static SERVICE_STATUS QueryServiceStatus(string name)
        {
            if (!File.Exists(Path.Combine(Folder, name))) throw new Win32Exception(1060, "The specified service does not exist as an installed service.");
            return new SERVICE_STATUS { dwCurrentState = File.Exists(LockFile(name)) ? SERVICE_STATE.SERVICE_RUNNING : SERVICE_STATE.SERVICE_STOPPED };
        }
    }
}
