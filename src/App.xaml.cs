/*
 * Starts the WPF application; the startup adds nothing to the base behaviour.
 */
using System.Windows;

namespace DriverPro
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
        }
    }
}
