using Prism.Services.Dialogs;
using UltraStation.ViewModels.Base;

namespace UltraStation.ViewModels
{
    /// <summary>
    /// "ConfirmDialog": a question answered OK or Cancel. The caller fills an instance and passes
    /// it as "viewModel".
    /// </summary>
    public class ConfirmDialogViewModel : DialogViewModelBase
    {
        private string _confirmMsg;
        public string ConfirmMsg
        {
            get { return _confirmMsg; }
            set { SetProperty(ref _confirmMsg, value); }
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            if (parameters.TryGetValue("viewModel", out ConfirmDialogViewModel model) && model != null)
            {
                Title = model.Title;
                ConfirmMsg = model.ConfirmMsg;
            }
        }
    }
}
