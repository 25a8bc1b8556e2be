/*
 * Starts the program through Prism. OnStartup prepares language, theme and images from the saved
 * settings, then calls IDataSendFactory.IRegist before base.OnStartup, which runs RegisterTypes
 * and then CreateShell. RegisterTypes binds one navigation view and each dialog view to its view
 * model under a string name that callers pass to the dialog service. CreateShell has the container
 * build MainWnd.
 */
using Prism.Ioc;
using Prism.Unity;
using System.Windows;
using UltraStation.DataModels;
using UltraStation.Services;
using UltraStation.ViewModels;
using UltraStation.Views;
using UltraStation.Views.Dialogs;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace UltraStation
{
    /// <summary>
    /// The program: applies the saved language and theme, registers the instrument senders, the
    /// wave page and the dialogs, and shows MainWnd. NLog reads NLog.config beside the program.
    /// </summary>
    public partial class App : PrismApplication
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Resources come first: the shell's view model reads strings and icons when created.
            LanguageService.GetInstance().LanguageInit(AppSettings.Default.Language_Type);
            // Both theme calls read the same saved Themes_type, so styles and images come from one
            // theme.
            ThemeService.GetInstance().ThemesInit(AppSettings.Default.Themes_type);
            ThemeService.GetInstance().ImageInit(AppSettings.Default.Themes_type);
            // Called before base.OnStartup, so it has run before Prism registers types and creates
            // the shell.
            IDataSendFactory.IRegist();
            // Prism's startup inside this call runs RegisterTypes and then CreateShell, so
            // anything the shell's view model reads when created must be set up above this line.
            base.OnStartup(e);
        }

        protected override Window CreateShell()
        {
            // The container builds MainWnd and injects its constructor dependencies; Prism shows
            // the returned window.
            return Container.Resolve<MainWnd>();
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The key string is what navigation requests use to find OxyWaveItem.
            containerRegistry.RegisterForNavigation<OxyWaveItem>("OxyWaveItem");
            // Each name must match the string given to the dialog service; for example,
            // MathOperationViewModel opens "StandardWave" by that name, and a name not registered
            // here cannot be shown.
            containerRegistry.RegisterDialog<AlertDialog, AlertDialogViewModel>("AlertDialog");
            containerRegistry.RegisterDialog<ConfirmDialog, ConfirmDialogViewModel>("ConfirmDialog");
            containerRegistry.RegisterDialog<SaveFileDialog, SaveFileDialogViewModel>("SaveFileDialog");
            containerRegistry.RegisterDialog<SaveHeaderCheck, SaveHeaderCheckViewModel>("SaveHeaderCheck");
            containerRegistry.RegisterDialog<LoadingDialog, LoadingDialogViewModel>("LoadingDialog");
            containerRegistry.RegisterDialog<ProgressBarDialog, ProgressBarDialogViewModel>("ProgressBarDialog");
            containerRegistry.RegisterDialog<AboutView, AboutViewModel>("AboutView");
            containerRegistry.RegisterDialog<AddInstruments, AddInstrumentsViewModel>("AddInstruments");
            containerRegistry.RegisterDialog<Settings, SettingsViewModel>("Settings");
            containerRegistry.RegisterDialog<MathOperation, MathOperationViewModel>("MathOperation");
            containerRegistry.RegisterDialog<FormulaEditor, FormulaEditorViewModel>("FormulaEditor");
            containerRegistry.RegisterDialog<StandardWave, StandardWaveViewModel>("StandardWave");
            containerRegistry.RegisterDialog<WaveformDelivery, WaveformDeliveryViewModel>("WaveformDelivery");
        }
    }
}
