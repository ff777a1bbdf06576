/*
 * Three plain data holders with settable properties: a system description, one detected hardware
 * issue, and license state. Every string property starts as an empty string instead of null, so
 * callers can display or compare a fresh instance without null checks.
 */
namespace DriverPro.Models
{
    // ============================================================
    // SYSTEM INFO MODEL
    // ============================================================

    public class SystemInfo
    {
        public string OSName       { get; set; } = string.Empty;
        public string OSVersion    { get; set; } = string.Empty;
        public string ComputerName { get; set; } = string.Empty;
        public string CPU          { get; set; } = string.Empty;
        public string GPU          { get; set; } = string.Empty;
        public string RAM          { get; set; } = string.Empty;
        public string Motherboard  { get; set; } = string.Empty;
    }

    // ============================================================
    // HARDWARE ISSUE MODEL
    // ============================================================

    public class HardwareIssue
    {
        public string Title       { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        /// <summary>
        /// Severity is a free-form label, not an enum; the hardware tests expect the values
        /// "Critical", "High" and "Medium".
        /// </summary>
        public string Severity    { get; set; } = string.Empty;
        public string Icon        { get; set; } = string.Empty;
    }

    // ============================================================
    // LICENSE MODEL
    // ============================================================

    public class LicenseInfo
    {
        /// <summary>
        /// IsActivated defaults to false, so a newly built LicenseInfo reads as not activated until
        /// it is set.
        /// </summary>
        public bool   IsActivated { get; set; }
        public string LicenseKey  { get; set; } = string.Empty;
        public string LicensedTo  { get; set; } = string.Empty;
        public string Edition     { get; set; } = string.Empty;
    }
}
