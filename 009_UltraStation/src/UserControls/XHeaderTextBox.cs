/*
 * TextBox that takes keyboard focus and selects all its text whenever IsHeaderEditEnable turns
 * true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace UltraStation.UserControls
{
    
    public class XHeaderTextBox : TextBox
    {
        /// <summary>
        /// Lock object private to each instance, used only around the edit-enable reaction.
        /// </summary>
        private readonly object modelLock = new object();

        public bool IsHeaderEditEnable
        {
            get => (bool)GetValue(IsHeaderEditEnableProperty);
            set => SetValue(IsHeaderEditEnableProperty, value);
        }
        /// <summary>
        /// Registered with a default of false; every change, including a change back to false, runs
        /// the instance callback, which acts only on true.
        /// </summary>
        public static DependencyProperty IsHeaderEditEnableProperty =
            DependencyProperty.Register("IsHeaderEditEnable",
            typeof(bool),
            typeof(XHeaderTextBox),
            new PropertyMetadata(false, IsHeaderEditEnablePropertyChanged));

        private static void IsHeaderEditEnablePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((XHeaderTextBox)d).IsHeaderEditEnablePropertyChanged();
        }

        protected void IsHeaderEditEnablePropertyChanged()
        {
            lock (modelLock)
            {
                // Select moves the caret to the end, then SelectAll highlights everything; with
                // empty text, only focus is taken.
                if (IsHeaderEditEnable)
                {
                        this.Focus();
                        if (this.Text != null && this.Text.Length > 0)
                        {
                            this.Select(this.Text.Length, 0);
                            this.SelectAll();
                        }
                }
            }
        }

    }
}
