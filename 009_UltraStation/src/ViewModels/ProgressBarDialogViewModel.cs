/*
 * Shows a busy dialog whose Title and Cancel visibility come from the opening parameters, and
 * closes it when a ProgressCloseEvent arrives. The handler is subscribed only after the parameters
 * are read and is removed again in OnDialogClosed, so the subscription lasts exactly as long as
 * the dialog is open.
 */
using Prism.Events;
using Prism.Services.Dialogs;
using UltraStation.Events;
using UltraStation.ViewModels.Base;

namespace UltraStation.ViewModels
{
    /// <summary>
    /// "ProgressBarDialog": a busy bar under "Title" until ProgressCloseEvent says "FINISH" (OK) or
    /// "ABORT" (Abort); with "IsShowCancel" its Cancel button answers Cancel.
    /// </summary>
    public class ProgressBarDialogViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Shared aggregator; the same ProgressCloseEvent instance is used for both subscribing and
        /// unsubscribing.
        /// </summary>
        private readonly IEventAggregator _eventAgr;

        private bool _isShowCancel;
        public bool IsShowCancel
        {
            get { return _isShowCancel; }
            set { SetProperty(ref _isShowCancel, value); }
        }

        public ProgressBarDialogViewModel(IEventAggregator eventAgr)
        {
            _eventAgr = eventAgr;
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            Title = parameters.GetValue<string>("Title");
            IsShowCancel = parameters.GetValue<bool>("IsShowCancel");
            _eventAgr.GetEvent<ProgressCloseEvent>().Subscribe(ProgressCloseHandler);
        }

        /// <summary>
        /// Only the exact strings FINISH and ABORT close the dialog; any other state, including
        /// null, leaves it open.
        /// </summary>
        private void ProgressCloseHandler(string state)
        {
            if (state == "FINISH")
            {
                Close(ButtonResult.OK);
            }
            else if (state == "ABORT")
            {
                Close(ButtonResult.Abort);
            }
        }

        public override void OnDialogClosed()
        {
            // Removes the handler OnDialogOpened added, so events published after closing no
            // longer call Close on this dialog.
            _eventAgr.GetEvent<ProgressCloseEvent>().Unsubscribe(ProgressCloseHandler);
        }
    }
}
