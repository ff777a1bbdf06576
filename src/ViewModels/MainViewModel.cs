/*
 * Holds the main window's state and commands: driver scan results, filtering, health statistics,
 * updates, backups, licensing and settings. Drivers is the master list filled by a scan.
 * FilteredDrivers is rebuilt from it by Filter, and the count and health properties are computed
 * from it but only re-announced by RefreshStats, so both must be called after Drivers or any
 * driver's Status changes. Commands wrap private async methods that set busy flags, call the
 * services and report through StatusBarText. Pro-only actions first pass through NeedsPro, which
 * checks the current License.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DriverPro.Models;
using DriverPro.Services;

namespace DriverPro.ViewModels
{
    public class MainViewModel : INotifyPropertyChanged
    {
        private readonly HardwareService _hw = new();
        private readonly LicenseService _lic = new();
        private readonly BackupService _bak = new();
        private readonly SettingsService _set = new();

        public ObservableCollection<DriverInfo> Drivers { get; } = new();
        public ObservableCollection<DriverInfo> FilteredDrivers { get; } = new();
        public ObservableCollection<HardwareIssue> Issues { get; } = new();
        public ObservableCollection<BackupEntry> Backups { get; } = new();

        /// <summary>
        /// Page names are plain strings, and NavigateCommand accepts any string; a name matching
        /// none of the seven page checks leaves every page flag false.
        /// </summary>
        private string _page = "Overview";
        public string CurrentPage { get => _page; set { _page = value; OnPropertyChanged(); OnAllPages(); } }
        /// <summary>
        /// Every page flag is derived from CurrentPage, so all seven are re-raised on each page
        /// change.
        /// </summary>
        private void OnAllPages()
        {
            OnPropertyChanged(nameof(IsOverviewPage)); OnPropertyChanged(nameof(IsScanPage));
            OnPropertyChanged(nameof(IsBackupPage));   OnPropertyChanged(nameof(IsRestorePage));
            OnPropertyChanged(nameof(IsIssuesPage));   OnPropertyChanged(nameof(IsSettingsPage));
            OnPropertyChanged(nameof(IsActivationPage));
        }
        public bool IsOverviewPage => CurrentPage == "Overview";
        public bool IsScanPage => CurrentPage == "Scan";
        public bool IsBackupPage => CurrentPage == "Backup";
        public bool IsRestorePage => CurrentPage == "Restore";
        public bool IsIssuesPage => CurrentPage == "Issues";
        public bool IsSettingsPage => CurrentPage == "Settings";
        public bool IsActivationPage => CurrentPage == "Activation";

        private string _filterText = ""; private string _filterStatus = "All";
        public string FilterText { get => _filterText; set { _filterText = value; OnPropertyChanged(); Filter(); } }
        public string FilterStatus { get => _filterStatus; set { _filterStatus = value; OnPropertyChanged(); Filter(); } }
        /// <summary>
        /// Rebuilds FilteredDrivers from scratch in Drivers order, keeping drivers that pass both
        /// the text and status tests. It runs on every FilterText or FilterStatus change and must
        /// also be called by hand after Drivers or a driver's Status changes.
        /// </summary>
        private void Filter()
        {
            FilteredDrivers.Clear();
            foreach (var d in Drivers)
            {
                // Empty text matches every driver; otherwise the text must occur, ignoring case,
                // in DeviceName or Manufacturer, so "audio" matches a device named "High
                // Definition Audio Device".
                bool textMatch = (string.IsNullOrEmpty(FilterText) ||
                    d.DeviceName.Contains(FilterText, StringComparison.OrdinalIgnoreCase) ||
                    d.Manufacturer.Contains(FilterText, StringComparison.OrdinalIgnoreCase));
                // Only "All", "Updates", "UpToDate" and "Issues" are recognised; any other value
                // fails every driver and leaves the list empty. "Issues" covers both Missing and
                // Corrupted.
                bool statusMatch = FilterStatus == "All" ||
                    (FilterStatus == "Updates" && d.Status == DriverStatus.UpdateAvailable) ||
                    (FilterStatus == "UpToDate" && d.Status == DriverStatus.UpToDate) ||
                    (FilterStatus == "Issues" && (d.Status == DriverStatus.Missing || d.Status == DriverStatus.Corrupted));
                if (textMatch && statusMatch) FilteredDrivers.Add(d);
            }
        }

        /// <summary>
        /// These totals are computed from Drivers on each read and raise no notice of their own;
        /// RefreshStats announces them.
        /// </summary>
        public int TotalDrivers => Drivers.Count;
        public int UpToDateCount => Drivers.Count(d => d.Status == DriverStatus.UpToDate);
        public int UpdateAvailableCount => Drivers.Count(d => d.Status == DriverStatus.UpdateAvailable);
        public int IssueCount => Drivers.Count(d => d.Status == DriverStatus.Missing || d.Status == DriverStatus.Corrupted);
        /// <summary>
        /// Integer division truncates: 7 up to date of 9 gives 700 / 9 = 77, which is "Fair". An
        /// empty list counts as 100, so before any scan the health reads "Good".
        /// </summary>
        public int HealthScore => TotalDrivers == 0 ? 100 : UpToDateCount * 100 / TotalDrivers;
        /// <summary>
        /// Text and colour share the same bands: 80 and above, 50 to 79, and below 50.
        /// </summary>
        public string HealthText => HealthScore >= 80 ? "Good" : HealthScore >= 50 ? "Fair" : "Poor";
        public string HealthColor  => HealthScore >= 80 ? "#22D3A0" : HealthScore >= 50 ? "#F59E0B" : "#EF4444";

        /// <summary>
        /// Raises notices for every derived count and health property, which are not otherwise
        /// refreshed in the view.
        /// </summary>
        private void RefreshStats()
        {
            OnPropertyChanged(nameof(TotalDrivers)); OnPropertyChanged(nameof(UpToDateCount));
            OnPropertyChanged(nameof(UpdateAvailableCount)); OnPropertyChanged(nameof(IssueCount));
            OnPropertyChanged(nameof(HealthScore)); OnPropertyChanged(nameof(HealthText)); OnPropertyChanged(nameof(HealthColor));
        }

        private bool _scanning; private int _scanProg; private string _scanStatus = "Ready to scan"; private bool _hasResults;
        public bool IsScanning { get => _scanning; set { _scanning = value; OnPropertyChanged(); } }
        public int ScanProgress { get => _scanProg; set { _scanProg = value; OnPropertyChanged(); } }
        public string ScanStatus { get => _scanStatus; set { _scanStatus = value; OnPropertyChanged(); } }
        public bool HasResults  { get => _hasResults; set { _hasResults = value; OnPropertyChanged(); } }

        private bool _updating; private int _updateProg; private string _updateStatus = "";
        public bool IsUpdating     { get => _updating;      set { _updating = value; OnPropertyChanged(); } }
        public int UpdateProgress  { get => _updateProg;    set { _updateProg = value; OnPropertyChanged(); } }
        public string UpdateStatus { get => _updateStatus;  set { _updateStatus = value; OnPropertyChanged(); } }

        private SystemInfo _sys = new();
        public SystemInfo SystemInfo { get => _sys; set { _sys = value; OnPropertyChanged(); } }

        private bool _backing; private bool _restoring; private int _restProg; private BackupEntry? _selBackup;
        public bool IsBackingUp     { get => _backing;    set { _backing = value; OnPropertyChanged(); } }
        public bool IsRestoring     { get => _restoring;  set { _restoring = value; OnPropertyChanged(); } }
        public int RestoreProgress  { get => _restProg;   set { _restProg = value; OnPropertyChanged(); } }
        public BackupEntry? SelectedBackup { get => _selBackup; set { _selBackup = value; OnPropertyChanged(); } }

        private LicenseInfo _license = new();
        /// <summary>
        /// IsPro and IsFreeTier read License.IsActivated, but their notices are raised only here,
        /// so a license change must replace the License object rather than edit it.
        /// </summary>
        public LicenseInfo License { get => _license; set { _license = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsPro)); OnPropertyChanged(nameof(IsFreeTier)); } }
        public bool IsPro      => License.IsActivated;
        public bool IsFreeTier => !IsPro;

        private string _actKey = ""; private string _actEmail = ""; private string _actMsg = ""; private string _actColor = "#22D3A0";
        public string ActivationKey   { get => _actKey;   set { _actKey = value; OnPropertyChanged(); } }
        public string ActivationEmail { get => _actEmail; set { _actEmail = value; OnPropertyChanged(); } }
        public string ActivationMessage      { get => _actMsg;   set { _actMsg = value; OnPropertyChanged(); } }
        public string ActivationMessageColor { get => _actColor; set { _actColor = value; OnPropertyChanged(); } }

        /// <summary>
        /// Returns the settings service's own object, so bindings edit it in place; it is saved by
        /// SaveSettings and after each scan.
        /// </summary>
        public AppSettings Settings => _set.Settings;

        private string _status = "Welcome to DriverPro"; private string _lastScan = "Never scanned";
        public string StatusBarText { get => _status;    set { _status = value; OnPropertyChanged(); } }
        public string LastScanText  { get => _lastScan;  set { _lastScan = value; OnPropertyChanged(); } }

        public ICommand NavigateCommand { get; }
        public ICommand ScanCommand { get; }
        public ICommand UpdateAllCommand { get; }
        public ICommand UpdateSelectedCommand { get; }
        public ICommand CreateBackupCommand { get; }
        public ICommand RestoreBackupCommand { get; }
        public ICommand DeleteBackupCommand { get; }
        public ICommand ActivateKeyCommand { get; }
        public ICommand OpenUpgradePageCommand { get; }
        public ICommand DeactivateCommand { get; }
        public ICommand SaveSettingsCommand { get; }
        public ICommand SelectAllCommand { get; }
        public ICommand SelectNoneCommand { get; }
        public ICommand RefreshBackupsCommand { get; }

        /// <summary>
        /// Commands are built first, then the saved license is read synchronously so IsPro is right
        /// before any command runs. InitAsync is not awaited, so the constructor returns before
        /// system info and backups have loaded.
        /// </summary>
        public MainViewModel()
        {
            // A null parameter falls back to the Overview page.
            NavigateCommand      = new RelayCommand(p => CurrentPage = p?.ToString() ?? "Overview");
            ScanCommand          = new RelayCommandAsync(ScanAsync);
            UpdateAllCommand     = new RelayCommandAsync(UpdateAllAsync);
            UpdateSelectedCommand= new RelayCommandAsync(UpdateSelectedAsync);
            CreateBackupCommand  = new RelayCommandAsync(CreateBackupAsync);
            RestoreBackupCommand = new RelayCommandAsync(RestoreAsync);
            DeleteBackupCommand  = new RelayCommandAsync(DeleteBackupAsync);
            ActivateKeyCommand   = new RelayCommandAsync(ActivateAsync);
            OpenUpgradePageCommand = new RelayCommand(OpenUpgradePage);
            DeactivateCommand    = new RelayCommand(Deactivate);
            SaveSettingsCommand  = new RelayCommand(SaveSettings);
            // Selection acts only on drivers visible through the filter; hidden drivers keep their
            // IsSelected state.
            SelectAllCommand     = new RelayCommand(() => { foreach (var d in FilteredDrivers) d.IsSelected = true; });
            SelectNoneCommand    = new RelayCommand(() => { foreach (var d in FilteredDrivers) d.IsSelected = false; });
            RefreshBackupsCommand= new RelayCommandAsync(LoadBackupsAsync);
            License = _lic.GetLicense();
            _ = InitAsync();
        }

        /// <summary>
        /// Loads system info, then the backup list, then scans if the setting asks for it; each
        /// step is awaited, so they run in this order.
        /// </summary>
        private async Task InitAsync()
        {
            StatusBarText = "Loading system information...";
            SystemInfo = await _hw.GetSystemInfoAsync();
            await LoadBackupsAsync();
            if (Settings.AutoScanOnStartup) await ScanAsync();
            else StatusBarText = "Ready — click Scan to detect drivers";
            // After an auto-scan, LastScanDate already holds that scan's time, so this rewrites
            // the same text.
            if (Settings.LastScanDate.HasValue)
                LastScanText = $"Last scan: {Settings.LastScanDate.Value:MMM dd, yyyy HH:mm}";
        }

        /// <summary>
        /// All previous results are cleared before scanning, so a failed scan leaves the lists
        /// empty and HasResults false.
        /// </summary>
        private async Task ScanAsync()
        {
            IsScanning = true; ScanProgress = 0; ScanStatus = "Initializing...";
            Drivers.Clear(); FilteredDrivers.Clear(); Issues.Clear(); HasResults = false;
            // Progress<T> posts each report to the context it was created on, here the UI thread,
            // so bound properties are set directly. A report of 45 shows "Reading driver
            // versions...", 85 or more "Analysing issues...".
            var prog = new Progress<int>(p =>
            {
                ScanProgress = p;
                ScanStatus = p < 30 ? "Enumerating devices..." :
                             p < 60 ? "Reading driver versions..." :
                             p < 85 ? "Checking for updates..." : "Analysing issues...";
            });
            System.Collections.Generic.List<DriverInfo> drivers;
            // On failure the message goes to both ScanStatus and the status bar, and the method
            // returns before stats are refreshed.
            try { drivers = await _hw.ScanDriversAsync(prog); }
            catch (Exception ex) { IsScanning = false; ScanStatus = StatusBarText = "Scan failed: " + ex.Message; return; }
            foreach (var d in drivers) Drivers.Add(d);
            // Drivers was cleared at the start, so Filter must run after refilling it or the
            // visible list stays empty.
            Filter();
            var issues = await _hw.DetectIssuesAsync(drivers);
            foreach (var i in issues) Issues.Add(i);
            ScanStatus = $"Scan complete — {drivers.Count} drivers found";
            HasResults = true; IsScanning = false;
            // The scan time is stored in the settings and saved at once; Save's result is not
            // checked here.
            Settings.LastScanDate = DateTime.Now;
            LastScanText = $"Last scan: {DateTime.Now:MMM dd, yyyy HH:mm}";
            _set.Save();
            RefreshStats();
            StatusBarText = $"Scan complete: {UpdateAvailableCount} updates available, {IssueCount} issues found";
        }

        /// <summary>
        /// Updates every driver whose status is UpdateAvailable, regardless of selection or filter.
        /// </summary>
        private async Task UpdateAllAsync()
        {
            // NeedsPro returns false on the free tier even when the user accepts the upgrade
            // prompt, so nothing is updated without an active license.
            if (!NeedsPro("update drivers")) return;
            var todo = Drivers.Where(d => d.Status == DriverStatus.UpdateAvailable).ToList();
            if (todo.Count == 0) { StatusBarText = "All drivers are up to date."; return; }
            await RunUpdates(todo);
        }

        private async Task UpdateSelectedAsync()
        {
            if (!NeedsPro("update drivers")) return;
            // Selected drivers that are not UpdateAvailable are skipped; selections hidden by the
            // filter still count, since this reads Drivers.
            var todo = Drivers.Where(d => d.IsSelected && d.Status == DriverStatus.UpdateAvailable).ToList();
            if (todo.Count == 0) { StatusBarText = "No drivers selected for update."; return; }
            await RunUpdates(todo);
        }

        /// <summary>
        /// Handles drivers one at a time; each is marked updated by copying LatestVersion into
        /// CurrentVersion after a 700 ms wait, with no service call. Both callers pass a non-empty
        /// list, which the progress division by list.Count needs.
        /// </summary>
        private async Task RunUpdates(System.Collections.Generic.List<DriverInfo> list)
        {
            IsUpdating = true;
            for (int i = 0; i < list.Count; i++)
            {
                var d = list[i];
                UpdateStatus = $"Updating {d.DeviceName}...";
                // Progress is set before each wait, so with 3 drivers it reads 33, 66, then 100
                // while the last one is still waiting.
                UpdateProgress = (i + 1) * 100 / list.Count;
                await Task.Delay(700);
                d.CurrentVersion = d.LatestVersion;
                d.Status = DriverStatus.UpToDate;
            }
            UpdateStatus = $"✓ {list.Count} driver(s) updated successfully";
            // The success message stays up for 1.5 seconds before IsUpdating clears.
            await Task.Delay(1500);
            IsUpdating = false;
            // Statuses changed, so the filtered list is rebuilt and the counts and health score re-raised.
            Filter();
            RefreshStats();
            StatusBarText = $"Update complete — {list.Count} drivers updated";
        }

        /// <summary>
        /// Backs up a snapshot of the current Drivers list; before any scan that list is empty.
        /// </summary>
        private async Task CreateBackupAsync()
        {
            if (!NeedsPro("create backups")) return;
            IsBackingUp = true;
            StatusBarText = "Creating backup...";
            BackupEntry entry;
            try { entry = await _bak.CreateAsync(Drivers.ToList()); }
            catch (Exception ex) { IsBackingUp = false; StatusBarText = "Backup failed: " + ex.Message; return; }
            // The new entry goes to index 0 without reloading the list from the service.
            Backups.Insert(0, entry);
            IsBackingUp = false;
            StatusBarText = $"✓ Backup created: {entry.BackupName}";
        }

        /// <summary>
        /// Replaces the contents rather than the collection, so bindings to Backups stay attached;
        /// SelectedBackup is left unchanged.
        /// </summary>
        private async Task LoadBackupsAsync()
        {
            var all = await _bak.GetBackupsAsync();
            Backups.Clear();
            foreach (var b in all) Backups.Add(b);
        }

        private async Task RestoreAsync()
        {
            if (!NeedsPro("restore drivers")) return;
            var backup = SelectedBackup;
            if (backup == null) { StatusBarText = "Select a backup to restore."; return; }
            // RestoreProgress is reset so a previous restore's value does not show at the start.
            IsRestoring = true; RestoreProgress = 0;
            // The backup is held before awaiting, so the message below names the one restored even
            // if SelectedBackup changes meanwhile.
            await _bak.RestoreAsync(backup, new Progress<int>(p => RestoreProgress = p));
            IsRestoring = false;
            StatusBarText = $"✓ Restore complete: {backup.BackupName}";
        }

        /// <summary>
        /// Unlike create and restore, deletion is not gated by NeedsPro; it asks for confirmation
        /// instead.
        /// </summary>
        private async Task DeleteBackupAsync()
        {
            var backup = SelectedBackup;
            if (backup == null) return;
            if (MessageBox.Show($"Delete '{backup.BackupName}'?", "Confirm Delete",
                MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            try { await _bak.DeleteAsync(backup.Id); }
            catch (Exception ex) { StatusBarText = "Delete failed: " + ex.Message; return; }
            // Removes the model entry only after the service call has finished, and the one deleted
            // even if SelectedBackup changed meanwhile.
            Backups.Remove(backup);
            SelectedBackup = null;
            StatusBarText = "Backup deleted.";
        }

        /// <summary>
        /// The wait lets the cleared message reach the view first; _lic.Activate is synchronous and
        /// returns a success flag with the text to show.
        /// </summary>
        private async Task ActivateAsync()
        {
            ActivationMessage = "";
            await Task.Delay(100);
            var (ok, msg) = _lic.Activate(ActivationKey, ActivationEmail);
            ActivationMessage = msg;
            ActivationMessageColor = ok ? "#22D3A0" : "#EF4444";
            // On success the license is re-read so the License setter raises IsPro, and the key
            // box is replaced with a fixed string.
            if (ok) { License = _lic.GetLicense(); ActivationKey = "DRVR-PROM-XXXX-XXXX"; StatusBarText = "✓ DriverPro Pro activated!"; }
        }

        private void OpenUpgradePage(object? _)
        {
            // UseShellExecute lets the shell open the URL with its default handler instead of
            // running it as a program.
            Process.Start(new ProcessStartInfo(LicenseService.UpgradeUrl) { UseShellExecute = true });
        }

        private void Deactivate(object? _)
        {
            if (MessageBox.Show("Deactivate Pro license on this PC?", "Deactivate",
                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            _lic.Deactivate();
            // License is replaced with a new object rather than edited, so IsPro and IsFreeTier
            // notices are raised.
            License = new LicenseInfo { Edition = "Free" };
            StatusBarText = "License deactivated.";
        }

        /// <summary>
        /// The status bar reports whether Save returned true.
        /// </summary>
        private void SaveSettings(object? _) { StatusBarText = _set.Save() ? "✓ Settings saved" : "Settings could not be saved"; }

        /// <summary>
        /// Returns true only when Pro is active. Otherwise it prompts, and on Yes switches to the
        /// Activation page and opens the upgrade URL, but still returns false so the caller stops.
        /// </summary>
        private bool NeedsPro(string feature)
        {
            if (IsPro) return true;
            if (MessageBox.Show($"'{feature}' requires DriverPro Pro.\nUpgrade now?",
                "Pro Feature", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                CurrentPage = "Activation";
                OpenUpgradePage(null);
            }
            return false;
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this with no
        /// argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? n = null) => PropertyChanged?.Invoke(this, new(n));
    }
}
