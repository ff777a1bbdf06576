/*
 * Tests BackupService against the real machine-wide backup folder. Creating a backup writes a
 * manifest and an index entry, and deleting it removes both. A corrupt index makes creation throw
 * and leaves the file as it was. Restoring reports progress that ends at 100. The corrupt-index
 * test overwrites the shared index file and puts its earlier content back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using DriverPro.Models;
using DriverPro.Services;
using Xunit;

namespace DriverPro.Tests
{
    public class BackupServiceTests
    {
        private readonly BackupService _bak = new();

        [Fact]
        public async Task Create_WritesManifestAndIndex_AndDeleteRemovesBoth()
        {
            var drivers = new List<DriverInfo>
            {
                new() { DeviceName = "Intel Wi-Fi", DeviceClass = "Net", Manufacturer = "Intel", CurrentVersion = "22.1" },
                new() { DeviceName = "Realtek Audio", DeviceClass = "Audio", Manufacturer = "Realtek", CurrentVersion = "6.0" },
            };

            // Two backups are made so the check on GetBackupsAsync can show that the newer one is
            // listed first.
            var older = await _bak.CreateAsync(drivers);
            var entry = await _bak.CreateAsync(drivers);

            Assert.Equal(2, entry.DriverCount);
            // The backup holds only its manifest, well under a megabyte.
            Assert.Equal(0, entry.SizeMB);
            using (var manifest = JsonDocument.Parse(File.ReadAllText(Path.Combine(entry.BackupPath, "manifest.json"))))
            {
                // The manifest root is a JSON array in the order the drivers were passed, so index
                // 1 is the Realtek entry.
                var second = manifest.RootElement[1];
                Assert.Equal("Realtek Audio", second.GetProperty("DeviceName").GetString());
                Assert.Equal("Audio", second.GetProperty("DeviceClass").GetString());
                Assert.Equal("Realtek", second.GetProperty("Manufacturer").GetString());
                Assert.Equal("6.0", second.GetProperty("CurrentVersion").GetString());
            }
            Assert.Equal(entry.Id, (await _bak.GetBackupsAsync()).First().Id);
            // The earlier backup is deleted too, so the test leaves neither backup behind.
            await _bak.DeleteAsync(older.Id);

            await _bak.DeleteAsync(entry.Id);

            Assert.False(Directory.Exists(entry.BackupPath));
            Assert.DoesNotContain(await _bak.GetBackupsAsync(), b => b.Id == entry.Id);
        }

        [Fact]
        public async Task Create_WithUnreadableIndex_FailsAndKeepsIt()
        {
            var index = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DriverPro", "Backups", "backups.json");
            // Keeps the current index content, or null if there is none, so the finally block can
            // restore or remove it.
            var kept = File.Exists(index) ? File.ReadAllText(index) : null;
            File.WriteAllText(index, "[ { not json");
            try
            {
                // Even an empty driver list makes CreateAsync read the index, so the parse failure
                // comes out as a JsonException.
                await Assert.ThrowsAsync<JsonException>(() => _bak.CreateAsync(new List<DriverInfo>()));

                // The unchanged text shows that a failed create does not rewrite the unreadable
                // index.
                Assert.Equal("[ { not json", File.ReadAllText(index));
            }
            finally
            {
                if (kept == null) File.Delete(index); else File.WriteAllText(index, kept);
            }
        }

        [Fact]
        public async Task Restore_ReportsProgressTo100()
        {
            var reported = new List<int>();

            // A default BackupEntry with nothing set still counts as a successful restore.
            var ok = await _bak.RestoreAsync(new BackupEntry(), new SyncProgress(reported.Add));

            Assert.True(ok);
            Assert.Equal(100, reported.Last());
        }

        // Progress<T> posts to the thread pool; this one records each value as it is reported.
        private sealed class SyncProgress : IProgress<int>
        {
            private readonly Action<int> _report;
            public SyncProgress(Action<int> report) => _report = report;
            public void Report(int value) => _report(value);
        }
    }
}
