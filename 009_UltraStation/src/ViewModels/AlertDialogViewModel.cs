using Prism.Services.Dialogs;
using UltraStation.ViewModels.Base;

namespace UltraStation.ViewModels
{
    /// <summary>
    /// "AlertDialog": a message with OK. The caller fills an instance and passes it as "viewModel".
    /// </summary>
    public class AlertDialogViewModel : DialogViewModelBase
    {
        private string _alertMsg;
        public string AlertMsg
        {
            get { return _alertMsg; }
            set { SetProperty(ref _alertMsg, value); }
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            if (parameters.TryGetValue("viewModel", out AlertDialogViewModel model) && model != null)
            {
                Title = model.Title;
                AlertMsg = model.AlertMsg;
            }
        }
    }
}
