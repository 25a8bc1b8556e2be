/*
 * Loading indicator driven through the event aggregator: opening it publishes LoadingOpendedEvent,
 * and LoadingCloseEvent closes it with ButtonResult.None.
 */
using Prism.Events;
using Prism.Services.Dialogs;
using UltraStation.Events;
using UltraStation.ViewModels.Base;

namespace UltraStation.ViewModels
{
    /// <summary>
    /// "LoadingDialog", shown without blocking: it announces itself with LoadingOpendedEvent and,
    /// given "IsAutoClose", closes when LoadingCloseEvent arrives.
    /// </summary>
    public class LoadingDialogViewModel : DialogViewModelBase
    {
        private readonly IEventAggregator _eventAgr;

        public LoadingDialogViewModel(IEventAggregator eventAgr)
        {
            _eventAgr = eventAgr;
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            if (parameters.TryGetValue("IsAutoClose", out bool isAutoClose) && isAutoClose)
            {
                _eventAgr.GetEvent<LoadingCloseEvent>().Subscribe(LoadingCloseHandler);
            }
            // Published after subscribing, so a close sent in answer to this announcement is not
            // missed.
            _eventAgr.GetEvent<LoadingOpendedEvent>().Publish("");
        }

        private void LoadingCloseHandler(string obj)
        {
            Close(ButtonResult.None);
        }

        public override void OnDialogClosed()
        {
            // Unsubscribing a handler that never subscribed changes nothing, so this also serves
            // dialogs opened without IsAutoClose.
            _eventAgr.GetEvent<LoadingCloseEvent>().Unsubscribe(LoadingCloseHandler);
        }
    }
}
