/*
 * Supplies named constructor arguments, keyed by name, to the container's parameterised Get.
 */
using System.Collections.Generic;

namespace Common.Utilities.IocClasses
{
    internal interface IConstructorParameters
    {
        Dictionary<string, object> Parameters { get; }
    }
}
