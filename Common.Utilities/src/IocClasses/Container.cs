using Common.Utilities.IocClasses;

namespace Common.Utilities.Ioc
{
    /// <summary>
    /// Static face of the container: each member hands the call to the IIocContainer that
    /// Instance holds (see DependencyGraph.cs for its creation and the assembly scan).
    /// </summary>
    internal static partial class Container
    {
        public static void Bind<T, TImpl>(IocBindingType bindingType, string identifier) where TImpl : T
        {
            Instance.Bind<T, TImpl>(bindingType, identifier);
        }

        public static void Bind<T, TImpl>(IocBindingType bindingType) where TImpl : T
        {
            Instance.Bind<T, TImpl>(bindingType);
        }

        public static void Bind<T, TImpl>(string identifier) where TImpl : T
        {
            Instance.Bind<T, TImpl>(identifier);
        }

        public static void Bind<T, TImpl>() where TImpl : T
        {
            Instance.Bind<T, TImpl>();
        }

        public static void BindDirect<T>(T obj, string identifier)
        {
            Instance.BindDirect(obj, identifier);
        }

        public static T Get<T>(string identifier = null)
        {
            return Instance.Get<T>(identifier);
        }

        /// <summary>
        /// The identifier stays optional so that Get&lt;T&gt;(null) still picks the overload above.
        /// </summary>
        public static T Get<T>(IConstructorParameters parameters, string identifier = null)
        {
            return Instance.Get<T>(parameters, identifier);
        }

        public static bool IsBound<T>()
        {
            return Instance.IsBound<T>();
        }

        public static bool IsNotBound<T>()
        {
            return Instance.IsNotBound<T>();
        }

        public static bool IsBoundByName<T>(string identifier)
        {
            return Instance.IsBoundByName<T>(identifier);
        }

        public static bool IsNotBoundByName<T>(string identifier)
        {
            return Instance.IsNotBoundByName<T>(identifier);
        }
    }
}
