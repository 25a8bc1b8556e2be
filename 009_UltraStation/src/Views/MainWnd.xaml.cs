/*
 * Code-behind for the main Fluent ribbon window. It hooks window key presses to the view model and
 * wires the minimize, maximize and close buttons. Closing goes through the view model first, then
 * ends the whole process. Switching ribbon page tabs runs the view model's page-change command.
 * FindChild offers a by-name search of the visual tree.
 */
using Fluent;
using Prism.Unity;
using MiveVik.WpfCommon;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using NLog;
using Color = System.Windows.Media.Color;
using Brushes = System.Windows.Media.Brushes;
using UltraStation.ViewModels;
using UltraStation.Common;
using System.Security.Cryptography;

namespace UltraStation.Views
{
    /// <summary>
    /// MainWnd.xaml 的交互逻辑
    /// </summary>

    public partial class MainWnd : RibbonWindow
    {
        public MainWnd()
        {
            this.InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Creating the window also shows and activates it, because BringToForeground calls
            // Show.
            this.BringToForeground();
            this.KeyDown += new KeyEventHandler(this.MainWnd_KeyDown);
        }

        /// <summary>
        /// 将窗口提到最前面
        /// </summary>
        public void BringToForeground()
        {
            // A minimized or hidden window is set back to Normal before it is shown, so it appears
            // on screen rather than staying in the taskbar.
            if (this.WindowState == WindowState.Minimized || this.Visibility == Visibility.Hidden)
            {
                this.WindowState = WindowState.Normal;
                this.Show();
            }
            else
            {
                this.Show();
            }
            // According to some sources these steps gurantee that an app will be brought to foreground. 
            this.Activate();
            // Setting Topmost to true and then straight back to false lifts the window above
            // others without leaving it pinned on top.
            this.Topmost = true;
            this.Topmost = false;
            this.Focus();
        }

        /// <summary>
        /// 根据名称查找控件
        /// </summary>
        public T FindChild<T>(DependencyObject obj, String name) where T : FrameworkElement
        {
            // This is a depth-first, pre-order search that returns the first element of type T
            // whose Name matches exactly (case-sensitive). It returns null when nothing matches.
            int count = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                // Each child is checked before its own subtree is searched, so a match nearer the
                // root in an earlier branch wins.
                if (child != null && child is T && (child as T).Name.Equals(name))
                {
                    return (T)child;
                }
                T childItem = FindChild<T>(child, name);
                if (childItem != null)
                    return childItem;
            }
            return default(T);
        }
        private void ButtonMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void ButtonMax_Click(object sender, RoutedEventArgs e)
        {
            // This toggles between Maximized and Normal. A minimized window goes to Maximized.
            this.WindowState = (this.WindowState == WindowState.Maximized) ? WindowState.Normal : WindowState.Maximized;
        }
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            // A DataContext of another type throws InvalidCastException here; a null one skips the
            // view model and just closes.
            MainWndViewModel vm = (MainWndViewModel)this.DataContext;
            if (vm != null)
            {
                vm.CloseMainCommandHandler();
                // If IsNeedSave is 2 after the close handler runs, the close is abandoned and the
                // window stays open.
                if(vm.IsNeedSave == 2)
                {
                    return;
                }
            }
            this.Close();
            // The process is ended outright after Close, so no other window or thread keeps the
            // application alive.
            Environment.Exit(0);
        }

        /// <summary>
        /// A tab switch pulls the new page's tool state into the ribbon. Selection changes that
        /// bubble up from controls inside a page are not tab switches.
        /// </summary>
        private void WavePagesRegion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource == sender && this.DataContext is MainWndViewModel vm)
            {
                vm.OpenPageChanegeCommand.Execute();
            }
        }

        private void MainWnd_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // The cast sits inside the try, so a DataContext of the wrong type is logged
                // instead of propagating.
                MainWndViewModel vm = (MainWndViewModel)this.DataContext;
                if (vm != null)
                {
                    vm.MainWnd_KeyDown(sender, e);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the view model's key handler is logged and the key marked
                // handled, so it goes no further.
                LogManager.GetCurrentClassLogger().Error(ex, "MainWnd_KeyDown Exception: " + ex.Message);
                e.Handled = true;
            }

        }
    }
}
