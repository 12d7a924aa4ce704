/*
 * Builds every file path from the machine-wide common application data folder, computed once when
 * the class is first used. The legacy config sits in a separate sibling folder.
 * SetConfigFilePermissions runs icacls to grant modify rights on the config file to the listed
 * account and waits for it to finish.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Model
{
    public static class Paths
    {
        private static readonly string CommonData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        private static readonly string Folder = Path.Combine(CommonData, "Alrinix", "Print Distributor");
        public static readonly string ConfigFile = Path.Combine(Folder, "config.xml");
        public static readonly string LegacyConfigFile = Path.Combine(CommonData, "Print Distributor 3", "config.xml");
        public static readonly string InstallLogFile = Path.Combine(Folder, "install.log");
        public static readonly string ApplicationLogFile = Path.Combine(Folder, "service.log");

        public static void SetConfigFilePermissions()
        {
            Process.Start("icacls", $"\"{ConfigFile}\" /grant *S-1-5-32-545:M").WaitForExit();
        }
    }
}
