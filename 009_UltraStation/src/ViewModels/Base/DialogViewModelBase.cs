/*
 * Shared base of the dialog view models: the dialog host listens to RequestClose, so every close,
 * from CloseCommand or a subclass, ends in Close(IDialogResult). Subclasses override
 * Close(ButtonResult) to attach parameters or stay open, and OnDialogOpened to read what the
 * caller passed.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace UltraStation.ViewModels.Base
{
    /// <summary>
    /// Base of the small dialogs: a title, and CloseCommand, which closes with the button named by
    /// its parameter ("OK", "No", "Cancel").
    /// </summary>
    public class DialogViewModelBase : BindableBase, IDialogAware
    {
        private string _title = string.Empty;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public event Action<IDialogResult> RequestClose;

        private DelegateCommand<string> _closeCommand;
        /// <summary>
        /// Enum.Parse throws for null or for a parameter that is not a ButtonResult name.
        /// </summary>
        public DelegateCommand<string> CloseCommand => _closeCommand ?? (_closeCommand = new DelegateCommand<string>(button => Close(Enum.Parse<ButtonResult>(button))));

        protected virtual void Close(ButtonResult result)
        {
            Close(new DialogResult(result));
        }

        protected void Close(IDialogResult result)
        {
            RequestClose?.Invoke(result);
        }

        public virtual bool CanCloseDialog()
        {
            return true;
        }

        public virtual void OnDialogClosed()
        {
        }

        public virtual void OnDialogOpened(IDialogParameters parameters)
        {
        }
    }
}
