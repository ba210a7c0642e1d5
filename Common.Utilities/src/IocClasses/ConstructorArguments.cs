/*
 * Holds named constructor arguments in a dictionary that callers fill through Parameters, which
 * returns the same instance on every read.
 */
using System.Collections.Generic;

namespace Common.Utilities.IocClasses
{
    internal class ConstructorArguments : IConstructorParameters
    {
        private readonly Dictionary<string, object> _parameters;

        public ConstructorArguments()
        {
            _parameters = new Dictionary<string, object>();
        }

        public Dictionary<string, object> Parameters
        {
            get { return _parameters; }
        }
    }
}
