/*
 * Integration tests that drive the install helper, the service host and the foreground program as
 * separate processes under Mono, then check their console output, log files, file modes, printer
 * queues and registry values. xUnit creates a new instance per test, so the constructor resets the
 * service, the config files, the application log and the registry keys before each test.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

public class ProgramTests
{
    /// <summary>
    /// Two VirtualPrinter entries holding three printer names in all; tests expect a count of 2
    /// because Load counts printers, not names.
    /// </summary>
    private const string Config = "<Configuration><VirtualPrinters><VirtualPrinter><PrinterNames><string>pd1</string><string>pd2</string></PrinterNames></VirtualPrinter><VirtualPrinter><PrinterNames><string>pd3</string></PrinterNames></VirtualPrinter></VirtualPrinters></Configuration>";
    private const string ProductKey = @"SOFTWARE\Alrinix\Print Distributor";
    private const string UninstallKey = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\Print Distributor 3_is1";
    private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory + "/";
    /// <summary>
    /// Command and executable path, passed together to the helper as one argument string.
    /// </summary>
    private static readonly string Service = "InstallService " + Bin + "PrintDistributorWindowsService.exe";

    public ProgramTests()
    {
        InstallHelper("StopService");
        InstallHelper("RemoveService");
        // Creates the legacy folder so that tests can write a legacy config straight into it.
        Directory.CreateDirectory(Path.GetDirectoryName(Model.Paths.LegacyConfigFile));
        File.Delete(Model.Paths.LegacyConfigFile);
        File.Delete(Model.Paths.ConfigFile);
        File.Delete(Model.Paths.ApplicationLogFile);
        // With false, a missing key is ignored instead of throwing.
        Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Alrinix", false);
        Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
    }

    private static string Run(string file, string arguments)
    {
        var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
        // Reading all output before WaitForExit keeps the child from blocking on a full output
        // pipe; only standard output is captured.
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    private static string InstallHelper(string arguments) => Run("mono", Bin + "InstallHelper.exe " + arguments);

    /// <summary>
    /// stat prints the octal permission bits, for example 666.
    /// </summary>
    private static string ConfigMode() => Run("stat", $"-c %a \"{Model.Paths.ConfigFile}\"").Trim();

    private static void SetValue(string key, string name, string value)
    {
        using (var subKey = Registry.LocalMachine.CreateSubKey(key))
        {
            subKey.SetValue(name, value);
            // Flushes so the value is written out before a helper process reads the registry.
            subKey.Flush();
        }
    }

    private static object ProductValue(string name)
    {
        using (var key = Registry.LocalMachine.OpenSubKey(ProductKey))
        {
            return key.GetValue(name);
        }
    }

    /// <summary>
    /// Polls every 100 ms for up to 30 seconds; a TimeoutException fails the test.
    /// </summary>
    private static void WaitForLog(string text) => Model.PollingHelper.Wait(30000, 100, () => File.Exists(Model.Paths.ApplicationLogFile) && File.ReadAllText(Model.Paths.ApplicationLogFile).Contains(text));

    [Fact]
    public void MissingOrUnknownCommandIsLogged()
    {
        Assert.Contains("ERROR No argument", InstallHelper(""));
        Assert.Contains("ERROR Unrecognised command: Foo.", InstallHelper("Foo"));
        // The error also reaches the install log, not only standard output.
        Assert.Contains("ERROR Unrecognised command: Foo.", File.ReadAllText(Model.Paths.InstallLogFile));
    }

    [Fact]
    public void UpdateConfigSavesLegacyConfigOnce()
    {
        Assert.Contains("No legacy config file to upgrade.", InstallHelper("UpdateConfig"));
        File.WriteAllText(Model.Paths.LegacyConfigFile, Config);
        // Imports the legacy file; the repeated call below must report the current file instead of
        // importing again.
        InstallHelper("UpdateConfig");
        Assert.Equal(2, Model.Configuration.Load().VirtualPrinters.Count);
        Assert.Equal("666", ConfigMode());
        Assert.Contains("Modern config file already exists.", InstallHelper("UpdateConfig"));
    }

    [Fact]
    public void SetConfigFilePermissionsOpensConfigFile()
    {
        File.WriteAllText(Model.Paths.ConfigFile, Config);
        // Narrows the mode first so that the 666 check shows the helper changed it.
        Run("chmod", $"600 \"{Model.Paths.ConfigFile}\"");
        InstallHelper("SetConfigFilePermissions");
        Assert.Equal("666", ConfigMode());
    }

    [Fact]
    public void MigrateRegistrySettingsMovesSerialNumber()
    {
        // Succeeds even when no product key exists yet.
        Assert.Contains("Registry settings migrated", InstallHelper("MigrateRegistrySettings"));
        SetValue(ProductKey, "SerialNumber", "ENT-1");
        InstallHelper("MigrateRegistrySettings");
        Assert.Equal("ENT-1", ProductValue("EnterpriseSerialNumber"));
        Assert.Null(ProductValue("SerialNumber"));
    }

    [Fact]
    public void CreateTrialKeyLeavesExistingKey()
    {
        InstallHelper("CreateTrialKey");
        Assert.Equal("TRIAL-" + DateTime.Today.ToString("yyyyMMdd"), ProductValue("Keycode"));
        SetValue(ProductKey, "Keycode", "TRIAL-20260101");
        InstallHelper("CreateTrialKey");
        Assert.Equal("TRIAL-20260101", ProductValue("Keycode"));
    }

    [Fact]
    public void WriteVersionInfoLogsVersion()
    {
        Assert.Contains("Installed version (1.0.0.0)", InstallHelper("WriteVersionInfo"));
    }

    [Fact]
    public void RemovePrintersDeletesPrintersThenConfig()
    {
        File.WriteAllText(Model.Paths.ConfigFile, Config);
        // Creates three print queues named as in Config; RemovePrinters must delete each of them
        // and then the config file.
        foreach (var printer in new[] { "pd1", "pd2", "pd3" }) Run("lpadmin", $"-p {printer} -E -v ipp://localhost/none");
        InstallHelper("RemovePrinters");
        // lpstat -p lists each printer as "printer NAME", so finding this text means a queue
        // remains.
        Assert.DoesNotContain("printer pd", Run("lpstat", "-p"));
        Assert.False(File.Exists(Model.Paths.ConfigFile));
    }

    [Fact]
    public void ServiceIsInstalledStoppedAndRemovedOnce()
    {
        Assert.Contains("Incorrect number of arguments to InstallService", InstallHelper("InstallService"));
        File.WriteAllText(Model.Paths.LegacyConfigFile, Config);
        // Installs and starts the service; its log must show the two printers read through the
        // legacy-file fallback in Configuration.Load.
        InstallHelper(Service);
        WaitForLog("started with 2 virtual printers");
        Assert.Contains("Service already installed", InstallHelper(Service));
        // Stop and remove each run twice, to check that the second call reports there is nothing
        // left to do.
        Assert.Contains("Service Stopped", InstallHelper("StopService"));
        WaitForLog("Application thread stopped");
        Assert.Contains("Service already stopped", InstallHelper("StopService"));
        Assert.Contains("Windows Service removed", InstallHelper("RemoveService"));
        Assert.Contains("Service not installed", InstallHelper("RemoveService"));
    }

    [Fact]
    public void ServiceStopsItselfOnCorruptConfig()
    {
        // A lone "<" is malformed XML, so Load throws inside ApplicationThread.Run, which logs the
        // message and takes its stop path.
        File.WriteAllText(Model.Paths.ConfigFile, "<");
        File.Delete("/tmp/pd-test.lock");
        // Hosts the service directly with mono-service, whose lock file contents are passed to
        // kill at the end.
        Run("mono-service", "-l:/tmp/pd-test.lock " + Bin + "PrintDistributorWindowsService.exe");
        WaitForLog("Application thread stopped");
        Assert.Contains("ERROR There is an error in XML document", File.ReadAllText(Model.Paths.ApplicationLogFile));
        Run("kill", File.ReadAllText("/tmp/pd-test.lock"));
    }

    [Fact]
    public void UninstallLegacyVersionStopsServiceAndUninstalls()
    {
        Assert.Contains("No InstallLocation available", InstallHelper("UninstallLegacyVersion"));
        var location = Directory.CreateDirectory("/tmp/pd3").FullName;
        File.WriteAllText(location + "/pd3service.exe", "");
        // Fake uninstaller script that records the arguments it is called with.
        File.WriteAllText(location + "/unins000", "#!/bin/sh\necho \"$@\" > /tmp/pd3/uninstalled");
        Run("chmod", "+x /tmp/pd3/unins000");
        SetValue(UninstallKey, "InstallLocation", location);
        SetValue(UninstallKey, "UninstallString", location + "/unins000");
        InstallHelper(Service);
        WaitForLog("started");
        Assert.Contains("Legacy version uninstalled", InstallHelper("UninstallLegacyVersion"));
        Assert.False(File.Exists(location + "/pd3service.exe"));
        // Expects the silent, no-restart flags and the removal of the old service executable.
        Assert.Equal("/VERYSILENT /NORESTART\n", File.ReadAllText(location + "/uninstalled"));
    }

    [Fact]
    public void ForegroundServiceRunsOnlyWithoutWindowsService()
    {
        InstallHelper(Service);
        // With the service installed, the foreground program must exit within 30 seconds.
        Assert.True(Process.Start("mono", Bin + "PrintServiceForeground.exe").WaitForExit(30000));
        WaitForLog("started");
        InstallHelper("StopService");
        InstallHelper("RemoveService");
        File.Delete(Model.Paths.ApplicationLogFile);
        var foreground = Process.Start("mono", Bin + "PrintServiceForeground.exe");
        // Without the service and with no config file, it keeps running and reports 0 printers
        // from the empty default configuration.
        WaitForLog("started with 0 virtual printers");
        Assert.False(foreground.HasExited);
        foreground.Kill();
        // A corrupt config must make it stop by itself.
        File.WriteAllText(Model.Paths.ConfigFile, "<");
        Assert.True(Process.Start("mono", Bin + "PrintServiceForeground.exe").WaitForExit(30000));
        WaitForLog("Application thread stopped");
    }
}
