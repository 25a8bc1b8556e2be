// Stand-in for Prism.Unity of Prism 8 (Prism.Unity.Wpf): PrismApplication, whose container is the
// real Unity container.
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using Unity;

namespace Prism.Unity
{
    internal class UnityContainerExtension : IContainerRegistry, IContainerProvider
    {
        public readonly IUnityContainer Instance = new UnityContainer();

        public void Register(Type from, Type to, string name)
        {
            Instance.RegisterType(from, to, name);
        }

        public object Resolve(Type type, string name = null)
        {
            return Instance.Resolve(type, name);
        }
    }

    /// <summary>
    /// On startup registers the event aggregator, dialog service and region manager as
    /// singletons, lets the application register its types, then creates and shows the shell.
    /// </summary>
    public abstract class PrismApplication : Application
    {
        private readonly UnityContainerExtension _container = new UnityContainerExtension();

        public IContainerProvider Container => _container;

        protected abstract Window CreateShell();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            _container.Instance.RegisterInstance<IContainerProvider>(_container);
            _container.Instance.RegisterSingleton<IEventAggregator, EventAggregator>();
            _container.Instance.RegisterSingleton<IDialogService, DialogService>();
            _container.Instance.RegisterSingleton<IRegionManager, RegionManager>();
            ViewModelLocator.ViewModelFactory = type => _container.Resolve(type);
            RegisterTypes(_container);
            MainWindow = CreateShell();
            MainWindow.Show();
        }
    }
}
