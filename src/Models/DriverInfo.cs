/*
 * Holds the data the app shows for one scanned device driver and for one saved backup. DriverInfo
 * raises change notifications only from Status and IsSelected. Status also announces StatusText
 * and StatusColor, because both are computed from it and a bound view would otherwise keep showing
 * stale text and colour. BackupEntry is written to and read from the backup index as JSON, and its
 * two display properties are derived from SizeMB and CreatedAt.
 */
using System;
using System.ComponentModel;

namespace DriverPro.Models
{
    // ============================================================
    // DRIVER STATUS
    // ============================================================

    public enum DriverStatus { UpToDate, UpdateAvailable, Missing, Corrupted, Unknown }

    // ============================================================
    // DRIVER INFO MODEL
    // ============================================================

    public class DriverInfo : INotifyPropertyChanged
    {
        private bool _isSelected;
        private DriverStatus _status;

        public string DeviceName { get; set; } = string.Empty;
        public string DeviceClass { get; set; } = string.Empty;
        public string Manufacturer { get; set; } = string.Empty;
        public string CurrentVersion { get; set; } = string.Empty;
        public string LatestVersion { get; set; } = string.Empty;
        public string DeviceId { get; set; } = string.Empty;
        public string InfName { get; set; } = string.Empty;
        public string CategoryIcon { get; set; } = "🔧";
        public long DownloadSizeMB { get; set; } = 0;
        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// Setting Status raises three notifications on every assignment, even when the value is
        /// unchanged. The other data properties raise none, so they must be set before the object
        /// is shown.
        /// </summary>
        public DriverStatus Status
        {
            get => _status;
            set
            {
                _status = value;
                OnPropertyChanged(nameof(Status));
                OnPropertyChanged(nameof(StatusText));
                OnPropertyChanged(nameof(StatusColor));
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Any value outside the four named cases, including Unknown, falls to the default arm; in
        /// StatusColor below, Missing and Corrupted share the same colour.
        /// </summary>
        public string StatusText => Status switch
        {
            DriverStatus.UpToDate        => "Up to Date",
            DriverStatus.UpdateAvailable => "Update Available",
            DriverStatus.Missing         => "Driver Missing",
            DriverStatus.Corrupted       => "Corrupted",
            _                            => "Unknown"
        };

        public string StatusColor => Status switch
        {
            DriverStatus.UpToDate         => "#22D3A0",
            DriverStatus.UpdateAvailable  => "#F59E0B",
            DriverStatus.Missing          => "#EF4444",
            DriverStatus.Corrupted        => "#EF4444",
            _                             => "#6B7280"
        };

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills n with the calling property's name when no name is passed. The
        /// setters above pass names explicitly so that they can also announce the computed
        /// properties.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? n = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }

    // ============================================================
    // BACKUP MODEL
    // ============================================================

    public class BackupEntry : INotifyPropertyChanged
    {
        /// <summary>
        /// A new GUID string is generated for each new entry, and when an entry is deserialized
        /// from the index the stored Id replaces it. BackupService uses it both as the lookup key
        /// and as the name of the backup folder.
        /// </summary>
        public string Id          { get; set; } = Guid.NewGuid().ToString();
        public string BackupName  { get; set; } = string.Empty;
        public string BackupPath  { get; set; } = string.Empty;
        public DateTime CreatedAt { get; set; }
        public int DriverCount    { get; set; }
        public long SizeMB        { get; set; }
        public string Notes       { get; set; } = string.Empty;

        public string SizeDisplay => $"{SizeMB} MB";
        public string DateDisplay => CreatedAt.ToString("MMM dd, yyyy  HH:mm");

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? n = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
}
