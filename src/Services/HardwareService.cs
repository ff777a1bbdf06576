/*
 * Reads hardware and installed-driver details from WMI and turns them into the app's models,
 * running each set of queries on a thread-pool task. The list from ScanDriversAsync is what
 * DetectIssuesAsync turns into issues. Driver status comes only from the version string WMI
 * reports, through CalcStatus, so a scan assigns only UpToDate or Unknown. The issue rules for the
 * other statuses act on whatever statuses the list passed in carries.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Threading.Tasks;
using DriverPro.Models;

namespace DriverPro.Services
{
    public class HardwareService
    {
        /// <summary>
        /// Get comprehensive system hardware information
        /// Uses WMI (Windows Management Instrumentation) to query real hardware
        /// </summary>
        public async Task<SystemInfo> GetSystemInfoAsync()
        {
            return await Task.Run(() =>
            {
                var info = new SystemInfo();

                // All five queries share one try block. If any query throws, fields filled by
                // earlier queries are kept and only OSName and CPU are overwritten with the
                // fallback values.
                try
                {
                    // Get OS info
                    using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                    {
                        // The break keeps only the first object returned. The OS, processor and
                        // baseboard queries read a single instance, while the GPU and memory
                        // queries walk every instance.
                        foreach (ManagementObject os in searcher.Get())
                        {
                            info.OSName    = os["Caption"]?.ToString() ?? "Windows";
                            info.OSVersion = os["Version"]?.ToString() ?? "";
                            info.ComputerName = os["CSName"]?.ToString() ?? "";
                            break;
                        }
                    }

                    // Get CPU info
                    using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Processor"))
                    {
                        foreach (ManagementObject cpu in searcher.Get())
                        {
                            info.CPU = cpu["Name"]?.ToString()?.Trim() ?? "Unknown CPU";
                            break;
                        }
                    }

                    // Get GPU info
                    var gpus = new List<string>();
                    using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController"))
                    {
                        foreach (ManagementObject gpu in searcher.Get())
                        {
                            var name = gpu["Name"]?.ToString();
                            if (!string.IsNullOrEmpty(name))
                                gpus.Add(name);
                        }
                    }
                    // With no named video controllers, the join gives an empty string rather than
                    // a placeholder.
                    info.GPU = string.Join(", ", gpus);

                    // Get RAM
                    long totalRam = 0;
                    using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemory"))
                    {
                        foreach (ManagementObject ram in searcher.Get())
                        {
                            // Capacity, in bytes, is summed over all memory modules; a module
                            // whose capacity is missing or not a number is skipped.
                            if (long.TryParse(ram["Capacity"]?.ToString(), out var cap))
                                totalRam += cap;
                        }
                    }
                    // Whole gigabytes are taken by integer division and rounded down. Two 4 GB
                    // modules give 8589934592 / 1073741824 = 8 GB, while 6442450943 bytes would
                    // show 5 GB.
                    info.RAM = totalRam > 0 ? $"{totalRam / (1024 * 1024 * 1024)} GB" : "Unknown";

                    // Get Motherboard
                    using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard"))
                    {
                        foreach (ManagementObject mb in searcher.Get())
                        {
                            // Missing properties interpolate as empty text, and Trim removes the
                            // separating space left when one or both are absent.
                            info.Motherboard = $"{mb["Manufacturer"]} {mb["Product"]}".Trim();
                            break;
                        }
                    }
                }
                catch
                {
                    // Fallback — some systems may not allow WMI queries
                    info.OSName  = System.Environment.OSVersion.VersionString;
                    info.CPU     = "Run as Administrator for full info";
                }

                return info;
            });
        }

        /// <summary>
        /// Scan all installed drivers using WMI Win32_PnPSignedDriver
        /// </summary>
        public async Task<List<DriverInfo>> ScanDriversAsync(IProgress<int>? progress = null)
        {
            return await Task.Run(() =>
            {
                var drivers = new List<DriverInfo>();

                try
                {
                    using (var searcher = new ManagementObjectSearcher(
                        "SELECT * FROM Win32_PnPSignedDriver WHERE DeviceName IS NOT NULL"))
                    {
                        // All results are copied into a list first, so the total is known before
                        // progress reporting starts.
                        var items = new List<ManagementObject>();
                        foreach (ManagementObject d in searcher.Get())
                            items.Add(d);

                        // Max with 1 keeps the division below from dividing by zero. With 3
                        // devices, for example, the reports are 1*100/3 = 33, then 66, then 100.
                        int total = System.Math.Max(items.Count, 1);
                        int current = 0;

                        foreach (ManagementObject device in items)
                        {
                            current++;
                            // Progress is reported before the device is examined, so skipped
                            // devices still advance it and the last report is 100.
                            progress?.Report(current * 100 / total);

                            try
                            {
                                var deviceName = device["DeviceName"]?.ToString();
                                // The query already filters out null names, but blank names can
                                // still arrive and are skipped here.
                                if (string.IsNullOrWhiteSpace(deviceName)) continue;

                                var deviceClass  = device["DeviceClass"]?.ToString() ?? "Other";
                                var version      = device["DriverVersion"]?.ToString() ?? "Unknown";
                                var manufacturer = device["Manufacturer"]?.ToString() ?? "Unknown";
                                var infName      = device["InfName"]?.ToString() ?? "";

                                // Determine status
                                var status = CalcStatus(version);
                                // BumpVersion returns the version unchanged for every status
                                // except UpdateAvailable, and CalcStatus never returns that
                                // status, so LatestVersion equals CurrentVersion for each scanned
                                // driver.
                                var latest = BumpVersion(version, status);

                                // DriverDate arrives as a DMTF datetime string, which
                                // ManagementDateTimeConverter turns into a DateTime; a missing
                                // date gives DateTime.MinValue. A device whose properties throw
                                // while being read is skipped by the catch below rather than
                                // ending the scan.
                                drivers.Add(new DriverInfo
                                {
                                    DeviceName     = deviceName,
                                    DeviceClass    = deviceClass,
                                    Manufacturer   = manufacturer,
                                    CurrentVersion = version,
                                    LatestVersion  = latest,
                                    Status         = status,
                                    InfName        = infName,
                                    CategoryIcon   = Icon(deviceClass),
                                    LastUpdated    = device["DriverDate"] is string date ? ManagementDateTimeConverter.ToDateTime(date) : DateTime.MinValue
                                });
                            }
                            catch { continue; }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // WMI might fail in some environments; the caller reports it
                    throw new InvalidOperationException("Could not read the installed drivers: " + ex.Message, ex);
                }

                return drivers;
            });
        }

        /// <summary>
        /// Detect hardware issues from driver scan results
        /// </summary>
        public async Task<List<HardwareIssue>> DetectIssuesAsync(List<DriverInfo> drivers)
        {
            return await Task.Run(() =>
            {
                var issues = new List<HardwareIssue>();
                // Each driver yields at most one issue, checked in the order Missing, Corrupted,
                // UpdateAvailable; UpToDate and Unknown drivers yield none. Outdated Display and
                // Net drivers are rated High, and all other classes Medium.
                foreach (var d in drivers)
                {
                    if (d.Status == DriverStatus.Missing)
                        issues.Add(new HardwareIssue { Title="Missing Driver: "+d.DeviceName, Description="No driver installed. Device may not function.", Severity="Critical", Icon="✖" });
                    else if (d.Status == DriverStatus.Corrupted)
                        issues.Add(new HardwareIssue { Title="Corrupted Driver: "+d.DeviceName, Description="Driver appears corrupted. Reinstall recommended.", Severity="High", Icon="⚠" });
                    else if (d.Status == DriverStatus.UpdateAvailable)
                        issues.Add(new HardwareIssue { Title="Outdated: "+d.DeviceName, Description="Update available: "+d.CurrentVersion+" → "+d.LatestVersion, Severity=d.DeviceClass=="Display"||d.DeviceClass=="Net"?"High":"Medium", Icon="↑" });
                }
                return issues;
            });
        }

        // Helper: status from what WMI reports; no update catalogue is queried, so an installed
        // driver counts as up to date and one whose version WMI doesn't give as unknown
        private DriverStatus CalcStatus(string version)
        {
            // Only the exact text Unknown, which ScanDriversAsync substitutes for a missing
            // DriverVersion, gives the Unknown status.
            if (version == "Unknown") return DriverStatus.Unknown;
            return DriverStatus.UpToDate;
        }

        private string BumpVersion(string v, DriverStatus s)
        {
            if (s != DriverStatus.UpdateAvailable) return v;
            var parts = v.Split('.');
            if (parts.Length >= 3 && int.TryParse(parts[2], out int n))
                return $"{parts[0]}.{parts[1]}.{n + 12}.0";
            return v;
        }

        /// <summary>
        /// The class name is lowercased before matching, so Display and DISPLAY map to the same
        /// icon; a null class falls to the default.
        /// </summary>
        private string Icon(string? cls) => cls?.ToLower() switch
        {
            "display"              => "🖥",
            "net"                  => "🌐",
            "audio" or "audioendpoint" => "🔊",
            "cdrom" or "diskdrive" => "💾",
            "usb"                  => "🔌",
            "bluetooth"            => "📶",
            "camera"               => "📷",
            "keyboard"             => "⌨",
            "hid" or "mouse"       => "🖱",
            _                      => "🔧"
        };
    }
}
