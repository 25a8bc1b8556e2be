/*
 * Code-behind for a popup control; clicking its button opens the Pop element declared in XAML.
 */
using System.Windows;

namespace UltraStation.UserControls
{
	/// <summary>
	/// TrigFunctionPop.xaml 的交互逻辑
	/// </summary>
	public partial class TrigFunctionPop
	{
		public TrigFunctionPop()
		{
			InitializeComponent();
		}

		private void PopButton_Click(object sender, RoutedEventArgs e)
		{
			Pop.IsOpen = true; 
		}
	}
}
