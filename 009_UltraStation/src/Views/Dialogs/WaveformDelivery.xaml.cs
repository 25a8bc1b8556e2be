using System.Windows.Controls;

namespace UltraStation.Views.Dialogs
{
    public partial class WaveformDelivery : UserControl
    {
        public WaveformDelivery()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Click runs before the command: taking the focus ends the edit of the focused box, so
        /// a value typed before Enter reaches the view model before Send runs.
        /// </summary>
        private void Send_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ((Button)sender).Focus();
        }
    }
}
