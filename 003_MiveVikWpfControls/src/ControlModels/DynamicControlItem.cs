/*
 * Holds the state of one dynamically generated input control: its stored value, its displayed
 * value, its validation errors and, for grouped controls, one value per group. Setting
 * DisplayValue validates the text and forwards it to CurrentValue according to ControlType. The
 * CurrentValue setter validates, writes into the active GroupValues slot, raises the change and
 * then runs changedHandler through PropertyChange. A parent's GroupCount resizes every child's
 * GroupValues and rebuilds the index list, and UpGroupChildenIndex switches which slot a child
 * reads. Errors go through Prism ErrorsContainer instances, either one per group slot or one
 * shared container, and reach WPF through INotifyDataErrorInfo.
 */
using Prism.Mvvm;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;

using System.Windows;

using BrileLix.Commom.Enums;
using MiveVik.WpfControls.UserControls;

using MiveVik.WpfCommon.Utils.Extensions;

namespace MiveVik.WpfControls.ControlModels
{
    public class DynamicControlItem : BindableBase, INotifyDataErrorInfo
    {
        /// <summary>
        /// One error container per group slot, used by multi-group and input-group types and
        /// created lazily by the ErrorsContainer getter.
        /// </summary>
        private List<ErrorsContainer<string>> errorsContainerList;
        /// <summary>
        /// Shared container for every other type, and the fallback whenever no slot container
        /// applies.
        /// </summary>
        private ErrorsContainer<string> errorsContainer;
        public ErrorsContainer<string> ErrorsContainer
        {
            get
            {
                // The slot list is sized from GroupValues.Count only on first access. An index
                // outside it throws inside this try, and the getter then returns the shared
                // container, as it also does when GroupValues is null or empty.
                try
                {
                    if (ControlType == DynamicControlTypes.MultiGroupBoxes || ControlType == DynamicControlTypes.InputGroupBoxes)
                    {
                        if (GroupValues != null && GroupValues.Count > 0)
                        {
                            if (errorsContainerList == null)
                            {
                                errorsContainerList = new List<ErrorsContainer<string>>();
                                for (int i = 0; i < GroupValues.Count; i++)
                                {
                                    // Each container forwards to this item's ErrorsChanged, so
                                    // bindings hear changes from whichever slot raised them.
                                    ErrorsContainer<string> container = new ErrorsContainer<string>(propName =>
                                    {
                                        ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propName));
                                    });
                                    errorsContainerList.Add(container);
                                }
                            }
                            // Which container validation and bindings see follows
                            // _groupValueIndex, so switching the group index also switches the
                            // error set.
                            return errorsContainerList[_groupValueIndex];
                        }
                    }
                }
                catch (Exception)
                { }
                if (errorsContainer == null)
                {
                    errorsContainer = new ErrorsContainer<string>(propName =>
                    {
                        ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propName));
                    });
                }
                return errorsContainer;
            }
            set
            {
                // Only MultiGroupBoxes replaces a slot; InputGroupBoxes and all other types
                // replace the shared container.
                if (ControlType == DynamicControlTypes.MultiGroupBoxes)
                {
                    errorsContainerList[_groupValueIndex] = value;
                }
                else
                {
                    errorsContainer = value;
                }
            }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Counts errors in every slot as well as the shared container. A bad value in one group
        /// keeps this true while another group is shown, and IsValueValidation fails on it too.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                if (errorsContainer != null && errorsContainer.HasErrors)
                {
                    return true;
                }
                if (errorsContainerList != null)
                {
                    return errorsContainerList.Any(p => p.HasErrors);
                }
                return false;
            }
        }

        private bool isGroupChildInit = false;
        public bool IsGroupChildInit
        {
            // Reports initialised when IsNullOrEmpty holds for GroupControls; otherwise it returns
            // the flag that GroupCount clears while rebuilding and sets again at its end.
            get
            {
                if (GroupControls.IsNullOrEmpty())
                {
                    return true;
                }
                return isGroupChildInit;
            }
            set
            {
                isGroupChildInit = value;
            }
        }

        /// <summary>
        /// Reads only the current container, so unlike HasErrors it returns nothing for errors held
        /// in other group slots.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            return ErrorsContainer.GetErrors(propertyName);
        }

        private string _label = "";

        private string _unit = "";

        private bool _visible = true;

        private bool _isRequired = true;

        private int _groupCount;
        public int GroupCount
        {
            get { return _groupCount; }
            set 
            { 
                // The flag is cleared before the range check, so a count of zero or less leaves it
                // false and keeps the old count and index list.
                IsGroupChildInit = false;
                if (value <= 0)
                {
                    return;
                }
                // The current selection is remembered so it can be restored by key after the list
                // is rebuilt.
                var previousIndex = default(DataSourceItem);
                if (GroupIndex != null)
                {
                    previousIndex = GroupIndex;
                }
                _groupCount = value;
                // Children are resized before the index list is rebuilt, so their GroupValues
                // already hold a slot for every index GroupIndex can select.
                if (GroupControls != null)
                {
                    foreach (var subItem in GroupControls)
                    {
                        subItem.UpGroupChildenCount(_groupCount);
                    }
                }
                List<DataSourceItem> tempGroupIndexs = new List<DataSourceItem>();
                tempGroupIndexs.Clear();
                // For a count of 3 the keys and texts are "1", "2", "3" and the values are "0",
                // "1", "2". The key is one-based and EnumValue is the zero-based slot.
                for (int i = 0; i < _groupCount; i++)
                {
                    tempGroupIndexs.Add(new DataSourceItem 
                    {
                         EnumKey = (i+1).ToString(),
                          EnumValue = i.ToString(),
                           Text = (i+1).ToString(),
                            IsEnable = true
                    });
                }
                ObservableCollection<DataSourceItem> tempGroupIndexList = new ObservableCollection<DataSourceItem>();
                tempGroupIndexs.ForEach(tempGroupIndexList.Add);
                GroupIndexs = tempGroupIndexList;
                // Each assignment below also writes the entry's EnumValue into CurrentValue
                // through the GroupIndex setter.
                if (previousIndex == null)
                {
                    GroupIndex = GroupIndexs.FirstOrDefault();
                }
                else
                {
                    // The selection is kept by key. With a previous key of "3" and a new count of
                    // 2 there is no match, so the first entry is chosen.
                    GroupIndex = GroupIndexs.FirstOrDefault(s => s.EnumKey.Equals(previousIndex.EnumKey));
                    if (GroupIndex == null)
                    {
                        GroupIndex = GroupIndexs.FirstOrDefault();
                    }
                }
                IsGroupChildInit = true;
            }
        }
        private ObservableCollection<DynamicControlItem> _groupControls;
        public ObservableCollection<DynamicControlItem> GroupControls
        {
            get { return _groupControls; }
            set { SetProperty(ref _groupControls, value); }
        }

        public ObservableCollection<DataSourceItem> _groupIndexs;
        public ObservableCollection<DataSourceItem> GroupIndexs
        {
            get { return _groupIndexs; }
            set { SetProperty(ref _groupIndexs, value); }
        }

        public DataSourceItem _groupIndex;
        public DataSourceItem GroupIndex
        {
            get { return _groupIndex; }
            set
            {
                if (value != null)
                {
                    // CurrentValue is set before SetProperty, so its validation and changedHandler
                    // run before this change is announced. A null value leaves CurrentValue
                    // unchanged.
                    CurrentValue = value.EnumValue;
                }
                SetProperty(ref _groupIndex, value);
            }
        }

        private string _deGroupValue;
        public string DeGroupValue
        {
            get { return _deGroupValue; }
            set { SetProperty(ref _deGroupValue, value); }
        }

        /// <summary>
        /// Values of a group child, one per group; the slot at _groupValueIndex mirrors
        /// CurrentValue.
        /// </summary>
        public List<string> GroupValues;
        /// <summary>
        /// Starts at 0 and selects both the GroupValues slot and the slot error container.
        /// </summary>
        private int _groupValueIndex;

        public void UpGroupChildenCount(int count)
        {
            // The list is created even when the count is rejected below, so later readers find it
            // non-null.
            if (GroupValues == null)
            {
                GroupValues = new List<string>();
            }
            if (count <= 0)
            {
                return;
            }
            if (GroupValues.Count == count)
            {
                return;
            }
            // Trims or pads to the count. With 5 values and a count of 3, slots 3 and 4 are
            // removed. With 2 values and a count of 4, two copies of DeGroupValue, or "" when it
            // is null, are appended.
            if (GroupValues.Count > count)
            {
                GroupValues.RemoveRange(count, GroupValues.Count - count);
            }
            else
            {
                for (int i = GroupValues.Count; i < count; i++)
                {
                    GroupValues.Add(DeGroupValue ?? "");
                }
            }
        }
        public void UpGroupChildenIndex(int index)
        {
            if (GroupValues == null)
            {
                GroupValues = new List<string>();
            }
            if (index < 0)
            {
                return;
            }
            // The index is stored before the slot is read, so the CurrentValue setter writes back
            // to and validates against the new slot. An index at or past GroupValues.Count throws
            // from the list after the index is already stored. If the slot equals the current
            // value, the setter returns early and nothing is validated.
            _groupValueIndex = index;
            CurrentValue = GroupValues[_groupValueIndex];
        }

        /// <summary>
        /// Passed to changedHandler and used as an error key by ErrorSet and ErrorClear. This
        /// property, Label, Unit and Description are set without change notification.
        /// </summary>
        private string _dataSourceKey;
        public string DataSourceKey
        {
            get { return _dataSourceKey; }
            set { _dataSourceKey = value; }
        }
        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }

        public string Unit
        {
            get { return _unit; }
            set
            {
                _unit = value;
            }
        }
        public bool Visible
        {
            get { return _visible; }
            set { SetProperty(ref _visible, value); }
        }
        public bool IsRequired
        {
            get { return _isRequired; }
            set { SetProperty(ref _isRequired, value); }
        }


        public string DependentKey { get; set; }
        public string DependentValue { get; set; }

        public string ListDependentKey { get; set; }

        /// <summary>
        /// 受影响的后续参数列表
        /// </summary>
        public List<DynamicControlItem> AffectedParametes { get; set; }


        /// <summary>
        /// Decides which validations run, which error container is used and how DisplayValue
        /// reaches CurrentValue. Changing it raises no notification.
        /// </summary>
        private DynamicControlTypes _controlType = DynamicControlTypes.Edit;

        public DynamicControlTypes ControlType
        {
            get { return _controlType; }
            set
            {
                _controlType = value;
            }
        }
        private string _switchOpenTip = "On";
        public string SwitchOpenTip
        {
            get { return _switchOpenTip; }
            set { _switchOpenTip = value; }
        }

        private string _switchCloseTip = "Off";
        public string SwitchCloseTip
        {
            get { return _switchCloseTip; }
            set { _switchCloseTip = value; }
        }

        private string _errMsg;
        public string ErrMsg
        {
            get { return _errMsg; }
            set
            {
                _errMsg = value;
            }
        }

        /// <summary>
        /// 校验方法，返回false为校验未通过
        /// </summary>
        public DynamicControlValidationHandler checkEventHandler;
        /// <summary>
        /// Passes when no handler is set; otherwise the handler judges CurrentValue and may fill
        /// msg.
        /// </summary>
        public bool PropertyValidationCheck(ref string msg)
        {
            if (checkEventHandler == null)
            {
                return true;
            }
            return checkEventHandler(CurrentValue, ref msg);
        }

        public PropertyChangedHandler changedHandler;
        public void PropertyChange(bool skipPreview = false)
        {
            if (changedHandler != null)
            {
                // The handler returns the accepted value through this ref. If it leaves the empty
                // string untouched, the stored value becomes empty.
                var valid = string.Empty;
                changedHandler(DataSourceKey, CurrentValue, ref valid, _groupValueIndex, skipPreview);
                if (valid != CurrentValue)
                {
                    // Writes the field directly, which skips the CurrentValue setter's validation
                    // and group write-back and avoids calling PropertyChange again.
                    SetProperty(ref _currentValue, valid);
                }
            }
        }

        /// <summary>
        /// Lets outside code raise a change for any property name; without an argument the caller's
        /// member name is used.
        /// </summary>
        public void TriggerPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        public void ErrorSet(string msg)
        {
            // The same message is stored under three keys, so controls bound to DisplayValue,
            // CurrentValue or the data-source key all show it. It goes into the current slot's
            // container.
            ErrorsContainer.SetErrors("DisplayValue", new[] { msg });
            ErrorsContainer.SetErrors("CurrentValue", new[] { msg });
            ErrorsContainer.SetErrors(DataSourceKey, new[] { msg });
        }
        public void ErrorClear()
        {
            // Clears the same three keys; other keys such as Selection keep their errors.
            ErrorsContainer.ClearErrors("DisplayValue");
            ErrorsContainer.ClearErrors("CurrentValue");
            ErrorsContainer.ClearErrors(DataSourceKey);
        }

        private string _checkRegex;
        public string CheckRegex
        {
            get { return _checkRegex; }
            set { _checkRegex = value; }
        }
        private string _currentValue = string.Empty;
        public string CurrentValue
        {
            get { return _currentValue; }
            set
            {
                // An equal value returns before validation, write-back and changedHandler, so
                // re-assigning a value never re-runs them.
                if (value == _currentValue)
                {
                    return;
                }
                var msg = "";
                var valid = value;
                // A failing check stores its message. A failure without a message adds the generic
                // "<Label> Value Is Invalid!" only when no error exists anywhere, so an error left
                // by the change handler is not overwritten.
                if (!IsValueValidation(value, ref msg, ref valid))
                {
                    if (!string.IsNullOrEmpty(msg))
                    {
                        ErrorsContainer.SetErrors("CurrentValue", new[] { msg });

                    }
                    else if(!HasErrors)
                    {
                        ErrorsContainer.SetErrors("CurrentValue", new[] { Label + " Value Is Invalid!" });
                    }
                }
                else if (string.IsNullOrWhiteSpace(value) && IsRequired)
                {
                    // Reached only after validation passes. Types other than Edit and
                    // InputGroupBoxes always pass, so a blank required Text field with Label
                    // "Width" gets "Width Is Required!".
                    ErrorsContainer.SetErrors("CurrentValue", new[] { Label + " Is Required!" });
                }
                else
                {
                    ErrorsContainer.ClearErrors("CurrentValue");
                }
                // The count check skips the write when the item has no slot for the current index.
                // The slot is compared with the incoming value but receives the handler-adjusted
                // one.
                if (GroupValues != null &&
                    GroupValues.Count > _groupValueIndex)
                {
                    if (GroupValues[_groupValueIndex] != value)
                    {
                        GroupValues[_groupValueIndex] = valid;
                    }
                }
                // The handler is called again here with skipPreview false, after the preview call
                // inside IsValueValidation, and may still replace the stored value.
                SetProperty(ref _currentValue, valid);
                PropertyChange();
            }
        }
        private string _displayValue = string.Empty;
        public string DisplayValue
        {
            get { return _displayValue; }
            set
            {
                // No equality check exists here, so every assignment re-validates and re-forwards
                // the value.
                var msg = "";
                var validValue = value;
                if (!IsValueValidation(value, ref msg, ref validValue))
                {
                    if (!string.IsNullOrEmpty(msg))
                    {
                        ErrorsContainer.SetErrors("DisplayValue", new[] { msg });
                    }
                    else
                    {
                        ErrorsContainer.SetErrors("DisplayValue", new[] { Label + " Value Is Invalid!" });
                    }
                }
                else if (string.IsNullOrWhiteSpace(value) && IsRequired)
                {
                    ErrorsContainer.SetErrors("DisplayValue", new[] { Label + " Is Required!" });
                }
                else
                {
                    ErrorsContainer.ClearErrors("DisplayValue");
                }

                // Stores the value as adjusted by changedHandler during validation, not the raw
                // input.
                SetProperty(ref _displayValue, validValue);

                switch (_controlType)
                {
                    case DynamicControlTypes.Edit:
                    case DynamicControlTypes.String:
                    case DynamicControlTypes.Text:
                    case DynamicControlTypes.Password:
                        {
                            CurrentValue = validValue;
                            break;
                        }
                    // The text is taken as a zero-based slot. "1" selects the entry with key "2",
                    // and unknown text selects the first entry, whose EnumValue then overwrites
                    // CurrentValue.
                    case DynamicControlTypes.MultiGroupBoxes:
                        {
                            CurrentValue = validValue;
                            var tempIndex = GroupIndexs.FirstOrDefault(s => s.EnumValue.Equals(validValue));
                            if (tempIndex == null)
                            {
                                tempIndex = GroupIndexs.FirstOrDefault();
                            }
                            GroupIndex = tempIndex;
                            break;
                        }
                    case DynamicControlTypes.Checkbox:
                        {
                            // Ignores the displayed text and joins the keys of the checked
                            // SelectedItems; checked keys A and C give "A | C".
                            CurrentValue = string.Join(" | ", 
                                SelectedItems.Where(b => b.IsChecked== true).Select(s => s.EnumKey));
                            break;
                        }
                    // Other types, such as list selections, get their CurrentValue from Selection
                    // instead.
                    default:
                        {
                            break;
                        }
                }

            }
        }

        private string _description = "";
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        private DataSourceItem _selection;
        public DataSourceItem Selection
        {
            get { return _selection; }
            set
            {
                // Only a visible item reports a missing selection. The message comes from an
                // application resource formatted with Label, and a hidden item has its Selection
                // error cleared.
                if (Visible && value == null)
                {
                    var errorMsg = (string)Application.Current.Resources["UltraSigma_NullError_Msg"];
                    ErrorsContainer.SetErrors("Selection", new[] { string.Format(errorMsg, Label) });
                }
                else
                {
                    ErrorsContainer.ClearErrors("Selection");
                }

                SetProperty(ref _selection, value);

                // A null selection leaves CurrentValue at its previous value.
                if (value != null)
                {
                    CurrentValue = value.EnumValue;
                }
            }
        }


        private ObservableCollection<MulitComboBoxItem> _multipleItemsSource;

        private List<MulitComboBoxItem> _selectedItems = new List<MulitComboBoxItem>();
        public List<MulitComboBoxItem> SelectedItems
        {
            get => _selectedItems;
            set => SetProperty(ref _selectedItems, value);
        }

        private ObservableCollection<DataSourceItem> _singleItemsSource = new ObservableCollection<DataSourceItem>();

        public ObservableCollection<DataSourceItem> SingleItemsSource
        {
            get => _singleItemsSource;
            set => SetProperty(ref _singleItemsSource, value);
        }

        public ObservableCollection<MulitComboBoxItem> MultipleItemsSource
        {
            get
            {
                // The getter recreates the collection after a null assignment, so it never returns
                // null.
                if (_multipleItemsSource == null)
                {
                    _multipleItemsSource = new ObservableCollection<MulitComboBoxItem>();
                }
                return _multipleItemsSource;
            }
            set => SetProperty(ref _multipleItemsSource, value);
        }

        private Regex GetValueRegex()
        {
            var pattern = string.IsNullOrEmpty(CheckRegex) ? "" : CheckRegex;
            return new Regex(pattern);
        }

        private bool IsValueValidation(string value, ref string msg, ref string validValue)
        {
            // Only Edit and InputGroupBoxes are validated; every other type passes with validValue
            // left as the caller's input.
            if (ControlType != DynamicControlTypes.Edit && 
                ControlType != DynamicControlTypes.InputGroupBoxes)
            {
                return true;
            }
            // The error stored for the previous value does not count against this one.
            ErrorsContainer.ClearErrors("CurrentValue");
            // The check handler's message, if any, reaches the caller through msg.
            if (checkEventHandler != null && !checkEventHandler(value, ref msg))
            {
                return false;
            }
            if (changedHandler != null)
            {
                // Called as a preview with skipPreview true. It may rewrite validValue, which both
                // setters then store, and may leave errors that the HasErrors test below catches.
                changedHandler(DataSourceKey, value, ref validValue, _groupValueIndex, true);
            }

            // Fails if the change handler, or an earlier check of another key or group, left an
            // error in the shared container or any group container.
            return !HasErrors;
        }
        /// <summary>
        /// Always returns an empty string, so any display that falls back on ToString shows no text
        /// for this item.
        /// </summary>
        public override string ToString()
        {
            return "";
        }
    }

}
