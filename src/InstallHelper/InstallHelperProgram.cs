/*
 * The program runs one installer step, chosen by its first command-line argument. Main registers
 * console and file log targets, then ParseCommandLine dispatches to one static method per command,
 * and most of those methods call into the Model helpers for the service, configuration paths and
 * logging. Any exception thrown by a step is caught in Main and only its message is logged, so
 * Main returns normally even when a step fails. UninstallLegacyVersion reuses StopService before
 * it deletes the service executable and runs the uninstaller.
 */
using System;
using System.Linq;

/*
 *  This helper program may be invoked from the original PrintDistributor 3 installer
 *  where PrintDistributor 3 needs to perform operations by calling methods related
 *  to windows services
 */
namespace InstallHelper {
    static class InstallHelperProgram {
        static void Main(string[] args) {
            try {
                Console.WriteLine();
                // Both log targets are added before ParseCommandLine runs, so every message a step
                // writes reaches the console and the install log file.
                Model.Logging.Logger.AddTarget(new Model.ConsoleLogger());
                Model.Logging.Logger.AddTarget(new Model.Logging.FileLogger(Model.Paths.InstallLogFile));

                ParseCommandLine(args);
            } catch (Exception e) {
                // Only the exception message is logged, without the stack trace or any inner
                // exception.
                Model.Logging.Logger.LogError(e.Message);
            }
        }

        static void ParseCommandLine(string[] args) {
            // An empty argument list throws here, and Main then logs the text "No argument".
            if (args.Length < 1) throw new ApplicationException("No argument");
            // The command name must match a case exactly, including case. Arguments after the
            // first are ignored, except by InstallService, which reads args[1].
            switch (args[0]) {
                case "UpdateConfig":
                    UpdateConfig();
                    break;
                case "UninstallLegacyVersion":
                    UninstallLegacyVersion();
                    break;
                case "MigrateRegistrySettings":
                    MigrateRegistrySettings();
                    break;
                case "InstallService":
                    InstallService(args);
                    break;
                case "StopService":
                    StopService();
                    break;
                case "RemoveService":
                    RemoveService();
                    break;
                case "SetConfigFilePermissions":
                    Model.Logging.Logger.LogInfo("Setting config file permissions");
                    Model.Paths.SetConfigFilePermissions();
                    break;
                case "RemovePrinters":
                    RemovePrinters();
                    break;
                case "CreateTrialKey":
                    CreateTrialKey();
                    break;
                case "WriteVersionInfo":
                    WriteVersionInfo();
                    break;
                default:
                    throw new ApplicationException("Unrecognised command: " + args[0] + ".");
            }
        }

        private static void WriteVersionInfo() {
            var thisVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            var versionInfo = $"Installed version ({thisVersion.Major}.{thisVersion.Minor}.{thisVersion.Build}.{thisVersion.Revision})";
            Model.Logging.Logger.LogInfo(versionInfo);
        }

        static void CreateTrialKey() {
            Model.Logging.Logger.LogInfo("Creating trial key");
            Model.KeyCodeManager.CreateTrialKeycodeIfDoesntExist();
            Model.Logging.Logger.LogInfo("Trial key created");
        }

        static void RemovePrinters() {
            Model.Logging.Logger.LogInfo("Removing virtual printers");
            // OfType keeps only entries that are IQueue, so other entries and nulls in
            // VirtualPrinters are skipped. If Delete throws, the loop stops and the configuration
            // file below is not deleted.
            foreach (var queue in Model.Configuration.Load().VirtualPrinters.OfType<Model.Queues.IQueue>()) {
                foreach (var printerName in queue.PrinterNames) {
                    Model.Logging.Logger.LogInfo("Removing virtual printer " + printerName);
                    queue.Delete(printerName);
                    Model.Logging.Logger.LogInfo("Printer removed");
                }
            }
            Model.Logging.Logger.LogInfo("Deleting configuration");
            // File.Delete does nothing if the file is already absent.
            System.IO.File.Delete(Model.Paths.ConfigFile);
            Model.Logging.Logger.LogInfo("Configuration deleted");
        }

        static void RemoveService() {
            // Returning early with a warning lets this command run again without failing when the
            // service is already gone.
            if (!Model.WindowsServiceInstaller.IsServiceInstalled()) {
                Model.Logging.Logger.LogWarning("Service not installed, no need to remove");
                return;
            }
            Model.Logging.Logger.LogInfo("Removing Windows service");
            Model.WindowsServiceInstaller.Uninstall();
            Model.Logging.Logger.LogInfo("Windows Service removed");
        }

