/*
 * Stores a license key and its owner under the current user's registry hive and reports the
 * edition from them. Activate normalizes and format-checks a key before writing both values.
 * GetLicense reads them back and repeats the format check. Deactivate deletes the whole subkey, so
 * GetLicense then falls back to the Free edition.
 */
using System;
using System.Linq;
using DriverPro.Models;
using Microsoft.Win32;

namespace DriverPro.Services
{
    public class LicenseService
    {
        const string RegKey     = @"SOFTWARE\DriverPro";
        const string ValKey     = "LicenseKey";
        const string ValUser    = "LicensedTo";

        public const string UpgradeUrl = "https://shop.example/shop/";

        /// <summary>
        /// A missing subkey, an empty stored key and a registry error each return a Free
        /// LicenseInfo with nothing else set.
        /// </summary>
        public LicenseInfo GetLicense()
        {
            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(RegKey);
                if (key == null)
                    return new LicenseInfo { Edition = "Free" };

                var savedKey  = key.GetValue(ValKey)?.ToString() ?? "";
                var savedUser = key.GetValue(ValUser)?.ToString() ?? "";

                if (string.IsNullOrEmpty(savedKey))
                    return new LicenseInfo { Edition = "Free" };

                // A stored key that fails the format check is still returned in LicenseKey, but
                // with IsActivated false and the Free edition.
                bool valid = IsValidFormat(savedKey);

                return new LicenseInfo
                {
                    IsActivated = valid,
                    LicenseKey  = savedKey,
                    LicensedTo  = savedUser,
                    Edition     = valid ? "Pro" : "Free"
                };
            }
            catch
            {
                return new LicenseInfo { Edition = "Free" };
            }
        }

        public (bool success, string message) Activate(string key, string email)
        {
            if (string.IsNullOrWhiteSpace(key))
                return (false, "Please enter a license key.");

            // Trimming and uppercasing before the check means " abcd-1234-efgh-5678 " is accepted
            // and stored as ABCD-1234-EFGH-5678.
            key = key.Trim().ToUpperInvariant();

            if (!IsValidFormat(key))
                return (false, "Invalid key format. Use: XXXX-XXXX-XXXX-XXXX");

            try
            {
                using var regKey = Registry.CurrentUser.CreateSubKey(RegKey);
                regKey.SetValue(ValKey,  key);
                regKey.SetValue(ValUser, email);
                return (true, "Successfully activated! Welcome to DriverPro Pro.");
            }
            catch (Exception ex)
            {
                return (false, "Activation failed: " + ex.Message);
            }
        }

        public void Deactivate()
        {
            // Passing false means a missing subkey raises no error, and any other failure is
            // ignored by the empty catch.
            try { Registry.CurrentUser.DeleteSubKey(RegKey, false); }
            catch { }
        }

        // Key format validation: XXXX-XXXX-XXXX-XXXX
        private bool IsValidFormat(string key)
        {
            var parts = key.Split('-');
            if (parts.Length != 4) return false;
            foreach (var p in parts)
            {
                if (p.Length != 4) return false;
                // char.IsLetterOrDigit accepts any Unicode letter or digit, not only ASCII, so
                // each group must hold exactly four such characters and nothing else.
                if (!p.All(char.IsLetterOrDigit)) return false;
            }
            return true;
        }
    }
}
