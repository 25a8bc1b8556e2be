/*
 * Base for Prism view models: holds the dialog service and event aggregator, tracks the theme
 * type, and drives a loading dialog. ShowLoading opens the dialog and clears a static signal
 * shared by all instances; the dialog's opened event, subscribed per instance at construction,
 * sets it again, and CloseLoading publishes a close event.
 */
using NLog;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using System.Threading;
using System.Threading.Tasks;
using UltraStation.Events;
using UltraStation.Properties;

namespace UltraStation.ViewModels.Base
{
    public class ViewModelBase : BindableBase
    {
        protected IDialogService _dialogService;
        protected readonly IEventAggregator _eventAgr;
        public static bool _isLoadingObj = false;
        private static AutoResetEvent LoadingShowEvent = new(true);
        private readonly NLog.ILogger _logger = LogManager.GetCurrentClassLogger();

        private string _curThemesType = AppSettings.Default.Themes_type;
        public string CurThemesType
        {
            get { return _curThemesType; }
            set { SetProperty(ref _curThemesType, value); }
        }
        public string OriThemesType
        {
            get {
                // Gives the opposite theme: "black" yields "white", and any other value, null
                // included, yields "black".
                if ("black".Equals(_curThemesType)) return "white"; return "black";
            }
        }
        public ViewModelBase(IDialogService dialogService, IEventAggregator eventAgr)
        {
            _dialogService = dialogService;
            _eventAgr = eventAgr;
            BaseEventInit();
        }
        private void BaseEventInit()
        {
            // With no aggregator nothing is subscribed; the Contains check keeps this instance's
            // handler from being subscribed twice.
            if (_eventAgr != null && !_eventAgr.GetEvent<LoadingOpendedEvent>().Contains(LoadingOpendedHandler))
            {
                _eventAgr.GetEvent<LoadingOpendedEvent>().Subscribe(LoadingOpendedHandler);
            }
        }
        private void LoadingOpendedHandler(Object obj)
        {
            try
            {
                LoadingShowEvent.Set();
            }
            catch(Exception)
            {
                // If signalling fails, the dialog is closed rather than left open.
                CloseLoading();
            }

        }
        public async Task ShowLoading()
        {
            try
            {
                // Dispatcher.Invoke blocks the pool thread until the UI work finishes, so the
                // await completes only after the dialog has been shown; failures are logged, not
                // rethrown.
                await Task.Run(() =>
                {
                    App.Current.Dispatcher.Invoke(() =>
                    {
                        LoadingShowEvent.Reset();
                        DialogParameters param = new DialogParameters();
                        param.Add("IsAutoClose", true);
                        _dialogService.Show("LoadingDialog", param, null);
                        _isLoadingObj = true;
                    });


                });
            }
            catch (Exception e)
            {
                _logger.Error(e, "ShowLoading Exception: " + e.Message);
            }
        }
        public void  CloseLoading()
        {
            try
            {
                // Invoke runs the publish on the UI thread, or inline when already there; a null
                // aggregator ends in the logged exception.
                App.Current.Dispatcher.Invoke(() =>
                {
                    _eventAgr.GetEvent<LoadingCloseEvent>().Publish("");
                });
            }
            catch(Exception e) 
            {
                _logger.Error(e, "CloseLoading Exception: " + e.Message);
            }

        }

        public virtual void ReloadLanguageSource()
        { 
               
        }
        public virtual void ReloadThemeColorSource()
        {
            CurThemesType = AppSettings.Default.Themes_type;
        }
        public virtual void ReloadThemeImageSource()
        {
        }

    }
}
