namespace BravaTo.Utilities
{
    using System;

    /// <summary>
    /// The API key (Item1) and secret (Item2) of an environment.
    /// </summary>
    internal interface IKeySecretHelper
    {
        Tuple<string, byte[]> ApigeeEnvironmentSelect(ApigeeEnvironment env);
    }
}
