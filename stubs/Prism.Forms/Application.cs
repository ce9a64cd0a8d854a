// Stand-in for Prism.Forms (Prism, Prism.Ioc): the application base and the container registry, written from CalvoLia's callers.
using System;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    /// <summary>
    /// Builds the container, lets the platform and the app register their types, then calls
    /// OnInitialized with a navigation service ready.
    /// </summary>
    public abstract class PrismApplicationBase : Application
    {
        internal static IContainerRegistry Contenedor;

        public INavigationService NavigationService { get; }

        protected PrismApplicationBase(IPlatformInitializer platformInitializer)
        {
            Contenedor = CreateContainerExtension();
            NavigationService = new PageNavigationService(Contenedor, null);
            platformInitializer?.RegisterTypes(Contenedor);
            RegisterTypes(Contenedor);
            OnInitialized();
        }

        protected abstract IContainerRegistry CreateContainerExtension();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        void Register(Type from, Type to, string name);

        object Resolve(Type type, string name);

        /// <summary>Builds the type, handing it the navigation service given.</summary>
        object Resolve(Type type, INavigationService navigationService);
    }

    public static class ContainerRegistryExtensions
    {
        public static void RegisterForNavigation<TView>(this IContainerRegistry containerRegistry) where TView : Page
            => containerRegistry.Register(typeof(object), typeof(TView), typeof(TView).Name);

        public static void RegisterForNavigation<TView, TViewModel>(this IContainerRegistry containerRegistry) where TView : Page
        {
            ViewModelLocator.Registrados[typeof(TView)] = typeof(TViewModel);
            containerRegistry.RegisterForNavigation<TView>();
        }
    }
}
