/*
 * Backs a Prism dialog that shows the application version and opens a bundled PDF from the
 * application's base directory. The version text is built once in the constructor. The close
 * command raises RequestClose with a Cancel result, which is how the dialog service learns to
 * close the window.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using System.Diagnostics;
using System.Windows;

namespace UltraStation.ViewModels
{
    public class AboutViewModel : BindableBase, IDialogAware
    {
        private string _appVersion;
        public string AppVersion
        {
            get { return _appVersion; }
            set { SetProperty(ref _appVersion, value); }
        }
        
        public AboutViewModel()
        {
            // The resource "About_Version" is used as a composite format string whose {0} receives
            // the version literal; if the key is missing the cast yields null and String.Format
            // throws.
            string AboutVersionString = (String)Application.Current.Resources["About_Version"];
            AppVersion = String.Format(AboutVersionString, "00.02.01.00.03");
        }

        public string Title => string.Empty;

        public event Action<IDialogResult> RequestClose;

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
        }


        private DelegateCommand _closeCommand;
        /// <summary>
        /// Created lazily on first read and then reused, so bindings always see the same command
        /// instance.
        /// </summary>
        public DelegateCommand CloseCommand => _closeCommand ?? (_closeCommand = new DelegateCommand(ExecuteCloseCommand));
        private void ExecuteCloseCommand()
        {
            RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
        }

        
        private DelegateCommand _hyperlinkClickCommand;
        public DelegateCommand HyperlinkClickCommand => _hyperlinkClickCommand ?? (_hyperlinkClickCommand = new DelegateCommand(ExecuteHyperlinkClickCommand));
        private void ExecuteHyperlinkClickCommand()
        {
            string PDFFilePath = AppDomain.CurrentDomain.BaseDirectory;
            PDFFilePath += "EULA\\VENDOR SOFTWARE EULA.pdf";

            try
            {
                // The path is handed to explorer, which opens the file with whatever program the
                // system associates with it; any exception from starting the process is caught and
                // the dialog stays open.
                Process.Start("explorer", PDFFilePath);
            }
            catch (Exception)
            {
            }
        }
    }

}
