/*
 * Checks DriverInfo's derived display properties. Each DriverStatus maps to a label and a hex
 * colour, and Missing and Corrupted share the same red. Setting Status raises PropertyChanged for
 * Status, then StatusText, then StatusColor, so a bound view refreshes both derived values.
 */
using System.Collections.Generic;
using DriverPro.Models;
using Xunit;

namespace DriverPro.Tests
{
    public class DriverInfoTests
    {
        [Theory]
        [InlineData(DriverStatus.UpToDate, "Up to Date", "#22D3A0")]
        [InlineData(DriverStatus.UpdateAvailable, "Update Available", "#F59E0B")]
        [InlineData(DriverStatus.Missing, "Driver Missing", "#EF4444")]
        [InlineData(DriverStatus.Corrupted, "Corrupted", "#EF4444")]
        [InlineData(DriverStatus.Unknown, "Unknown", "#6B7280")]
        public void Status_GivesTextAndColor(DriverStatus status, string text, string color)
        {
            var driver = new DriverInfo { Status = status };

            Assert.Equal(text, driver.StatusText);
            Assert.Equal(color, driver.StatusColor);
        }

        [Fact]
        public void SettingStatus_RaisesItsDerivedProperties()
        {
            var driver = new DriverInfo();
            var raised = new List<string?>();
            driver.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

            driver.Status = DriverStatus.UpToDate;

            // Assert.Equal compares the sequences element by element, so the order of the
            // notifications is part of what is tested.
            Assert.Equal(new[] { "Status", "StatusText", "StatusColor" }, raised);
        }
    }
}
