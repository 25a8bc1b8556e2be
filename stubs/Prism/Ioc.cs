// Stand-in for Prism.Ioc of Prism 8 (Prism.Core and Prism.Wpf): the container interfaces and the
// registration of dialogs and navigation views by name.
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        void Register(Type from, Type to, string name);
    }

    public interface IContainerProvider
    {
        object Resolve(Type type, string name = null);
    }

    public static class ContainerExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider)
        {
            return (T)provider.Resolve(typeof(T));
        }

        /// <summary>
        /// The dialog service creates TView under name and gives it a TViewModel.
        /// </summary>
        public static void RegisterDialog<TView, TViewModel>(this IContainerRegistry registry, string name = null) where TViewModel : IDialogAware
        {
            registry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);
            ViewModelLocator.Register(typeof(TView), typeof(TViewModel));
        }

        public static void RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null)
        {
            registry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);
        }
    }
}
