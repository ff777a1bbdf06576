/*
 * Handles the main window's custom title bar, caption buttons, filter buttons that set the view
 * model's FilterStatus, and a folder picker for the download path. VM casts DataContext, so every
 * handler using it needs a MainViewModel set as DataContext first.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Forms;
using DriverPro.ViewModels;

namespace DriverPro.Views
{
    public partial class MainWindow : Window
    {
        private MainViewModel VM => (MainViewModel)DataContext;

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A double-click toggles between maximized and normal; otherwise DragMove runs only while
        /// the left button is down, as it requires.
        /// </summary>
        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2) WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
            else if (e.LeftButton == MouseButtonState.Pressed) DragMove();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e) => Close();
        private void MinimizeBtn_Click(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;
        private void MaximizeBtn_Click(object sender, RoutedEventArgs e)
            => WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;

        /// <summary>
        /// Each string must be one Filter recognises; setting it rebuilds the visible list at once.
        /// </summary>
        private void FilterAll_Click(object sender, RoutedEventArgs e) => VM.FilterStatus = "All";
        private void FilterUpdates_Click(object sender, RoutedEventArgs e) => VM.FilterStatus = "Updates";
        private void FilterIssues_Click(object sender, RoutedEventArgs e) => VM.FilterStatus = "Issues";
        private void FilterOk_Click(object sender, RoutedEventArgs e) => VM.FilterStatus = "UpToDate";
        private void ProCard_Click(object sender, MouseButtonEventArgs e) => VM.NavigateCommand.Execute("Activation");

        private void BrowsePath_Click(object sender, RoutedEventArgs e)
        {
            // The WinForms dialog starts at the current download path and is disposed at the end
            // of the method by the using declaration.
            using var dlg = new FolderBrowserDialog
            {
                Description = "Select DriverPro download folder",
                SelectedPath = VM.Settings.DownloadPath
            };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                VM.Settings.DownloadPath = dlg.SelectedPath;
            // AppSettings raises no change notice, so the box is refreshed from the setting by hand.
            DownloadPathBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty)?.UpdateTarget();
        }
    }
}
