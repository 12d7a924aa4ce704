/*
 * Holds the XML-serialized list of virtual printers and reads or writes it under the shared data
 * folder. Load tries the current config file, then the legacy one, and deserializes the first that
 * exists, so a legacy file is used only while no current file is present. When neither exists,
 * Load returns an empty configuration. Save always writes the current path.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using Model.Queues;

namespace Model
{
    public class Configuration
    {
        public List<VirtualPrinter> VirtualPrinters { get; set; } = new List<VirtualPrinter>();

        public static Configuration Load()
        {
            foreach (var file in new[] { Paths.ConfigFile, Paths.LegacyConfigFile })
            {
                if (!File.Exists(file)) continue;
                using (var stream = File.OpenRead(file))
                {
                    // A malformed file makes Deserialize throw, and Load then falls back neither
                    // to the next file nor to an empty configuration.
                    return (Configuration)new XmlSerializer(typeof(Configuration)).Deserialize(stream);
                }
            }
            return new Configuration();
        }

        public void Save(bool setPermissions)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Paths.ConfigFile));
            using (var stream = File.Create(Paths.ConfigFile))
            {
                new XmlSerializer(typeof(Configuration)).Serialize(stream, this);
            }
            if (setPermissions) Paths.SetConfigFilePermissions();
        }
    }
}

namespace Model.Queues
{
    public interface IQueue
    {
        List<string> PrinterNames { get; }

        void Delete(string printerName);
    }

    public class VirtualPrinter : IQueue
    {
        public List<string> PrinterNames { get; set; } = new List<string>();

        public void Delete(string printerName)
        {
            Process.Start("rundll32", $"printui.dll,PrintUIEntry /dl /q /n \"{printerName}\"").WaitForExit();
        }
    }
}
