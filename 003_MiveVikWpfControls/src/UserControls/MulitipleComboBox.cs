/*
 * Builds a multi-select drop-down. Each item has a string Value that it also shows as its Content,
 * and a checked flag kept in sync with a check box from the item's template. Ticking a box sets
 * the item's IsChecked, which raises PropertyChanged. The combo box listens for that event and
 * rebuilds its list of checked items and its joined display text. The combo box keeps this
 * subscription current when its template is applied, when ItemsSource changes and when items are
 * added or removed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MiveVik.WpfControls.UserControls
{
    /// <summary>
    /// Stores the checked state in a dependency property, but the combo box listens through
    /// INotifyPropertyChanged, so every property setter raises PropertyChanged by hand.
    /// </summary>
    public class MulitComboBoxItem : ComboBoxItem, INotifyPropertyChanged
    {
        /// <summary>
        /// No change callback is registered, so only the IsChecked setter below raises
        /// PropertyChanged; a write that goes straight through SetValue raises nothing.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty
        = DependencyProperty.Register("IsChecked", typeof(bool), typeof(MulitComboBoxItem), new PropertyMetadata(false));

        private string _value;
        private string _enumValue;
        private string _enumKey;

        /// <summary>
        /// Also sets Content, so the text shown in the list is the same string that is joined into
        /// the combo box's Text.
        /// </summary>
        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                Content = _value;
                OnPropertyChanged(nameof(Value));
            }
        }

        public string EnumValue
        {
            get => _enumValue;
            set
            {
                _enumValue = value;
                OnPropertyChanged(nameof(EnumValue));
            }
        }

        public string EnumKey
        {
            get => _enumKey;
            set
            {
                _enumKey = value;
                OnPropertyChanged(nameof(EnumKey));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public MulitComboBoxItem() { }

        /// <summary>
        /// Runs through the Value setter so Content is filled at construction.
        /// </summary>
        public MulitComboBoxItem(string value)
        {
            Value = value;
        }



        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set
            {
                SetValue(IsCheckedProperty, value);
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        protected virtual void OnPropertyChanged(string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Looks up the template part named MCBI_CheckBox; if it is missing or not a CheckBox,
        /// clicks never reach IsChecked and the combo box never updates.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var checkBoxPart = GetTemplateChild("MCBI_CheckBox");
            if (checkBoxPart != null)
            {
                if (checkBoxPart is CheckBox box)
                {
                    // Checked and Unchecked share one handler, which reads the box's current state
                    // rather than assuming a direction.
                    box.Checked += Box_Checked;
                    box.Unchecked += Box_Checked;
                }
            }
        }

        private void Box_Checked(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            if (cb != null)
            {
                // A null (indeterminate) check box state counts as unchecked.
                IsChecked = cb?.IsChecked ?? false;
            }
        }
    }

    public class MulitipleComboBox : ComboBox
    {
        /// <summary>
        /// Holds the checked items' Values joined by " | "; only ItemPropertyChanged writes it.
        /// </summary>
        public static readonly DependencyProperty TextProperty
        = DependencyProperty.Register(nameof(Text), typeof(string), typeof(MulitipleComboBox), new PropertyMetadata(string.Empty, OnTextChanged));

        /// <summary>
        /// A new list is assigned on each tick rather than the old one being changed, so bindings
        /// receive a new value each time.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty
        = DependencyProperty.Register(nameof(SelectedItems), typeof(List<MulitComboBoxItem>), typeof(MulitipleComboBox), new PropertyMetadata(new List<MulitComboBoxItem>()));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public List<MulitComboBoxItem> SelectedItems
        {
            get { return (List<MulitComboBoxItem>)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        public MulitipleComboBox()
        {
            // Each control gets its own list; the metadata default is one list for all of them.
            SelectedItems = new List<MulitComboBoxItem>();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Only MulitComboBoxItem entries are followed; plain data objects are skipped.
            HookItems(Items, true);
        }

        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            // Stops listening to the items of the previous source before subscribing to the
            // current ones.
            HookItems(oldValue, false);
            HookItems(Items, true);
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // Items added or removed later, through Items or an observable source.
            HookItems(e.OldItems, false);
            HookItems(e.NewItems, true);
        }

        /// <summary>
        /// Unhooks the tick handler from each MulitComboBoxItem of items and, with hook, hooks it
        /// again once.
        /// </summary>
        private void HookItems(System.Collections.IEnumerable items, bool hook)
        {
            if (items == null)
            {
                return;
            }
            foreach (var comboBoxItem in items.OfType<MulitComboBoxItem>())
            {
                comboBoxItem.PropertyChanged -= ItemPropertyChanged;
                if (hook)
                {
                    comboBoxItem.PropertyChanged += ItemPropertyChanged;
                }
            }
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
        }

        /// <summary>
        /// Rebuilds the selection from every item in Items, not only the sender. For example, with
        /// items "A", "B" and "C", ticking A and then C gives SelectedItems [A, C] and Text "A |
        /// C". The order follows Items, not the order of the clicks. Unticking everything gives an
        /// empty list and an empty string.
        /// </summary>
        private void ItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MulitComboBoxItem.IsChecked))
            {
                if (sender is MulitComboBoxItem item)
                {
                    SelectedItems = new List<MulitComboBoxItem>();
                    List<MulitComboBoxItem> checkedItems = new List<MulitComboBoxItem>();
                    foreach (MulitComboBoxItem individualItem in Items)
                    {
                        if (individualItem.IsChecked)
                        {
                            checkedItems.Add(individualItem);
                        }
                    }
                    SetValue(SelectedItemsProperty, checkedItems);


                    var displayText = string.Join(" | ", checkedItems.Where(b => b.IsChecked).Select(s => s.Value));
                    // Runs the Text assignment synchronously on the application's dispatcher
                    // thread, which dependency properties require.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Text = displayText;
                    });
                }
            }
        }
    }
}
