using System.Windows.Controls;

namespace UltraStation.Views.Dialogs
{
    public partial class WaveformDelivery : UserControl
    {
        public WaveformDelivery()
        {
            InitializeComponent();
        }
    }
}
