// Stand-in for Prism.Mvvm of Prism 8 (Prism.Core and Prism.Wpf): BindableBase, ErrorsContainer<T>
// and ViewModelLocator, with the members UltraStation calls.
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Unity")]

namespace Prism.Mvvm
{
    /// <summary>
    /// Base of bindable models: raises PropertyChanged when a property gets a new value.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }
    }

    /// <summary>
    /// Validation messages per property name; tells the owner through the given action when the
    /// messages of a property change.
    /// </summary>
    public class ErrorsContainer<T>
    {
        private readonly Dictionary<string, List<T>> _errors = new Dictionary<string, List<T>>();
        private readonly Action<string> _raiseErrorsChanged;

        public ErrorsContainer(Action<string> raiseErrorsChanged)
        {
            _raiseErrorsChanged = raiseErrorsChanged;
        }

        public bool HasErrors => _errors.Count > 0;

        public IEnumerable<T> GetErrors(string propertyName)
        {
            return _errors.TryGetValue(propertyName ?? string.Empty, out var errors) ? errors : new List<T>();
        }

        public void ClearErrors(string propertyName)
        {
            SetErrors(propertyName, new List<T>());
        }

        public void SetErrors(string propertyName, IEnumerable<T> newValidationResults)
        {
            var key = propertyName ?? string.Empty;
            var errors = newValidationResults?.ToList() ?? new List<T>();
            var hadErrors = _errors.Remove(key);
            if (errors.Count > 0)
            {
                _errors[key] = errors;
            }
            if (hadErrors || errors.Count > 0)
            {
                _raiseErrorsChanged(key);
            }
        }
    }

    /// <summary>
    /// AutoWireViewModel gives a view its view model: the one registered for the view type, else
    /// by name, Xxx.Views.MainWnd getting Xxx.ViewModels.MainWndViewModel.
    /// </summary>
    public static class ViewModelLocator
    {
        private static readonly Dictionary<Type, Type> _viewModelTypes = new Dictionary<Type, Type>();

        /// <summary>
        /// Creates view models; the application points it at its container.
        /// </summary>
        internal static Func<Type, object> ViewModelFactory;

        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), new PropertyMetadata(false, OnAutoWireViewModelChanged));

        public static void SetAutoWireViewModel(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoWireViewModelProperty, value);
        }

        internal static void Register(Type viewType, Type viewModelType)
        {
            _viewModelTypes[viewType] = viewModelType;
        }

        internal static Type GetViewModelType(Type viewType)
        {
            if (_viewModelTypes.TryGetValue(viewType, out var viewModelType))
            {
                return viewModelType;
            }
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            return viewType.Assembly.GetType(name + (name.EndsWith("View") ? "Model" : "ViewModel"));
        }

        private static void OnAutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue && d is FrameworkElement view && GetViewModelType(view.GetType()) is Type viewModelType)
            {
                view.DataContext = ViewModelFactory(viewModelType);
            }
        }
    }
}
