// Stand-in for Prism.Unity's container adapter (Prism is not served here): hands Prism's registry
// and provider calls on to the served Unity container.
using System;
using Prism.Ioc;
using Unity;
using Unity.Lifetime;

namespace Prism.Unity
{
    public class UnityContainerExtension : IContainerRegistry, IContainerProvider
    {
        public UnityContainerExtension(IUnityContainer container)
        {
            Instance = container;
        }

        public IUnityContainer Instance { get; }

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            Instance.RegisterType(from, to, new ContainerControlledLifetimeManager());
            return this;
        }

        public IContainerRegistry Register(Type from, Type to)
        {
            Instance.RegisterType(from, to);
            return this;
        }

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            Instance.RegisterInstance(type, instance);
            return this;
        }

        public object Resolve(Type type) => Instance.Resolve(type);
    }

    public static class PrismIocExtensions
    {
        public static IUnityContainer GetContainer(this IContainerRegistry registry)
            => ((UnityContainerExtension)registry).Instance;

        public static IUnityContainer GetContainer(this IContainerProvider provider)
            => ((UnityContainerExtension)provider).Instance;
    }

    public static class UnityContainerHelper
    {
        /// <summary>Resolves T when it is registered, else returns default.</summary>
        public static T TryResolve<T>(this IUnityContainer container)
        {
            return container.IsRegistered(typeof(T)) ? container.Resolve<T>() : default;
        }
    }
}
