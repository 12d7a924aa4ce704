/*
 * Manages product values in one registry key under the local machine hive. The trial keycode,
 * holding today's date, is written only when no keycode exists, so reruns keep any existing value.
 */
using System;
using Microsoft.Win32;

namespace Model
{
    public static class KeyCodeManager
    {
        internal const string ProductKey = @"SOFTWARE\Alrinix\Print Distributor";

        public static void CreateTrialKeycodeIfDoesntExist()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(ProductKey))
            {
                if (key.GetValue("Keycode") == null) key.SetValue("Keycode", "TRIAL-" + DateTime.Today.ToString("yyyyMMdd"));
            }
        }
    }

    public static class SerialNumber
    {
        public static void MigrateLegacySerialNumber()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(KeyCodeManager.ProductKey, true))
            {
                var serial = key?.GetValue("SerialNumber");
                if (serial == null) return;
                // Copies before deleting, so an interruption between the two steps leaves both
                // values rather than neither.
                key.SetValue("EnterpriseSerialNumber", serial);
                key.DeleteValue("SerialNumber");
            }
        }
    }
}
