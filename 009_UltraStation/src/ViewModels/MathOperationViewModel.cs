using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace UltraStation.ViewModels
{
    /// <summary>
    /// View model of the "MathOperation" dialog: MathTitle names the operation; the dialog service
    /// opens the dialog that makes the second wave.
    /// </summary>
    public class MathOperationViewModel : BindableBase
    {
        private readonly IDialogService _dialogService;

        private string _mathTitle;
        public string MathTitle
        {
            get { return _mathTitle; }
            set { SetProperty(ref _mathTitle, value); }
        }

        public MathOperationViewModel(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }
    }
}
