/*
 * Creates and activates one MainWindow when the application launches.
 */
using Microsoft.UI.Xaml;

namespace VelneLix
{
    public partial class App : Application
    {
        /// <summary>
        /// Kept as a field so the window stays referenced after launch.
        /// </summary>
        private Window? m_window;

        public App()
        {
            this.InitializeComponent();
        }

        protected override void OnLaunched(LaunchActivatedEventArgs args)
        {
            m_window = new MainWindow();
            m_window.Activate();
        }
    }
}
