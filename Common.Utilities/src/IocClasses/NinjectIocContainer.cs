/*
 * Bindings live in one map from requested type to identifier to Binding, and every Bind and
 * BindDirect overload ends in AddBinding. A Get runs Resolve, which finds a binding or else builds
 * an unbound concrete class. Activate then decides by lifetime whether to reuse an object or build
 * one. Create picks a constructor and fills each parameter through Fill, which calls Resolve again
 * for dependencies. The map is locked on every access, singleton creation is locked per binding,
 * and Dispose empties the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Common.Utilities.IocClasses
{
    /// <summary>
    /// The container behind Ioc. It resolves the way the Ninject kernel did: the constructor
    /// marked [Ninject.Inject], else the one the container can fill best; constructor arguments
    /// matched by parameter name; other parameters resolved from the bindings; unbound concrete
    /// classes created on request (self-binding).
    /// </summary>
    internal class NinjectIocContainer : IIocContainer
    {
        /// <summary>
        /// One binding of a type, kept under its identifier (string.Empty when it has none).
        /// </summary>
        private class Binding
        {
            /// <summary>
            /// The class that Create builds; for a BindDirect binding it is the bound type T
            /// itself.
            /// </summary>
            public Type Implementation;
            public IocBindingType BindingType;
            /// <summary>
            /// The cached singleton, or the object given to BindDirect; while it is null, the next
            /// Activate of a Singleton binding creates one.
            /// </summary>
            public object Instance;
            /// <summary>
            /// Marks an object the caller owns, which Dispose leaves alone.
            /// </summary>
            public bool Direct;
            /// <summary>
            /// Set only for Thread bindings; each thread sees its own Value, which starts as null.
            /// </summary>
            public ThreadLocal<object> ThreadInstance;
        }

        /// <summary>
        /// The outer key is the requested type and the inner key is the identifier, with
        /// string.Empty for unnamed bindings; every read and write locks this dictionary.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<string, Binding>> _bindings = new Dictionary<Type, Dictionary<string, Binding>>();

        /// <summary>
        /// Called on every binding and resolution; NinjectIocContainerWithLog writes it out.
        /// </summary>
        protected virtual void Log(string message)
        {
        }

        #region Binding
        public void Bind<T, TImpl>(IocBindingType bindingType, string identifier) where TImpl : T
        {
            // Only the implementation type is recorded; nothing is constructed until a Get.
            AddBinding(typeof(T), identifier, new Binding { Implementation = typeof(TImpl), BindingType = bindingType });
        }

        public void Bind<T, TImpl>(IocBindingType bindingType) where TImpl : T
        {
            Bind<T, TImpl>(bindingType, null);
        }

        public void Bind<T, TImpl>(string identifier) where TImpl : T
        {
            Bind<T, TImpl>(IocBindingType.Transient, identifier);
        }

        public void Bind<T, TImpl>() where TImpl : T
        {
            // Without arguments, a binding is unnamed and Transient, so each Get makes a new
            // object.
            Bind<T, TImpl>(IocBindingType.Transient, null);
        }

        public void BindDirect<T>(T obj)
        {
            BindDirect(obj, null);
        }

        public void BindDirect<T>(T obj, string identifier)
        {
            // Stored as a Singleton with Instance already set, so every Get returns obj itself.
            AddBinding(typeof(T), identifier, new Binding { Implementation = typeof(T), BindingType = IocBindingType.Singleton, Instance = obj, Direct = true });
        }

        private void AddBinding(Type type, string identifier, Binding binding)
        {
            Log($"Bind {type.FullName} to {binding.Implementation.FullName} ({binding.BindingType}) {identifier}");
            if (binding.BindingType == IocBindingType.Thread)
            {
                binding.ThreadInstance = new ThreadLocal<object>();
            }
            lock (_bindings)
            {
                Dictionary<string, Binding> named;
                if (!_bindings.TryGetValue(type, out named))
                {
                    _bindings[type] = named = new Dictionary<string, Binding>();
                }
                // A second binding with the same type and identifier replaces the first, and null
                // and "" share one key. After Bind<IFoo, A>() and Bind<IFoo, B>(), Get<IFoo>()
                // returns a B.
                named[identifier ?? string.Empty] = binding;
            }
        }

        public void ClearBindings(Type interfaceName)
        {
            lock (_bindings)
            {
                // Removes every named and unnamed binding of the type; any singletons they hold
                // are dropped without being disposed.
                _bindings.Remove(interfaceName);
            }
        }

        public void ClearBindings<T>()
        {
            ClearBindings(typeof(T));
        }
        #endregion

        #region Resolution
        public T Get<T>(string identifier = null)
        {
            return (T)Resolve(typeof(T), identifier, null);
        }

        public T Get<T>(IConstructorParameters parameters, string identifier = null)
        {
            return (T)Resolve(typeof(T), identifier, parameters);
        }

        public IEnumerable<T> GetAll<T>()
        {
            // Activates every binding of the type, named ones included; ToList makes all of them
            // now rather than during enumeration.
            return Bindings(typeof(T)).Select(b => (T)Activate(b, null)).ToList();
        }

        private object Resolve(Type type, string identifier, IConstructorParameters parameters)
        {
            Log($"Get {type.FullName} {identifier}");
            var binding = FindBinding(type, identifier);
            if (binding != null)
            {
                return Activate(binding, parameters);
            }
            // A named request never falls back to self-binding, so a missing name always throws.
            if (identifier == null && IsSelfBindable(type))
            {
                return Create(type, parameters);
            }
            throw new InvalidOperationException(identifier == null
                ? $"Ioc: nothing is bound to {type.FullName} without a name, and it is not a concrete class."
                : $"Ioc: nothing is bound to {type.FullName} under the name \"{identifier}\".");
        }

        private object Activate(Binding binding, IConstructorParameters parameters)
        {
            switch (binding.BindingType)
            {
                case IocBindingType.Singleton:
                    lock (binding)
                    {
                        // The lock keeps two threads from creating two singletons. Parameters
                        // count only on the first creation; those passed to later calls are
                        // ignored.
                        return binding.Instance ?? (binding.Instance = Create(binding.Implementation, parameters));
                    }
                case IocBindingType.Thread:
                    return binding.ThreadInstance.Value ?? (binding.ThreadInstance.Value = Create(binding.Implementation, parameters));
                default:
                    return Create(binding.Implementation, parameters);
            }
        }

        /// <summary>
        /// Without an identifier the unnamed binding is used, or the only binding when all are
        /// named.
        /// </summary>
        private Binding FindBinding(Type type, string identifier)
        {
            lock (_bindings)
            {
                Dictionary<string, Binding> named;
                Binding binding;
                if (!_bindings.TryGetValue(type, out named))
                {
                    return null;
                }
                if (named.TryGetValue(identifier ?? string.Empty, out binding))
                {
                    return binding;
                }
                // With bindings named a and b, an unnamed request finds nothing; with only a, it
                // returns a.
                return identifier == null && named.Count == 1 ? named.Values.First() : null;
            }
        }

        private List<Binding> Bindings(Type type)
        {
            lock (_bindings)
            {
                Dictionary<string, Binding> named;
                // Returns a copy so callers can iterate and activate outside the lock.
                return _bindings.TryGetValue(type, out named) ? named.Values.ToList() : new List<Binding>();
            }
        }

        private static bool IsSelfBindable(Type type)
        {
            // Interfaces, abstract classes, structs, string and open generic types cannot be built
            // by Create without a binding.
            return type.IsClass && !type.IsAbstract && type != typeof(string) && !type.ContainsGenericParameters;
        }

        /// <summary>
        /// A parameter is filled from the constructor arguments by name (when the value fits its
        /// type: of RestClient(string baseUrl) and RestClient(Uri baseUrl), a string picks the
        /// first), else from a binding of its type, else with its default value, else by creating
        /// its concrete class.
        /// </summary>
        private bool CanFill(ParameterInfo parameter, Dictionary<string, object> arguments)
        {
            object value;
            if (arguments.TryGetValue(parameter.Name, out value))
            {
                // A named argument that does not fit rules this constructor out; it does not fall
                // back to a binding.
                return value == null ? !parameter.ParameterType.IsValueType : parameter.ParameterType.IsInstanceOfType(value);
            }
            return FindBinding(parameter.ParameterType, null) != null
                   || parameter.HasDefaultValue || IsSelfBindable(parameter.ParameterType);
        }

        private object Fill(ParameterInfo parameter, Dictionary<string, object> arguments)
        {
            object value;
            if (arguments.TryGetValue(parameter.Name, out value))
            {
                return value;
            }
            // A binding of the parameter's type wins over its default value.
            if (parameter.HasDefaultValue && FindBinding(parameter.ParameterType, null) == null)
            {
                return parameter.DefaultValue;
            }
            // Resolves with no identifier and no constructor arguments, so arguments given to Get
            // reach only the outermost object.
            return Resolve(parameter.ParameterType, null, null);
        }

        /// <summary>
        /// Takes the constructor marked [Ninject.Inject]; otherwise, of the constructors it can
        /// fill, the one using the most given arguments, then the one with the most parameters.
        /// </summary>
        private object Create(Type type, IConstructorParameters parameters)
        {
            // With no parameters, every constructor parameter comes from bindings, defaults or
            // self-binding.
            var arguments = parameters?.Parameters ?? new Dictionary<string, object>();
            var constructors = type.GetConstructors();
            // An [Inject] constructor is taken without CanFill, so a parameter it cannot fill
            // throws from Resolve. For example, with an argument called name and ILog bound,
            // Foo(ILog) and Foo(ILog, string name) both fit, and the second wins by using one
            // argument.
            var constructor = constructors.FirstOrDefault(c => c.IsDefined(typeof(Ninject.InjectAttribute), false))
                              ?? constructors.Where(c => c.GetParameters().All(p => CanFill(p, arguments)))
                                  .OrderByDescending(c => c.GetParameters().Count(p => arguments.ContainsKey(p.Name)))
                                  .ThenByDescending(c => c.GetParameters().Length)
                                  .FirstOrDefault();
            // Null when the type has no public constructor or none passes CanFill.
            if (constructor == null)
            {
                throw new InvalidOperationException($"Ioc: no public constructor of {type.FullName} can be filled from the container.");
            }
            var values = constructor.GetParameters().Select(p => Fill(p, arguments)).ToArray();
            try
            {
                return constructor.Invoke(values);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the constructor's own exception with its original stack instead of the
                // reflection wrapper; the throw after it only satisfies the compiler.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
        #endregion

        #region Queries
        public bool IsBound<T>()
        {
            // True for any binding, named or not.
            return Bindings(typeof(T)).Count > 0;
        }

        public bool IsNotBound<T>()
        {
            return !IsBound<T>();
        }

        public bool IsBoundByName<T>(string identifier)
        {
            // A null identifier follows FindBinding's fallback, so a type with one named binding
            // counts as bound.
            return FindBinding(typeof(T), identifier) != null;
        }

        public bool IsNotBoundByName<T>(string identifier)
        {
            return !IsBoundByName<T>(identifier);
        }

        public bool HasNamedBindings<T>()
        {
            lock (_bindings)
            {
                Dictionary<string, Binding> named;
                return _bindings.TryGetValue(typeof(T), out named) && named.Keys.Any(k => k.Length > 0);
            }
        }

        public bool HasMultipleBindings<T>()
        {
            return Bindings(typeof(T)).Count > 1;
        }
        #endregion

        /// <summary>
        /// Drops every binding and disposes the singletons the container created itself; objects
        /// given through BindDirect belong to the caller.
        /// </summary>
        public void Dispose()
        {
            List<Binding> all;
            lock (_bindings)
            {
                // The bindings are taken and cleared under the lock, then disposed after it is
                // released.
                all = _bindings.Values.SelectMany(n => n.Values).ToList();
                _bindings.Clear();
            }
            // Only Instance is checked, so objects from Transient and Thread bindings are not
            // disposed here.
            foreach (var binding in all.Where(b => !b.Direct))
            {
                (binding.Instance as IDisposable)?.Dispose();
            }
        }
    }
}
