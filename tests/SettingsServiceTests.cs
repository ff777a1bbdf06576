/*
 * Tests that SettingsService saves and loads settings. Values saved by one instance are read back
 * by a new one, and a corrupt file gives the default values. xUnit builds a new class instance for
 * each test, so the constructor points each test at its own empty temp folder.
 */
using System;
using System.IO;
using DriverPro.Services;
using Xunit;

namespace DriverPro.Tests
{
    public class SettingsServiceTests
    {
        // Settings live under the user's application data, which is XDG_CONFIG_HOME on Linux.
        public SettingsServiceTests()
        {
            var dir = Path.Combine(Path.GetTempPath(), "DriverProTests", Guid.NewGuid().ToString());
            // Each test gets a new GUID folder, so no settings file is left over from an earlier
            // test.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
        }

        [Fact]
        public void Save_IsLoadedByTheNextService()
        {
            var first = new SettingsService();
            first.Settings.ScanIntervalDays = 30;
            first.Settings.DownloadPath = "/tmp/drivers";
            first.Save();

            var next = new SettingsService();

            Assert.Equal(30, next.Settings.ScanIntervalDays);
            Assert.Equal("/tmp/drivers", next.Settings.DownloadPath);
        }

        [Fact]
        public void UnreadableFile_GivesDefaults()
        {
            // Builds the path the test expects the service to read, under the redirected
            // ApplicationData folder.
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DriverPro", "settings.json");
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            File.WriteAllText(file, "{ not json");

            // The settings are loaded as the service is constructed, so the corrupt file is read
            // right here.
            var settings = new SettingsService().Settings;

            // Seven scan days and auto-scan on startup are the defaults the service falls back to.
            Assert.Equal(7, settings.ScanIntervalDays);
            Assert.True(settings.AutoScanOnStartup);
        }
    }
}
