/*
 * Asks whether to write a header and returns the choice to the caller only when the user confirms.
 */
using Prism.Services.Dialogs;
using UltraStation.ViewModels.Base;

namespace UltraStation.ViewModels
{
    /// <summary>
    /// "SaveHeaderCheck": whether the file gets its header. OK answers with "IsSaveHeader".
    /// </summary>
    public class SaveHeaderCheckViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Starts true, so the header is kept unless the user clears it.
        /// </summary>
        private bool _isSaveHeader = true;
        public bool IsSaveHeader
        {
            get { return _isSaveHeader; }
            set { SetProperty(ref _isSaveHeader, value); }
        }

        protected override void Close(ButtonResult result)
        {
            // Any result other than OK closes with no parameters, so callers can read IsSaveHeader
            // only on OK.
            if (result != ButtonResult.OK)
            {
                base.Close(result);
                return;
            }
            DialogParameters param = new DialogParameters();
            param.Add("IsSaveHeader", IsSaveHeader);
            Close(new DialogResult(result, param));
        }
    }
}
