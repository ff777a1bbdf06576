/*
 * Tests HardwareService on a machine without WMI. Scanning must throw InvalidOperationException
 * with a fixed message prefix. DetectIssuesAsync must turn driver statuses into issues ranked by
 * severity. Reading system info must still return an OS name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DriverPro.Models;
using DriverPro.Services;
using Xunit;

namespace DriverPro.Tests
{
    public class HardwareServiceTests
    {
        private readonly HardwareService _hw = new();

        // There is no WMI here: the scan fails rather than list devices that aren't there.
        [Fact]
        public async Task Scan_WithoutWmi_Fails()
        {
            var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => _hw.ScanDriversAsync());

            Assert.StartsWith("Could not read the installed drivers: ", ex.Message);
        }

        [Fact]
        public async Task DetectIssues_GivesSeverityByStatusAndClass()
        {
            // Seven drivers give five issues, because UpToDate F and Unknown G produce none.
            // Missing A is Critical and Corrupted B is High. For updates the class decides the
            // severity: Display C and Net D are High, while Audio E is Medium.
            var drivers = new List<DriverInfo>
            {
                new() { DeviceName = "A", DeviceClass = "System",  Status = DriverStatus.Missing },
                new() { DeviceName = "B", DeviceClass = "System",  Status = DriverStatus.Corrupted },
                new() { DeviceName = "C", DeviceClass = "Display", Status = DriverStatus.UpdateAvailable },
                new() { DeviceName = "D", DeviceClass = "Net",     Status = DriverStatus.UpdateAvailable },
                new() { DeviceName = "E", DeviceClass = "Audio",   Status = DriverStatus.UpdateAvailable, CurrentVersion = "1.0", LatestVersion = "2.0" },
                new() { DeviceName = "F", DeviceClass = "Audio",   Status = DriverStatus.UpToDate },
                new() { DeviceName = "G", DeviceClass = "Audio",   Status = DriverStatus.Unknown },
            };

            var issues = await _hw.DetectIssuesAsync(drivers);

            // The issues come out in the same order as the input drivers, which is why the indexes
            // below line up with A, B and E.
            Assert.Equal(new[] { "Critical", "High", "High", "High", "Medium" }, issues.Select(i => i.Severity));
            Assert.Equal("Missing Driver: A", issues[0].Title);
            Assert.Equal("Corrupted Driver: B", issues[1].Title);
            // The description is built from CurrentVersion and LatestVersion, joined by an arrow.
            Assert.Equal("Update available: 1.0 → 2.0", issues[4].Description);
        }

        [Fact]
        public async Task GetSystemInfo_GivesAnOsName()
        {
            // Unlike the scan, this call does not throw without WMI and still fills in OSName.
            var info = await _hw.GetSystemInfoAsync();

            Assert.False(string.IsNullOrEmpty(info.OSName));
        }
    }
}
