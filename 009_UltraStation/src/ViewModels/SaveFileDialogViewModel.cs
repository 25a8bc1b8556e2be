namespace UltraStation.ViewModels
{
    /// <summary>
    /// "SaveFileDialog": asks whether to save a page; OK saves, No discards, Cancel keeps it open.
    /// </summary>
    public class SaveFileDialogViewModel : ConfirmDialogViewModel
    {
    }
}
