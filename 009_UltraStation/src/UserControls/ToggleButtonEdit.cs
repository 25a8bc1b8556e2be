/*
 * Extends the Fluent ribbon ToggleButton with two dependency properties: an IsEditEnable flag,
 * false by default, and a LostFocusCommand marked bindable and never localized. The class only
 * stores them; it never reads the flag or executes the command itself.
 */
using Fluent;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace UltraStation.UserControls
{
    public class ToggleButtonEdit : ToggleButton
    {
        public static DependencyProperty IsEditEnableProperty = DependencyProperty.Register(nameof(IsEditEnable), typeof(bool), typeof(ToggleButtonEdit), new PropertyMetadata(false));

        /// <summary>
        /// No default is given, so the command stays null until set.
        /// </summary>
        public static DependencyProperty LostFocusCommandProperty =
            DependencyProperty.Register("LostFocusCommand", typeof(ICommand), typeof(ToggleButtonEdit), new PropertyMetadata());

        public bool IsEditEnable
        {
            get { return (bool)GetValue(IsEditEnableProperty); }
            set { SetValue(IsEditEnableProperty, value); }
        }

        [Bindable(true)]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public ICommand LostFocusCommand
        {
            get { return (ICommand)GetValue(LostFocusCommandProperty); }
            set { SetValue(LostFocusCommandProperty, value); }
        }
    }
}
