/*
 * Loads and saves user preferences as JSON in the roaming application data folder. The constructor
 * loads the file once, Settings can then be edited in memory, and nothing is written until Save is
 * called.
 */
using System;
using System.IO;
using System.Text.Json;

namespace DriverPro.Services
{
    public class AppSettings
    {
        public bool   RunAtStartup          { get; set; } = false;
        public bool   AutoScanOnStartup     { get; set; } = true;
        public bool   CreateBackupBeforeUpdate { get; set; } = true;
        public bool   SkipMicrosoftDrivers  { get; set; } = false;
        public bool   ShowNotifications     { get; set; } = true;
        public int    ScanIntervalDays      { get; set; } = 7;
        public string Language              { get; set; } = "English";
        public string DownloadPath          { get; set; } = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "Downloads", "DriverPro");
        public DateTime? LastScanDate       { get; set; }
    }

    public class SettingsService
    {
        private readonly string _file;
        public AppSettings Settings { get; private set; } = new AppSettings();

        public SettingsService()
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DriverPro");
            Directory.CreateDirectory(dir);
            _file = Path.Combine(dir, "settings.json");
            Load();
        }

        public void Load()
        {
            try
            {
                // A successful load replaces the whole Settings object, and properties absent from
                // the file keep the AppSettings initializer defaults. A missing file leaves the
                // current object untouched.
                if (File.Exists(_file))
                    Settings = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(_file)) ?? new AppSettings();
            }
            catch { Settings = new AppSettings(); }
        }

        public bool Save()
        {
            // Save reports failure by returning false instead of throwing, so the caller must
            // check the result to know whether the file was written.
            try { File.WriteAllText(_file, JsonSerializer.Serialize(Settings, new JsonSerializerOptions { WriteIndented = true })); return true; }
            catch { return false; }
        }
    }
}