        static void InstallService(string[] args) {
            // The installed check comes before the argument check, so an installed service only
            // produces a warning even when args[1] is missing.
            if (Model.WindowsServiceInstaller.IsServiceInstalled()) {
                Model.Logging.Logger.LogWarning("Service already installed");
                return;
            }
            if (args.Length < 2) {
                Model.Logging.Logger.LogError("Incorrect number of arguments to InstallService");
                return;
            }

            Model.Logging.Logger.LogInfo("Installing Windows service.");
            // Install receives args[1], and permissions are set before Start is called.
            Model.WindowsServiceInstaller.Install(args[1]);
            Model.Paths.SetConfigFilePermissions();
            Model.WindowsServiceInstaller.Start();
            Model.Logging.Logger.LogInfo("Windows Service Installed");
        }

        /// <summary>
        /// From 2.2 the "enterprise" serial number is stored in a different place in the registry
        /// </summary>
        static void MigrateRegistrySettings() {
            Model.SerialNumber.MigrateLegacySerialNumber();
            Model.Logging.Logger.LogInfo("Registry settings migrated");
        }

        static void UninstallLegacyVersion() {
            // On a 64-bit system this key is read from the WOW6432Node branch, where 32-bit
            // uninstall entries live.
            var wow6432 = Environment.Is64BitOperatingSystem ? @"\WOW6432Node" : string.Empty;
            var pd3key = @"HKEY_LOCAL_MACHINE\SOFTWARE" + wow6432 + @"\Microsoft\Windows\CurrentVersion\Uninstall\Print Distributor 3_is1";

            // Find the path of the uninstaller
            var installLocation = Microsoft.Win32.Registry.GetValue(pd3key, "InstallLocation", null) as string;
            if (installLocation == null) throw new ApplicationException("No InstallLocation available");

            var unInstallString = Microsoft.Win32.Registry.GetValue(pd3key, "UninstallString", null) as string;
            if (unInstallString == null) throw new ApplicationException("No uninstall available");

            try {
                // If StopService throws, the running process is killed instead.
                StopService();
            } catch (Exception e) {
                Model.Logging.Logger.LogError(e.Message);

                // If the service cannot be stopped via the service manager, try killing the process
                Model.Logging.Logger.LogWarning("Killing process pd3service");
                // Only the first process with this name is killed. Any others keep running.
                var legacyPd3Service = System.Diagnostics.Process.GetProcessesByName("pd3service").FirstOrDefault();
                if (legacyPd3Service == null) throw new ApplicationException("Unable to find legacy service process to kill");

                // However, simply killing the service is not good enough we must also wait until the service is gone
                // as we may need to remove files in use by the service
                legacyPd3Service.Kill();
                if (!legacyPd3Service.WaitForExit(30000)) throw new ApplicationException("Unable to kill legacy process");
            }

            // Ensure the service executable file has been removed
            Model.Retryable.Retry(10, 1000, () => System.IO.File.Delete(System.IO.Path.Combine(installLocation, "pd3service.exe")));

            Model.Logging.Logger.LogInfo("Uninstalling legacy version");
            // Process.Start can return null, and the null-conditional then skips the wait instead
            // of throwing.
            System.Diagnostics.Process.Start(unInstallString, "/VERYSILENT /NORESTART")?.WaitForExit();
            Model.Logging.Logger.LogInfo("Legacy version uninstalled");
        }

        static void StopService() {
            // A service that is not running only produces a warning. UninstallLegacyVersion then
            // skips killing the process.
            if (!Model.ServiceStatus.ServiceStatusManagerFactory.GetServiceStatusManager().IsRunning()) {
                Model.Logging.Logger.LogWarning("Service already stopped");
                return;
            }
            Model.Logging.Logger.LogInfo("Stopping service");

            Model.ServiceStatus.ServiceStatusManagerFactory.GetServiceControl().Stop();
            // After the stop request, this polls until the installer reports SERVICE_STOPPED.
            Model.PollingHelper.Wait(30000, 10, () =>
                Model.WindowsServiceInstaller.Status().dwCurrentState == obnovel.winsvc.Enumerations.SERVICE_STATE.SERVICE_STOPPED
            );
            Model.Logging.Logger.LogInfo("Service Stopped");
        }

        static void UpdateConfig() {
            // The step refuses to overwrite an existing newer config file and needs the older one
            // to exist. Only then are Load and Save(true) called.
            if (System.IO.File.Exists(Model.Paths.ConfigFile)) {
                throw new ApplicationException("Modern config file already exists.");
            }
            if (!System.IO.File.Exists(Model.Paths.LegacyConfigFile)) {
                throw new ApplicationException("No legacy config file to upgrade.");
            }
            Model.Configuration.Load().Save(true);
            Model.Logging.Logger.LogInfo("Configuration updated");
        }
    }
}
