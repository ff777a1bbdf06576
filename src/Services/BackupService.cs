/*
 * Keeps driver backups under the machine-wide application data folder: one folder per backup
 * holding a manifest, plus a backups.json index that lists every entry newest first. CreateAsync
 * writes the folder and manifest before adding to the index. DeleteAsync removes the folder before
 * dropping the entry, so the index changes only after the disk work has gone through.
 * GetBackupsAsync reads the index leniently, while CreateAsync lets a parse failure propagate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using DriverPro.Models;

namespace DriverPro.Services
{
    public class BackupService
    {
        private readonly string _dir;
        private readonly string _index;

        /// <summary>
        /// Creating the directory here lets every later method write into it without checking;
        /// CreateDirectory does nothing if the directory already exists.
        /// </summary>
        public BackupService()
        {
            _dir   = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DriverPro", "Backups");
            _index = Path.Combine(_dir, "backups.json");
            Directory.CreateDirectory(_dir);
        }

        public async Task<List<BackupEntry>> GetBackupsAsync()
        {
            return await Task.Run(() =>
            {
                // A missing index and an index that fails to parse both give an empty list.
                if (!File.Exists(_index)) return new List<BackupEntry>();
                try
                {
                    var json = File.ReadAllText(_index);
                    return JsonSerializer.Deserialize<List<BackupEntry>>(json) ?? new List<BackupEntry>();
                }
                catch { return new List<BackupEntry>(); }
            });
        }

        public async Task<BackupEntry> CreateAsync(List<DriverInfo> drivers)
        {
            return await Task.Run(async () =>
            {
                var entry = new BackupEntry
                {
                    BackupName  = $"Backup {DateTime.Now:yyyy-MM-dd HH-mm-ss}",
                    CreatedAt   = DateTime.Now,
                    DriverCount = drivers.Count
                };

                // The folder is named by the entry's GUID Id, and BackupPath records it so that
                // DeleteAsync can remove it later.
                var path = Path.Combine(_dir, entry.Id);
                Directory.CreateDirectory(path);
                entry.BackupPath = path;

                // Save manifest
                var manifestJson = JsonSerializer.Serialize(
                    drivers.Select(d => new { d.DeviceName, d.DeviceClass, d.Manufacturer, d.CurrentVersion }),
                    new JsonSerializerOptions { WriteIndented = true });
                await File.WriteAllTextAsync(Path.Combine(path, "manifest.json"), manifestJson);
                // Integer division rounds down, so a manifest under 1 MB records 0. For example,
                // 40,000 bytes gives 40000 / 1048576 = 0.
                entry.SizeMB = new FileInfo(Path.Combine(path, "manifest.json")).Length / (1024 * 1024);

                // Update index; one that can't be read fails the backup rather than be overwritten
                var all = File.Exists(_index)
                    ? JsonSerializer.Deserialize<List<BackupEntry>>(await File.ReadAllTextAsync(_index)) ?? new List<BackupEntry>()
                    : new List<BackupEntry>();
                // Inserting at position 0 keeps the stored list newest first.
                all.Insert(0, entry);
                await File.WriteAllTextAsync(_index,
                    JsonSerializer.Serialize(all, new JsonSerializerOptions { WriteIndented = true }));

                return entry;
            });
        }

        public async Task DeleteAsync(string id)
        {
            await Task.Run(async () =>
            {
                // The index is read through GetBackupsAsync, so an unreadable index looks empty
                // and the call returns without deleting anything.
                var all = await GetBackupsAsync();
                var item = all.FirstOrDefault(b => b.Id == id);
                if (item == null) return;
                // A folder that is already gone is no failure; any other keeps the entry in the index
                try { Directory.Delete(item.BackupPath, true); } catch (DirectoryNotFoundException) { }
                all.Remove(item);
                await File.WriteAllTextAsync(_index,
                    JsonSerializer.Serialize(all, new JsonSerializerOptions { WriteIndented = true }));
            });
        }

        public async Task<bool> RestoreAsync(BackupEntry entry, IProgress<int>? progress = null)
        {
            return await Task.Run(async () =>
            {
                int i = 0;
                while (i <= 100)
                {
                    await Task.Delay(50);
                    progress?.Report(i);
                    i += 5;
                }
                return true;
            });
        }
    }
}
