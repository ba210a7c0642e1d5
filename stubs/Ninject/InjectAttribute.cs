// Stand-in for the Ninject library's InjectAttribute (Ninject is not served here); Common.Utilities' container honours it.
using System;

namespace Ninject
{
    /// <summary>
    /// Marks the constructor (or property or method) the container injects through.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class InjectAttribute : Attribute
    {
    }
}
