// Stand-in for Prism.Unity.Forms: PrismApplication with its container on the Unity package.
using System;
using Prism.Ioc;
using Prism.Navigation;
using Unity;
using Unity.Resolution;

namespace Prism.Unity
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication(IPlatformInitializer platformInitializer = null) : base(platformInitializer) { }

        protected override IContainerRegistry CreateContainerExtension() => new UnityContainerExtension();
    }

    class UnityContainerExtension : IContainerRegistry
    {
        readonly IUnityContainer _contenedor = new UnityContainer();

        public void Register(Type from, Type to, string name) => _contenedor.RegisterType(from, to, name);

        public object Resolve(Type type, string name) => _contenedor.Resolve(type, name);

        public object Resolve(Type type, INavigationService navigationService)
            => _contenedor.Resolve(type, new DependencyOverride<INavigationService>(navigationService));
    }
}
