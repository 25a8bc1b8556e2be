// Stand-in for Prism.Regions of Prism 8 (Prism.Core and Prism.Wpf): the RegionName attached
// property makes a region of a Selector (a TabControl), and RequestNavigate shows the view
// registered for navigation in it, calling INavigationAware on the view and its view model.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using Prism.Common;
using Prism.Ioc;

namespace Prism.Regions
{
    public class NavigationParameters : ParametersBase
    {
    }

    public class NavigationContext
    {
        /// <summary>
        /// Prism's NavigationContext also carries the navigation service and the target Uri; this
        /// stub keeps only the parameters, and never null.
        /// </summary>
        public NavigationContext(NavigationParameters parameters)
        {
            Parameters = parameters ?? new NavigationParameters();
        }

        public NavigationParameters Parameters { get; }
    }

    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);
        bool IsNavigationTarget(NavigationContext navigationContext);
        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public interface IRegion
    {
        string Name { get; }
        IEnumerable<object> Views { get; }
        IEnumerable<object> ActiveViews { get; }
        void Remove(object view);
        void Activate(object view);
        void Deactivate(object view);
    }

    public interface IRegionCollection : IEnumerable<IRegion>
    {
        IRegion this[string regionName] { get; }
        bool ContainsRegionWithName(string regionName);
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
        void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters);
    }

    /// <summary>
    /// The views of a region are the items of its Selector; the selected item is the active view.
    /// </summary>
    internal class Region : IRegion
    {
        private readonly ObservableCollection<object> _views = new ObservableCollection<object>();
        private readonly Selector _host;

        public Region(string name, Selector host)
        {
            Name = name;
            _host = host;
            _host.ItemsSource = _views;
        }

        public string Name { get; }

        public IEnumerable<object> Views => _views;

        public IEnumerable<object> ActiveViews => _host.SelectedItem == null ? new object[0] : new[] { _host.SelectedItem };

        public void Add(object view)
        {
            _views.Add(view);
        }

        public void Remove(object view)
        {
            _views.Remove(view);
        }

        public void Activate(object view)
        {
            _host.SelectedItem = view;
        }

        public void Deactivate(object view)
        {
            if (_host.SelectedItem == view)
            {
                _host.SelectedItem = null;
            }
        }
    }

    internal class RegionCollection : List<IRegion>, IRegionCollection
    {
        /// <summary>
        /// An unknown name makes First throw InvalidOperationException, where Prism's region
        /// collection throws KeyNotFoundException.
        /// </summary>
        public IRegion this[string regionName] => this.First(r => r.Name == regionName);

        public bool ContainsRegionWithName(string regionName)
        {
            return this.Any(r => r.Name == regionName);
        }
    }

    public class RegionManager : IRegionManager
    {
        /// <summary>
        /// Regions made by the attached property and not yet taken by the region manager.
        /// </summary>
        private static readonly List<IRegion> _newRegions = new List<IRegion>();
        private readonly RegionCollection _regions = new RegionCollection();
        private readonly IContainerProvider _container;

        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static void SetRegionName(DependencyObject regionTarget, string regionName)
        {
            regionTarget.SetValue(RegionNameProperty, regionName);
        }

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a Selector becomes a region here; Prism's region adapters also make regions of
            // ContentControl and ItemsControl hosts, which this stub ignores.
            if (d is Selector host && e.NewValue is string name)
            {
                _newRegions.Add(new Region(name, host));
            }
        }

        public RegionManager(IContainerProvider container)
        {
            _container = container;
        }

        public IRegionCollection Regions
        {
            get
            {
                _regions.AddRange(_newRegions);
                _newRegions.Clear();
                return _regions;
            }
        }

        /// <summary>
        /// Reuses a view of the region with the source's type name that every INavigationAware of
        /// it accepts as target, else creates the view registered under source; then activates it.
        /// </summary>
        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters)
        {
            var region = (Region)Regions[regionName];
            var context = new NavigationContext(navigationParameters);
            var view = region.Views.FirstOrDefault(v => v.GetType().Name == source &&
                NavigationAwares(v).All(n => n.IsNavigationTarget(context)));
            if (view == null)
            {
                view = _container.Resolve(typeof(object), source);
                region.Add(view);
            }
            // Prism first asks views and view models that implement IConfirmNavigationRequest
            // whether to leave, and removes deactivated views that are not kept alive; this stub
            // does neither.
            foreach (var active in region.ActiveViews.ToList())
            {
                NavigationAwares(active).ForEach(n => n.OnNavigatedFrom(context));
            }
            region.Activate(view);
            NavigationAwares(view).ForEach(n => n.OnNavigatedTo(context));
        }

        private static List<INavigationAware> NavigationAwares(object view)
        {
            var awares = new List<INavigationAware>();
            if (view is INavigationAware navigationAware)
            {
                awares.Add(navigationAware);
            }
            if (view is FrameworkElement element && element.DataContext is INavigationAware viewModel)
            {
                awares.Add(viewModel);
            }
            return awares;
        }
    }
}
