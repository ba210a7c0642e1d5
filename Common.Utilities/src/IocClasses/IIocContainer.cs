using System;
using System.Collections.Generic;

namespace Common.Utilities.IocClasses
{
    internal interface IIocContainer : IDisposable
    {
        /// <summary>
        /// Binds with both a lifetime and an identifier, so several implementations of one type can
        /// coexist under different names.
        /// </summary>
        void Bind<T, TImpl>(IocBindingType bindingType, string identifier) where TImpl : T;

        /// <summary>
        /// Bind interface type to concrete type for DI.  In the calling code use .Get() to retrieve the instance.
        /// Provide a custom identifier if you are doing bindings that are overriding each other.
        /// </summary>
        void Bind<T, TImpl>(IocBindingType bindingType) where TImpl : T;

        /// <summary>
        /// Binds under an identifier without choosing a lifetime.
        /// </summary>
        void Bind<T, TImpl>(string identifier) where TImpl : T;

        /// <summary>
        /// To bind multiple concrete types to the same interface use .Get<T>("identifierFromBinding") 
        /// </summary>
        void Bind<T, TImpl>() where TImpl : T;

        /// <summary>
        /// Binds existing object to a type.  Will always use that bound object whenever .Get() is called.
        /// </summary>
        void BindDirect<T>(T obj);

        /// <summary>
        /// Binds existing object to a type.  Will always use that bound object whenever .Get() is called.
        /// </summary>
        void BindDirect<T>(T obj, string identifier);

        /// <summary>
        /// WARNING!!! This will remove all bindings for the specified type!!!
        /// </summary>
        void ClearBindings(Type interfaceName);

        /// <summary>
        /// Remove all bindings for the provided interface
        /// </summary>
        void ClearBindings<T>();

        /// <summary>
        /// Returns instance of specified (presumably interface) type.
        /// Provide an identifier when you have multiple bindings we have used the default binding
        /// </summary>
        T Get<T>(string identifier = null);

        /// <summary>
        /// Returns instance of specified (presumably interface) type with constructor parameters specified.
        /// Provide an identifier when you have multiple bindings we have used the default binding
        /// </summary>
        T Get<T>(IConstructorParameters parameters, string identifier = null);

        /// <summary>
        /// Returns every instance bound to the type, including named bindings.
        /// </summary>
        IEnumerable<T> GetAll<T>();

        /// <summary>
        /// Return whether or not a type has been bound for DI.
        /// </summary>
        bool IsBound<T>();

        /// <summary>
        /// True only when a binding exists for the type under this exact identifier.
        /// </summary>
        bool IsBoundByName<T>(string identifier);

        /// <summary>
        /// True when no binding exists for the type.
        /// </summary>
        bool IsNotBound<T>();

        /// <summary>
        /// True when no binding exists for the type under this exact identifier.
        /// </summary>
        bool IsNotBoundByName<T>(string identifier);

        /// <summary>
        /// True when at least one binding for the type carries an identifier.
        /// </summary>
        bool HasNamedBindings<T>();

        /// <summary>
        /// True when the type has more than one binding, in which case a plain Get may need an
        /// identifier to choose.
        /// </summary>
        bool HasMultipleBindings<T>();
    }
}
