// Stand-in for Prism.Services.Dialogs of Prism 8 (Prism.Core and Prism.Wpf): a dialog service that
// shows the view registered under a name, with its IDialogAware view model, in a WPF Window, and
// hands the result to a callback when the window closes.
using System.Windows;
using Prism.Common;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Services.Dialogs
{
    /// <summary>
    /// Prism's ButtonResult also has Retry, Ignore and Yes, and gives No another number; this stub
    /// holds only these five values.
    /// </summary>
    public enum ButtonResult
    {
        None,
        OK,
        Cancel,
        Abort,
        No
    }

    public interface IDialogParameters
    {
        void Add(string key, object value);
        bool ContainsKey(string key);
        T GetValue<T>(string key);
        bool TryGetValue<T>(string key, out T value);
    }

    public class DialogParameters : ParametersBase, IDialogParameters
    {
    }

    public interface IDialogResult
    {
        ButtonResult Result { get; }
        IDialogParameters Parameters { get; }
    }

    public class DialogResult : IDialogResult
    {
        public DialogResult(ButtonResult result) : this(result, new DialogParameters())
        {
        }

        public DialogResult(ButtonResult result, IDialogParameters parameters)
        {
            Result = result;
            Parameters = parameters;
        }

        public ButtonResult Result { get; }
        public IDialogParameters Parameters { get; }
    }

    public interface IDialogAware
    {
        string Title { get; }
        event Action<IDialogResult> RequestClose;
        bool CanCloseDialog();
        void OnDialogClosed();
        void OnDialogOpened(IDialogParameters parameters);
    }

    public interface IDialogService
    {
        void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback);
        void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
    }

    public class DialogService : IDialogService
    {
        private readonly IContainerProvider _container;

        public DialogService(IContainerProvider container)
        {
            _container = container;
        }

        public void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            ShowWindow(name, parameters, callback, false);
        }

        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            ShowWindow(name, parameters, callback, true);
        }

        private void ShowWindow(string name, IDialogParameters parameters, Action<IDialogResult> callback, bool modal)
        {
            var view = (FrameworkElement)_container.Resolve(typeof(object), name);
            if (view.DataContext == null)
            {
                view.DataContext = _container.Resolve(ViewModelLocator.GetViewModelType(view.GetType()));
            }
            var viewModel = (IDialogAware)view.DataContext;
            // Prism builds the dialog in an IDialogWindow resolved from its container, which an
            // application may replace with its own window; this stub always uses a plain Window
            // with these fixed settings.
            var window = new Window
            {
                Content = view,
                DataContext = viewModel,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
            };
            window.SetBinding(Window.TitleProperty, nameof(IDialogAware.Title));

            // A close asked by the view model keeps its result; closing the window otherwise
            // gives ButtonResult.None.
            IDialogResult result = new DialogResult(ButtonResult.None);
            Action<IDialogResult> requestClose = r =>
            {
                result = r;
                window.Close();
            };
            viewModel.RequestClose += requestClose;
            window.Closing += (s, e) => e.Cancel = !viewModel.CanCloseDialog();
            window.Closed += (s, e) =>
            {
                viewModel.RequestClose -= requestClose;
                viewModel.OnDialogClosed();
                callback?.Invoke(result);
            };
            viewModel.OnDialogOpened(parameters);
            if (modal)
            {
                window.ShowDialog();
            }
            else
            {
                window.Show();
            }
        }
    }
}
